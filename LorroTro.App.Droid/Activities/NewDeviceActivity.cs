/*
 * Shows NewDeviceViewModel in activity_new_device, and keeps the app bar registered with the
 * scroll view between AddEventHandlers and RemoveEventHandlers.
 */
using Android.App;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V7.RecyclerView;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;
using LorroTro.App.Droid.Helper;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_new_device, EnableBackButton = true)]
    public class NewDeviceActivity : BaseActivity<NewDeviceViewModel>
    {
        /// <summary>
        /// Set in OnCreate and dereferenced unchecked in the handler hooks, so they must run after
        /// OnCreate.
        /// </summary>
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Paired with UnregisterElevationView in RemoveEventHandlers, so every registration is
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

            // The cast requires activityNestedScrollView in this layout to be an
            // ElevationNestedScrollView.
            NestedScrollView = (ElevationNestedScrollView)FindViewById(Resource.Id.activityNestedScrollView);

            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
            // The selector picks each list item's layout; no layout manager is set in this method.
            recyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
        }
    }
}
