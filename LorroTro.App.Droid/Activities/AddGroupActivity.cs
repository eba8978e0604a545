/*
 * Lists the options for a new group on a refreshable list. Tapping the save item of menu_save,
 * which BaseActivity inflates from the attribute, runs the view model's save command.
 */
using Android.App;
using Android.Runtime;
using Android.Support.V7.Widget;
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
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_refreshable_list, MenuResourceId = Resource.Menu.menu_save)]
    public class AddGroupActivity : ListActivity<AddGroupViewModel, LinearLayoutManager>
    {
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.MySaveOption:
                    ViewModel.SaveClickCommand.Execute();
                    // Returning true marks the save tap as handled. Any other item, including the
                    // Home arrow, goes to the base, which treats Home as back.
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
