/*
 * Shows ProfileViewModel in a scroll view, turns the logout menu item into the view model's logout
 * command, and keeps the app bar registered with the scroll view while handlers are attached.
 */
using Android.App;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_profile, MenuResourceId = Resource.Menu.logout, EnableBackButton = true)]
    public class ProfileActivity : BaseActivity<ProfileViewModel>
    {
        /// <summary>
        /// Assigned in OnCreate; the handler hooks use it without a null check, so they need
        /// OnCreate to have run.
        /// </summary>
        public ElevationScrollView ScrollView { get; private set; }

        override public bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The id comes from Resource.Menu.logout in ActivityLayout; true marks it handled,
                // and other ids go to the base class.
                case Resource.Id.action_logout:
                    ViewModel.LogoutButtonClickCommand.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            // Undone by UnregisterElevationView in RemoveEventHandlers.
            ScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            ScrollView.UnregisterElevationView(AppBar);
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // The cast requires the scrollView view in activity_profile to be an
            // ElevationScrollView.
            ScrollView = (ElevationScrollView)FindViewById(Resource.Id.scrollView);
        }
    }
}
