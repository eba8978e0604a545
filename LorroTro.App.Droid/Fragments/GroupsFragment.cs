/*
 * Shows the groups list and handles its add-group menu item. Between resume and pause, the view
 * model's event handlers are attached.
 */
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.TemplateSelectors;

namespace LorroTro.App.Droid.Fragments
{
    [FragmentLayout(LayoutResourceId = Resource.Layout.fragment_list, MenuResourceId = Resource.Menu.menu_groups)]
    public class GroupsFragment : ListFragment<GridLayoutManager>
    {
        /// <summary>
        /// The cast yields null if the bound view model is not a GroupsViewModel, so each call uses
        /// ?.
        /// </summary>
        public new GroupsViewModel ViewModel
        {
            get => base.ViewModel as GroupsViewModel;
            set => base.ViewModel = value;
        }

        /*********************
         * Lifecycle Methods *
         *********************/

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.AddGroup:
                    // Returning true marks the item as handled, so the base class never sees
                    // AddGroup.
                    ViewModel?.AddGroupButtonClickCommand.Execute();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Added here and removed in OnPause, so the handlers are attached once per resume and
            // never twice.
            ViewModel?.AddEventHandlers();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel?.RemoveEventHandlers();
        }
    }
}
