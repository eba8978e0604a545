/*
 * Shows ForgottenPasswordViewModel in the activity_new_device layout, and keeps the app bar
 * registered with that layout's scroll view while event handlers are attached.
 */
using Android.App;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_new_device, EnableBackButton = true)]
    public class ForgottenPasswordActivity : BaseActivity<ForgottenPasswordViewModel>
    {
        /// <summary>
        /// Set in OnCreate and used unchecked by AddEventHandlers and RemoveEventHandlers, so both
        /// need OnCreate to have run.
        /// </summary>
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Undone by UnregisterElevationView in RemoveEventHandlers.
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

            // The cast requires activityNestedScrollView in activity_new_device to be an
            // ElevationNestedScrollView.
            NestedScrollView = (ElevationNestedScrollView)FindViewById(Resource.Id.activityNestedScrollView);

            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
            // Only the template selector is set on this list.
            recyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
        }
    }
}
