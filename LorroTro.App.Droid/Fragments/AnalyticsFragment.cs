/*
 * Sets up the analytics screen: a vertical list of historical analytics and a staggered grid of
 * live analytics. Both use the same template selector to pick each cell's layout. Between resume
 * and pause, the view model's event handlers are attached, and the scroll view adjusts the app bar
 * and the activity's bottom navigation.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Fragments
{
    [FragmentLayout(LayoutResourceId = Resource.Layout.fragment_analytics)]
    public class AnalyticsFragment : BaseFragment
    {
        public BottomNavigationView BottomNavigation { get; private set; }

        public ElevationNestedScrollView NestedScrollView { get; private set; }

        /// <summary>
        /// The cast yields null when the bound view model is of another type, which is why every
        /// caller uses ?.
        /// </summary>
        public new AnalyticsViewModel ViewModel
        {
            get => base.ViewModel as AnalyticsViewModel;
            set => base.ViewModel = value;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // Setup Views
            // The bottom navigation lives in the activity, so it is looked up on Activity, not on
            // the fragment's own view.
            BottomNavigation = Activity.FindViewById<BottomNavigationView>(Resource.Id.bottomNavigationView);
            NestedScrollView = view.FindViewById<ElevationNestedScrollView>(Resource.Id.NestedScrollView);

            var historicalAnalyticsView = view.FindViewById<MvxRecyclerView>(Resource.Id.HistoricalAnalyticsView);
            historicalAnalyticsView.SetLayoutManager(new LinearLayoutManager(Context));
            historicalAnalyticsView.ItemTemplateSelector = new BaseModelItemTemplateSelector();

            var liveAnalyticsView = view.FindViewById<MvxRecyclerView>(Resource.Id.LiveAnalyticsView);
            // The column count comes from DimensionHelper, and items stack vertically within those
            // columns.
            liveAnalyticsView.SetLayoutManager(new StaggeredGridLayoutManager(DimensionHelper.StaggeredViewHorizontalCount, StaggeredGridLayoutManager.Vertical));
            liveAnalyticsView.ItemTemplateSelector = new BaseModelItemTemplateSelector();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.AddEventHandlers();
            // NestedScrollView is set in OnCreateView, so these calls need the view created first.
            // Each registration is undone in OnPause, keeping registrations balanced.
            NestedScrollView.RegisterElevationView(AppBar);
            NestedScrollView.RegisterElevationView(BottomNavigation);
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel?.RemoveEventHandlers();
            NestedScrollView.UnregisterElevationView(AppBar);
            NestedScrollView.UnregisterElevationView(BottomNavigation);
        }
    }
}
