/*
 * Fills the about screen's view model with the app name, the installed package's version name and
 * version code, and the Firebase instance token, all after the base about activity has run its own
 * creation.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Views;
using LorroTro.App.Core.Properties;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Core.ViewModels;
using Android.Support.V7.Widget;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Firebase.Iid;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.ViewAbout)]
    public class AboutAppActivity : AboutActivity<AboutAppViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The base call runs first because it creates the view model and sets the ViewAbout
            // layout that the values below are written into.
            base.OnCreate(bundle);

            ViewModel.Name = GetString(Resource.String.AppName);

            // GetPackageInfo with flags 0 is called once per line. VersionName fills the version
            // item, and the integer VersionCode is turned into text for the build number item.
            ViewModel.AppVersionItem.Value = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName;
            ViewModel.BuildNumberItem.Value = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionCode.ToString();
            ViewModel.FirebaseInstanceIdItem.Value = FirebaseInstanceId.Instance.Token;
        }
    }
}
