/*
 * Shows SignUpViewModel in activity_sign_up with a template-selected list, registering the app bar
 * with the scroll view between AddEventHandlers and RemoveEventHandlers.
 */
using Android.App;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V7.RecyclerView;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_sign_up, EnableBackButton = true)]
    public class SignUpActivity : BaseActivity<SignUpViewModel>
    {
        /// <summary>
        /// Set in OnCreate and used unchecked by AddEventHandlers and RemoveEventHandlers, so both
        /// depend on OnCreate running first.
        /// </summary>
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Paired with UnregisterElevationView in RemoveEventHandlers.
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

            // The cast requires activityNestedScrollView in activity_sign_up to be an
            // ElevationNestedScrollView.
            NestedScrollView = (ElevationNestedScrollView)FindViewById(Resource.Id.activityNestedScrollView);

            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
            // Only the template selector is set on this list here.
            recyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
        }
    }
}
