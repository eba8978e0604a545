/*
 * Forms the base of list fragments. After the base inflates the view it finds the recycler in that
 * view and the bottom navigation in the host activity, sets the template selector and picks a grid
 * column count from the layout manager type. While resumed, the recycler drives the elevation of
 * both the app bar and the bottom navigation.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Services;
using LorroTro.App.Droid.Services;
using MvvmCross.Droid.Support.V4;
using Android.Support.Design.Widget;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;
using LorroTro.App.Droid.Helper;
using Android.App;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using Android.Support.V7.Widget;

namespace LorroTro.App.Droid.Base
{
    public class ListFragment<TLayoutManager> : BaseFragment
        where TLayoutManager : RecyclerView.LayoutManager
    {
        #region Properties

        public BottomNavigationView BottomNavigation { get; private set; }

        public ElevationMvxRecyclerView RecyclerView { get; private set; }

        #endregion

        #region Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The recycler is searched in the view returned by the base, so that view must be
            // non-null and contain MyMvxRecyclerView.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // Looked up on the host activity, not on the fragment's view. It is null if the host
            // has no bottomNavigationView.
            BottomNavigation = Activity.FindViewById<BottomNavigationView>(Resource.Id.bottomNavigationView);
            RecyclerView = view.FindViewById<ElevationMvxRecyclerView>(Resource.Id.MyMvxRecyclerView);
            // Each item's layout comes from BaseModelItemTemplateSelector.
            RecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();

            // Each branch creates a GridLayoutManager with the fragment's Context. For example,
            // GridLayoutManager as the type argument gives GridViewHorizontalCount columns. Other
            // types leave the layout manager unset here.
            if (typeof(TLayoutManager) == typeof(LinearLayoutManager))
                RecyclerView.SetLayoutManager(new GridLayoutManager(Context, DimensionHelper.ListViewHorizontalCount));

            if (typeof(TLayoutManager) == typeof(GridLayoutManager))
                RecyclerView.SetLayoutManager(new GridLayoutManager(Context, DimensionHelper.GridViewHorizontalCount));

            if (typeof(TLayoutManager) == typeof(StaggeredGridLayoutManager))
                RecyclerView.SetLayoutManager(new GridLayoutManager(Context, DimensionHelper.StaggeredViewHorizontalCount));

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // AppBar is inherited from BaseFragment. Registration happens on each resume and is
            // undone on each pause, so the links exist only while the fragment is in the
            // foreground.
            RecyclerView.RegisterElevationView(AppBar);
            RecyclerView.RegisterElevationView(BottomNavigation);
        }

        public override void OnPause()
        {
            base.OnPause();

            // Unregisters the same two views registered in OnResume, including BottomNavigation
            // when it is null.
            RecyclerView.UnregisterElevationView(AppBar);
            RecyclerView.UnregisterElevationView(BottomNavigation);
        }

        #endregion
    }
}
