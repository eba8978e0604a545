/*
 * Shows ChooseWifiViewModel's screen: OnCreate finds the scroll view and item list and sets them
 * up, and the app bar stays registered with the scroll view only between AddEventHandlers and
 * RemoveEventHandlers.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_choose_wifi, EnableBackButton = true)]
    public class ChooseWifiActivity : BaseActivity<ChooseWifiViewModel>
    {
        /// <summary>
        /// Set in OnCreate. AddEventHandlers and RemoveEventHandlers use it without a null check,
        /// so they must run only after OnCreate has assigned it.
        /// </summary>
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Paired with UnregisterElevationView in RemoveEventHandlers so that each registration
            // of AppBar is undone.
            NestedScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            NestedScrollView.UnregisterElevationView(AppBar);
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // The cast requires the view with this id in activity_choose_wifi to be an
            // ElevationNestedScrollView.
            NestedScrollView = (ElevationNestedScrollView)FindViewById(Resource.Id.activityNestedScrollView);

            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
            recyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
            // GridLayoutManager lays the items out in DimensionHelper.ListViewHorizontalCount
            // columns; the template selector picks each item's layout.
            recyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.ListViewHorizontalCount));
        }
    }
}
