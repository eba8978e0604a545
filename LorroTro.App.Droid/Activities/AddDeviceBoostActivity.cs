/*
 * Hosts the device boost setup screen through ConfigureBoostActivity typed to DeviceEntity.
 * BaseActivity inflates menu_help into the toolbar because MenuResourceId is nonzero.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Entities;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_add_device_boost, MenuResourceId = Resource.Menu.menu_help)]
    public class AddDeviceBoostActivity : ConfigureBoostActivity<AddDeviceBoostViewModel, DeviceEntity>
    {
    }
}
