/*
 * Shows history as a paged list: once scrolling reaches the trigger point set in OnCreate, the
 * view model loads its next page. The scroll handler is added and removed together with the base
 * event handlers, so it is attached only while they are.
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
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(
        Label = "",
        WindowSoftInputMode = SoftInput.StateHidden)]
    [ActivityLayout(
        LayoutResourceId = Resource.Layout.activity_history,
        EnableBackButton = true)]
    public class HistoryActivity : ListActivity<HistoryViewModel, LinearLayoutManager>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // 0.8 is the point in the list at which ScrolledToNextPageTrigger is raised.
            RecyclerView.NextPageTrigger = 0.8f;
        }

        private void RecyclerView_ScrolledToNextPageTrigger(object sender, EventArgs e)
        {
            ViewModel.LoadNextPage();
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            RecyclerView.ScrolledToNextPageTrigger += RecyclerView_ScrolledToNextPageTrigger;
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            RecyclerView.ScrolledToNextPageTrigger -= RecyclerView_ScrolledToNextPageTrigger;
        }
    }
}
