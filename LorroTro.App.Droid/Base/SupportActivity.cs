/*
 * Forms the base of support screens. After the layout is set it finds a nested scroll view and a
 * recycler, shows every entry with the ViewSupportEntry template in a
 * ListViewHorizontalCount-column grid, and links the scroll view to the app bar's elevation
 * between each start and stop.
 */
using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Support.V7.RecyclerView;
using LorroTro.App.Core.Base;
using Android.Support.V7.Widget;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Base
{
    /// <summary>
    /// Only view models derived from SupportViewModel are accepted, so every screen built on this
    /// class binds the same support view model shape.
    /// </summary>
    public class SupportActivity<TViewModel> : BaseActivity<TViewModel> where TViewModel : SupportViewModel
    {
        #region Properties

        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public MvxRecyclerView RecyclerView { get; private set; }

        #endregion

        #region Methods

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // NestedScrollView is found in OnCreate, which runs before the OnStart call that
            // reaches here.
            NestedScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            NestedScrollView.UnregisterElevationView(AppBar);
        }

        // ***

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            NestedScrollView = FindViewById<ElevationNestedScrollView>(Resource.Id.MyElevationNestedScrollView);
            RecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.MyMvxRecyclerView);
            // A single fixed template is used for all rows, unlike ListActivity's selector. The
            // layout must contain both MyElevationNestedScrollView and MyMvxRecyclerView.
            RecyclerView.ItemTemplateId = Resource.Layout.ViewSupportEntry;
            RecyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.ListViewHorizontalCount));
        }

        #endregion
    }
}
