/*
 * Shows device support entries through SupportActivity. The base fills the recycler with
 * ViewSupportEntry rows in a ListViewHorizontalCount-column grid.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.ViewSupportFragment)]
    public class DeviceSupportActivity : SupportActivity<DeviceSupportViewModel>
    {
    }
}
