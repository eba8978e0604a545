/*
 * Lists DeviceTimersViewModel's timers, turns the add menu item into the add-timer command, and
 * asks the view model for the next page whenever the inherited RecyclerView raises
 * ScrolledToNextPageTrigger.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_timers_list, MenuResourceId = Resource.Menu.add, EnableBackButton = true)]
    public class DeviceTimersActivity : ListActivity<DeviceTimersViewModel, LinearLayoutManager>
    {
        override public bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The add id comes from Resource.Menu.add in ActivityLayout. Returning true marks
                // it handled, and any other id goes to the base implementation.
                case Resource.Id.add:
                    ViewModel.AddTimerClickCommand.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private void RecyclerView_ScrolledToNextPageTrigger(object sender, EventArgs e)
        {
            // Each raise of the event triggers one LoadNextPage call.
            ViewModel.LoadNextPage();
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            // Removed with the same method in RemoveEventHandlers, so each subscription is undone.
            RecyclerView.ScrolledToNextPageTrigger += RecyclerView_ScrolledToNextPageTrigger;
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            RecyclerView.ScrolledToNextPageTrigger -= RecyclerView_ScrolledToNextPageTrigger;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Runs after base.OnCreate and sets the 0.8f value that RecyclerView reads as its
            // NextPageTrigger.
            RecyclerView.NextPageTrigger = 0.8f;
        }
    }
}
