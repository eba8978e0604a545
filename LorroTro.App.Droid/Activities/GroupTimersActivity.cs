/*
 * Lists GroupTimersViewModel's timers, runs the add-timer command from the add menu item, and
 * calls LoadNextPage each time the inherited RecyclerView raises ScrolledToNextPageTrigger.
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
    public class GroupTimersActivity : ListActivity<GroupTimersViewModel, LinearLayoutManager>
    {
        override public bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // handle click of add item
                case Resource.Id.add:
                    // Returning true marks the item handled; ids not matched here fall through to
                    // the base implementation.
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
            // Removed with the same method in RemoveEventHandlers, so the subscription is paired
            // and undone.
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
            // Runs after base.OnCreate and gives RecyclerView the 0.8f value it reads as
            // NextPageTrigger.
            RecyclerView.NextPageTrigger = 0.8f;
        }
    }
}
