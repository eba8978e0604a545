/*
 * Shows device setup progress and keeps the user on the screen while the view model reports setup
 * in progress. Both the hardware back button and the toolbar Home arrow show a snackbar instead of
 * leaving. Once IsSetupInProgress is false, both fall back to normal back navigation.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorroTro.App.Core.Base;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Views;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.ViewConfiguringDevice)]
    public class ConfiguringDeviceActivity : BaseActivity<ConfiguringDeviceViewModel>
    {
        public override void OnBackPressed()
        {
            // Check setup status
            if (ViewModel.IsSetupInProgress)
                MessagingService.Snackbar(Core.Properties.Resources.MessageBackButtonDisabled);

            else base.OnBackPressed();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:

                    // Check setup status
                    if (ViewModel.IsSetupInProgress)
                    {
                        MessagingService.Snackbar(Core.Properties.Resources.MessageBackButtonDisabled);
                        // Returning false reports the Home press as unhandled without calling the
                        // base. The snackbar is its only effect.
                        return false;
                    }

                    // OnBackPressed checks the same flag again and then navigates back.
                    OnBackPressed();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // This runs after base.OnCreate so that the ViewConfiguringDevice layout holding
            // MyExtendedImageView is already set.
            FindViewById<ExtendedImageView>(Resource.Id.MyExtendedImageView).ImageSwitchAnimationEnabled = true;
        }
    }
}
