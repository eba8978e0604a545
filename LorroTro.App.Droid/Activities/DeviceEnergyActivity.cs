/*
 * Shows DeviceEnergyViewModel through two lists and registers the app bar with the scroll view
 * while event handlers are attached. OnCreate gives each list its own layout manager and template
 * selector.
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
    public class DeviceEnergyActivity : BaseActivity<DeviceEnergyViewModel>
    {
        /// <summary>
        /// Assigned in OnCreate and used without a null check by AddEventHandlers and
        /// RemoveEventHandlers, so those must run after OnCreate.
        /// </summary>
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Undone by UnregisterElevationView in RemoveEventHandlers, which keeps registration
            // and removal paired.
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

            // The cast requires the view with this id in activity_device_energy to be an
            // ElevationNestedScrollView.
            NestedScrollView = (ElevationNestedScrollView)FindViewById(Resource.Id.activityNestedScrollView);

            var activityDeviceEnergyDailyEnergyRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.activityDeviceEnergyDailyEnergyRecyclerView);
            // LinearLayoutManager built from only a context stacks the daily entries vertically,
            // one per row.
            activityDeviceEnergyDailyEnergyRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            activityDeviceEnergyDailyEnergyRecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();

            var activityDeviceEnergyConsumedStatsRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.activityDeviceEnergyConsumedStatsRecyclerView);
            // A vertical StaggeredGridLayoutManager with
            // DimensionHelper.StaggeredViewHorizontalCount columns, so items of different heights
            // fill the columns instead of lining up in rows.
            activityDeviceEnergyConsumedStatsRecyclerView.SetLayoutManager(new StaggeredGridLayoutManager(DimensionHelper.StaggeredViewHorizontalCount, LinearLayoutManager.Vertical));
            activityDeviceEnergyConsumedStatsRecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
        }
    }
}
