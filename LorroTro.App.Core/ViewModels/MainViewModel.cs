/*
 * Hosts the main screen, which owns the devices, groups and analytics child view models. Prepare
 * constructs each child through the IoC container and prepares it, and the first ViewAppearing
 * starts loading their data. The loads run one after another: devices, then groups, then
 * analytics. User settings are saved every time the view has appeared.
 */
using MvvmCross;
using MvvmCross.Commands;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.ViewModels
{
    public class MainViewModel :
        BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Counts load starts. It is incremented before the first await, so an appearance during a
        /// running load does not start another one.
        /// </summary>
        private int _viewModelLoadCount;

        #endregion Fields

        #region Properties

        public IMvxCommand AccountOptionsButtonClickCommand { get; private set; }

        public AnalyticsViewModel AnalyticsViewModel { get; set; }

        public DevicesViewModel DevicesViewModel { get; set; }

        public GroupsViewModel GroupsViewModel { get; set; }

        #endregion Properties

        #region Command methods

        private void AccountOptions_Click()
        {
            NavigationService.Navigate<AccountOptionsViewModel>();
        }

        #endregion Command methods

        #region Methods

        public override void Prepare()
        {
            base.Prepare();

            AccountOptionsButtonClickCommand = new MvxCommand(AccountOptions_Click);

            // The children are built and prepared here rather than navigated to, so the main
            // screen owns their lifetime.
            DevicesViewModel = Mvx.IoCProvider.IoCConstruct<DevicesViewModel>();
            GroupsViewModel = Mvx.IoCProvider.IoCConstruct<GroupsViewModel>();
            AnalyticsViewModel = Mvx.IoCProvider.IoCConstruct<AnalyticsViewModel>();

            DevicesViewModel.Prepare();
            GroupsViewModel.Prepare();
            AnalyticsViewModel.Prepare();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Turns device-found notifications back on, after LoginViewModel switched them off.
            NetworkService.NotifyUserForDeviceFound = true;

            // Only the first appearance loads data; returning from another screen, such as account
            // options, does not reload.
            if (_viewModelLoadCount < 1)
            {
                LoadViewModelData();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Settings are saved on every appearance, including after returning from another
            // screen.
            AppCore.SaveUserSettings();
        }

        private async void LoadViewModelData()
        {
            _viewModelLoadCount++;

            // Each result is discarded, so the outcome of one load does not decide whether the
            // next one runs.
            _ = await RunTaskAsync(DevicesViewModel.LoadInitialPageAsync).ConfigureAwait(false);

            _ = await RunTaskAsync(GroupsViewModel.LoadInitialPageAsync).ConfigureAwait(false);

            _ = await RunTaskAsync(AnalyticsViewModel.LoadDataAsync).ConfigureAwait(false);
        }

        #endregion Methods
    }
}
