/*
 * Hosts three tab fragments (devices, groups, analytics) in one container and switches between
 * them with hide/show transactions from the bottom navigation. OnCreate gives each fragment its
 * view model, then SetupFragments reuses any fragments the fragment manager kept by tag and
 * selects the saved tab, or devices when there is none. The CurrentFragment setter is the single
 * place that shows a tab and copies its view model's Title into MainViewModel. OnSaveInstanceState
 * stores the shown tab's tag under FragmentTagBundleKey so that a recreated activity returns to
 * it.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Fragments;
using LorroTro.App.Droid.Services;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_main)]
    public class MainActivity : BaseActivity<MainViewModel>
    {
        /// <summary>
        /// Backing field for CurrentFragment; it starts null, so the first assignment has nothing
        /// to hide.
        /// </summary>
        private MvxFragment _currentFragment;

        public DevicesFragment DevicesFragment { get; set; } = new DevicesFragment();

        public GroupsFragment GroupsFragment { get; set; } = new GroupsFragment();

        public AnalyticsFragment AnalyticsFragment { get; set; } = new AnalyticsFragment();

        /// <summary>
        /// These tags name the fragments when SetupFragments adds them. The same tags find them
        /// after recreation, are saved in OnSaveInstanceState, and are matched when a tab is
        /// restored.
        /// </summary>
        public const string DevicesFragmentTag = "devices";
        public const string GroupsFragmentTag = "groups";
        public const string AnalyticsFragmentTag = "analytics";
        public const string FragmentTagBundleKey = "fragment_tag";
        public BottomNavigationView BottomNavigationView { get; set; }

        public MvxFragment CurrentFragment
        {
            get
            {
                return _currentFragment;
            }
            set
            {
                // Skips work when the same fragment is chosen again or the target already reports
                // IsVisible. The target must not be null, because IsVisible is read from it.
                if (_currentFragment == value || value.IsVisible)
                {
                    return;
                }

                var transaction = SupportFragmentManager.BeginTransaction();

                // On the first assignment _currentFragment is null, so only Show is queued.
                if (_currentFragment != null)
                {
                    transaction.Hide(_currentFragment);
                }

                transaction.Show(value);
                transaction.Commit();
                _currentFragment = value;

                // The fragment's ViewModel must derive from BaseViewModel or this cast throws. For
                // example, selecting GroupsFragment sets MainViewModel.Title to the groups view
                // model's Title.
                ViewModel.Title = ((BaseViewModel)_currentFragment.ViewModel).Title;
            }
        }

        private void BottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            // Menu ids other than the three tabs leave the current fragment unchanged.
            switch (e.Item.ItemId)
            {
                case Resource.Id.devicesMenuItemId:
                    CurrentFragment = DevicesFragment;
                    break;
                case Resource.Id.groupsMenuItemId:
                    CurrentFragment = GroupsFragment;
                    break;
                case Resource.Id.analyticsMenuItemId:
                    CurrentFragment = AnalyticsFragment;
                    break;
            }
        }

        public override void OnBackPressed()
        {
            // FinishAffinity finishes this activity and the activities below it in the task with
            // the same affinity, so back exits instead of going to an earlier screen.
            FinishAffinity();
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            // The toolbar navigation icon, set to the person drawable in OnCreate, acts as the
            // account options button.
            ViewModel.AccountOptionsButtonClickCommand.Execute();
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            BottomNavigationView.NavigationItemSelected += BottomNavigation_NavigationItemSelected;
            Toolbar.NavigationClick += Toolbar_NavigationClick;
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            BottomNavigationView.NavigationItemSelected -= BottomNavigation_NavigationItemSelected;
            Toolbar.NavigationClick -= Toolbar_NavigationClick;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            BottomNavigationView = (BottomNavigationView)FindViewById(Resource.Id.bottomNavigationView);

            Toolbar.SetNavigationIcon(Resource.Drawable.person);

            // These assignments go to the instances from the property initializers; SetupFragments
            // runs next and may replace those properties with fragments found by tag.
            DevicesFragment.ViewModel = ViewModel.DevicesViewModel;
            GroupsFragment.ViewModel = ViewModel.GroupsViewModel;
            AnalyticsFragment.ViewModel = ViewModel.AnalyticsViewModel;

            // A null bundle means a fresh start, so devices is shown; otherwise the tag saved in
            // OnSaveInstanceState picks the tab. A tag that matches no case leaves all three
            // hidden.
            SetupFragments(bundle == null ? DevicesFragmentTag : bundle.GetString(FragmentTagBundleKey));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Writes the style only when it differs from the active user's setting.
            if (StylingService.DarkModeStyle != AppCore.ActiveUser.Settings.DarkModeStyle)
            {
                StylingService.DarkModeStyle = AppCore.ActiveUser.Settings.DarkModeStyle;
            }

            // Guarded by the flag, so AskForPermissions is called on each resume until
            // PermissionsService reports that it has asked.
            if (!PermissionsService.HasAskedForPermissions)
            {
                PermissionsService.AskForPermissions(this);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the shown fragment's tag, which OnCreate reads back to choose the tab after
            // recreation.
            outState.PutString(FragmentTagBundleKey, CurrentFragment.Tag);
        }

        private void SetupFragments(string fragmentTag)
        {
            var transaction = SupportFragmentManager.BeginTransaction();

            var containerId = Resource.Id.fragmentContent;
            var devicesFragment = SupportFragmentManager.FindFragmentByTag(DevicesFragmentTag);
            var groupsFragment = SupportFragmentManager.FindFragmentByTag(GroupsFragmentTag);
            var analyticsFragment = SupportFragmentManager.FindFragmentByTag(AnalyticsFragmentTag);

            // A fragment found by tag is one the fragment manager kept across recreation; reusing
            // it avoids adding a second copy to the container.
            if (devicesFragment == null)
            {
                transaction.Add(containerId, DevicesFragment, DevicesFragmentTag);
            }
            else
            {
                DevicesFragment = (DevicesFragment)devicesFragment;
            }

            if (groupsFragment == null)
            {
                transaction.Add(containerId, GroupsFragment, GroupsFragmentTag);
            }
            else
            {
                GroupsFragment = (GroupsFragment)groupsFragment;
            }

            if (analyticsFragment == null)
            {
                transaction.Add(containerId, AnalyticsFragment, AnalyticsFragmentTag);
            }
            else
            {
                AnalyticsFragment = (AnalyticsFragment)analyticsFragment;
            }

            // All three fragments are hidden in the same transaction; the CurrentFragment
            // assignment below then shows only the chosen one in its own transaction.
            transaction.Hide(DevicesFragment);
            transaction.Hide(GroupsFragment);
            transaction.Hide(AnalyticsFragment);
            transaction.Commit();

            // Example: a restored tag of "groups" hides every fragment, then shows GroupsFragment
            // and copies its Title.
            switch (fragmentTag)
            {
                case DevicesFragmentTag:
                    CurrentFragment = DevicesFragment;
                    break;
                case GroupsFragmentTag:
                    CurrentFragment = GroupsFragment;
                    break;
                case AnalyticsFragmentTag:
                    CurrentFragment = AnalyticsFragment;
                    break;
            }
        }
    }
}
