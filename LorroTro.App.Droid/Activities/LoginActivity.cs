/*
 * Shows LoginViewModel's screen in a plain scroll view, and registers the app bar with it while
 * handlers are attached. Back closes the activity and everything beneath it in the task.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    /// <summary>
    /// Sign-in screen; the intent filter also opens it from links using the lorrotro scheme.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_login)]
    [IntentFilter(new[] { Intent.ActionView }, AutoVerify = true, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "lorrotro")]
    public class LoginActivity : BaseActivity<LoginViewModel>
    {
        // Set in OnCreate; the handler hooks use it without a null check, so they must run after
        // OnCreate.
        public ElevationScrollView ScrollView { get; private set; }

        public override void OnBackPressed()
        {
            // FinishAffinity finishes this activity and every activity below it in the current
            // task with the same affinity, so back leaves the app's stack instead of returning to
            // a previous screen.
            FinishAffinity();
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            // Undone by UnregisterElevationView in RemoveEventHandlers.
            ScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            ScrollView.UnregisterElevationView(AppBar);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The cast requires the view with id scrollView in activity_login to be an
            // ElevationScrollView.
            ScrollView = (ElevationScrollView)FindViewById(Resource.Id.scrollView);
        }
    }
}
