/*
 * Forms the base of list screens. After the layout is set it finds the elevation-aware recycler,
 * gives it the shared template selector and chooses a grid column count from the layout manager
 * type argument. The recycler is linked to the app bar's elevation between each start and stop.
 */
using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using LorroTro.App.Core.Base;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;
using Android.Support.V7.Widget;

namespace LorroTro.App.Droid.Base
{
    public class ListActivity<TViewModel, TLayoutManager> : BaseActivity<TViewModel>
        where TViewModel : BaseViewModel
        where TLayoutManager : RecyclerView.LayoutManager
    {
        #region Properties

        public ElevationMvxRecyclerView RecyclerView { get; private set; }

        #endregion

        #region Methods

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // RecyclerView is found in OnCreate before OnStart calls this, so layouts must contain
            // MyMvxRecyclerView.
            RecyclerView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            RecyclerView.UnregisterElevationView(AppBar);
        }

        // ***

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RecyclerView = FindViewById<ElevationMvxRecyclerView>(Resource.Id.MyMvxRecyclerView);
            // Item layouts are chosen per item by BaseModelItemTemplateSelector rather than by a
            // single template id.
            RecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();

            // The type argument only selects a column count, and every branch builds a
            // GridLayoutManager. For example, LinearLayoutManager gives ListViewHorizontalCount
            // columns. Any other type gets no layout manager set here.
            if (typeof(TLayoutManager) == typeof(LinearLayoutManager))
                RecyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.ListViewHorizontalCount));

            if (typeof(TLayoutManager) == typeof(GridLayoutManager))
                RecyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.GridViewHorizontalCount));

            if (typeof(TLayoutManager) == typeof(StaggeredGridLayoutManager))
                RecyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.StaggeredViewHorizontalCount));
        }

        #endregion
    }
}
