/*
 * Shows ViewGroupViewModel on top of ViewToggleableActivity and maps the three items of the
 * view_group menu to the view model's add-devices, rename and settings commands.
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
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_view_group, MenuResourceId = Resource.Menu.view_group, EnableBackButton = true)]
    public class ViewGroupActivity : ViewToggleableActivity<ViewGroupViewModel>
    {
        override public bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Each matched id runs one command and returns true to mark the click handled;
                // unmatched ids, including any the base class adds, go to
                // base.OnOptionsItemSelected.
                case Resource.Id.menuAdd:
                    ViewModel.AddDevicesClickCommand.Execute();
                    return true;
                case Resource.Id.menuRename:
                    ViewModel.RenameClickCommand.Execute();
                    return true;
                case Resource.Id.menuSettings:
                    ViewModel.SettingsClickCommand.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
