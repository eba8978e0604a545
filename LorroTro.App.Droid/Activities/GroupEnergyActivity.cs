/*
 * Shows GroupEnergyViewModel in the same activity_device_energy layout that DeviceEnergyActivity
 * uses, with a daily list and a consumed-stats list. The app bar is registered with the scroll
 * view between AddEventHandlers and RemoveEventHandlers.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;
using LorroTro.App.Droid.Helper;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_device_energy, EnableBackButton = true)]
    public class GroupEnergyActivity : BaseActivity<GroupEnergyViewModel>
    {
        /// <summary>
        /// Assigned in OnCreate and used unchecked in the handler hooks, so those hooks need
        /// OnCreate to have run first.
        /// </summary>
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Paired with UnregisterElevationView in RemoveEventHandlers, so each registration is
            // undone.
            NestedScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            NestedScrollView.UnregisterElevationView(AppBar);
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // The cast requires the view with this id to be an ElevationNestedScrollView.
            NestedScrollView = (ElevationNestedScrollView)FindViewById(Resource.Id.activityNestedScrollView);

            // The layout is shared, so the lookups use the device-energy ids; renaming those ids
            // in activity_device_energy affects both activities.
            var activityGroupEnergyDailyEnergyRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.activityDeviceEnergyDailyEnergyRecyclerView);
            // LinearLayoutManager built from only a context stacks the daily entries vertically.
            activityGroupEnergyDailyEnergyRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            activityGroupEnergyDailyEnergyRecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();

            var activityGroupEnergyConsumedStatsRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.activityDeviceEnergyConsumedStatsRecyclerView);
            // A vertical staggered grid with DimensionHelper.StaggeredViewHorizontalCount columns,
            // so items of uneven height fill the columns.
            activityGroupEnergyConsumedStatsRecyclerView.SetLayoutManager(new StaggeredGridLayoutManager(DimensionHelper.StaggeredViewHorizontalCount, LinearLayoutManager.Vertical));
            activityGroupEnergyConsumedStatsRecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
        }
    }
}
