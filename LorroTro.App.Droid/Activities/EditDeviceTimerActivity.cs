/*
 * Uses ConfigureTimerActivity's timer configuration layout for EditDeviceTimerViewModel and adds a
 * delete menu item that runs the view model's delete command.
 */
using Android.App;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.configure_timer, MenuResourceId = Resource.Menu.delete, EnableBackButton = true)]
    public class EditDeviceTimerActivity : ConfigureTimerActivity<EditDeviceTimerViewModel>
    {
        override public bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The delete id comes from Resource.Menu.delete in ActivityLayout; true stops
                // further handling, and other ids go to the base class.
                case Resource.Id.delete:
                    ViewModel.DeleteTimerClickCommand.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
