/*
 * Web content screen whose nested scroll view has the app bar registered as its elevation view.
 * The scroll view is found in OnCreate and must exist before AddEventHandlers registers the app
 * bar with it. RemoveEventHandlers undoes that registration so the pair stays balanced.
 */
using Android.App;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(
        Label = "",
        WindowSoftInputMode = SoftInput.StateHidden)]
    [ActivityLayout(
        LayoutResourceId = Resource.Layout.activity_web_view,
        EnableBackButton = true)]
    public class WebViewActivity : BaseActivity<WebViewViewModel>
    {
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Views
            NestedScrollView = FindViewById<ElevationNestedScrollView>(Resource.Id.nestedScrollView);
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            NestedScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            NestedScrollView.UnregisterElevationView(AppBar);
        }
    }
}
