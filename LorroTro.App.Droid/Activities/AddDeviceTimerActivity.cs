/*
 * Hosts the add-device timer screen. Its layout must provide the scroll view, recycler and time
 * picker ids that ConfigureTimerActivity looks up in OnCreate.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Entities;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_add_device_timer)]
    public class AddDeviceTimerActivity : ConfigureTimerActivity<AddDeviceTimerViewModel>
    {
    }
}
