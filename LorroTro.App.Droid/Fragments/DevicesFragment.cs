/*
 * Shows the devices list and handles its add-device menu item. Between resume and pause, the view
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
    [FragmentLayout(LayoutResourceId = Resource.Layout.fragment_list, MenuResourceId = Resource.Menu.menu_devices)]
    public class DevicesFragment : ListFragment<GridLayoutManager>
    {
        /// <summary>
        /// The cast yields null if the bound view model is not a DevicesViewModel, which is why
        /// each call uses ?.
        /// </summary>
        public new DevicesViewModel ViewModel
        {
            get => base.ViewModel as DevicesViewModel;
            set => base.ViewModel = value;
        }

        /*********************
         * Lifecycle Methods *
         *********************/

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.AddDevice:
                    // Returning true marks the item as handled, so the base class never sees
                    // AddDevice.
                    ViewModel?.AddDeviceButtonClickCommand.Execute();
                    return true;
            }

            // Any other menu item is passed to the base class.
            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.AddEventHandlers();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel?.RemoveEventHandlers();
        }
    }
}
