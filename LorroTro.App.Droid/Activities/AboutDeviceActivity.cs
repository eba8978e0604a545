/*
 * Shows the device about screen. All behaviour is inherited from the generic about activity, and
 * the attributes only choose the ViewAbout layout and turn on the back arrow.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.ViewAbout)]
    public class AboutDeviceActivity : AboutActivity<AboutDeviceViewModel>
    {
    }
}
