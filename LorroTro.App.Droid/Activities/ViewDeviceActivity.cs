/*
 * Device detail screen built on the toggleable view with a settings-enabled layout and menu; its
 * rename and settings menu items run the matching view model commands.
 */
using Android.App;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(
        Label = "",
        WindowSoftInputMode = SoftInput.StateHidden)]
    [ActivityLayout(
        LayoutResourceId = Resource.Layout.activity_view_toggleable_with_settings,
        MenuResourceId = Resource.Menu.view_toggleable_menu,
        EnableBackButton = true)]
    public class ViewDeviceActivity : ViewToggleableActivity<ViewDeviceViewModel>
    {
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.renameButton:
                    ViewModel.RenameClickCommand.Execute();
                    return true;
                case Resource.Id.settingsButton:
                    ViewModel.SettingsClickCommand.Execute();
                    return true;
                default:
                    // Other items, including the home button, are left to the base class.
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
