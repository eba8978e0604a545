/*
 * Edits an existing group timer on the same layout as the add-group timer screen. BaseActivity
 * inflates EditMenu into the toolbar, and its delete item runs the view model's delete command.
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
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_group_timer, MenuResourceId = Resource.Menu.EditMenu)]
    public class EditGroupTimerActivity : ConfigureTimerActivity<EditGroupTimerViewModel>
    {
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.MyDeleteOption:
                    ViewModel.DeleteTimerClickCommand.Execute();
                    // The delete tap is consumed here. Every other item, including Home, goes to
                    // the base, which handles Home as back.
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
