/*
 * Shows the user's devices and routes the add-device flow by platform. When the view is created,
 * the list is filled from the cached ActiveUser.Devices, then reconciled against the devices
 * fetched by LoadInitialPageAsync. UpdateCollection removes and adds entries by UUID rather than
 * rebuilding, so surviving rows stay in place. Adding a device first warns when mobile data is on
 * and only continues after that alert is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.Commands;

using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;
using LorroTro.App.Core.ViewModels.iOSOnboarding;
using NewDeviceViewModel = LorroTro.App.Core.ViewModels.AndroidOnboarding.NewDeviceViewModel;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.ViewModels {
	public class DevicesViewModel : RefreshableListViewModel<DeviceModel> {
		/// <summary>
		/// Counts LoadInitialPageAsync runs; LoadInitialPage uses it to skip calls made before the
		/// first async load.
		/// </summary>
		private int _loadCount;

		public IMvxCommand AddDeviceButtonClickCommand { get; private set; }

		/// <summary>
		/// Called when the 'Add Device' button is clicked.
		/// </summary>
		public virtual void OnAddDeviceClicked() {
			// Shared by the direct path and the alert's DismissedAction; platforms other than
			// Android and iOS do nothing.
			void navigateToNewDevice() {
				switch (DataCore.RuntimePlatform) {
					case LorroTro.App.Data.Schema.RuntimePlatform.Android:
						OnDroidAddDeviceClicked();
						break;
					case LorroTro.App.Data.Schema.RuntimePlatform.iOS:
						OniOSAddDeviceClicked();
						break;
				}
			}

			// With mobile data on, navigation waits for the alert to be dismissed, so this returns
			// to avoid navigating twice.
			if (OnboardingService.IsMobileDataEnabled) {
				AlertConfig disableMobileData = new AlertConfig {
					Title = Resources.TitleJustASec,
					Message = Resources.MessageDisableMobileData,
					OkButtonText = Resources.ActionOk,
					DismissedAction = navigateToNewDevice
				};

				MessagingService.Alert(disableMobileData);
				return;
			}

			navigateToNewDevice();
		}
		/// <summary>
		/// Called when adding new device while in the Android operating system.
		/// </summary>
		public virtual void OnDroidAddDeviceClicked() {
			NewDeviceViewModel.NavigationParams navigationParams = new NewDeviceViewModel.NavigationParams();

			NavigationService.Navigate<NewDeviceViewModel, NewDeviceViewModel.NavigationParams>(navigationParams);
		}
		/// <summary>
		/// Called when adding new device while in the iOS operating system.
		/// </summary>
		public virtual void OniOSAddDeviceClicked() {
			NavigationService.Navigate<HomeKitConfirmationViewModel>();
		}

		public override void OnItemClicked(DeviceModel item) {
			base.OnItemClicked(item);

			ViewDeviceViewModel.NavigationParams navigationParams = new ViewDeviceViewModel.NavigationParams {
				Entity = item.Entity
			};

			NavigationService.Navigate<ViewDeviceViewModel, ViewDeviceViewModel.NavigationParams>(navigationParams).ConfigureAwait(false);
		}
		public override void LoadInitialPage() {
			// Does nothing until LoadInitialPageAsync has run at least once, since only that
			// method raises _loadCount.
			if (_loadCount < 1) {
				return;
			}

			base.LoadInitialPage();
		}
		public override async Task LoadInitialPageAsync() {
			_loadCount++;

			DeviceEntity[] devices = await AppClient.Devices.GetDevicesAsync().ConfigureAwait(false);

			// After ConfigureAwait(false) the method may continue off the UI thread, so the bound
			// Data collection is changed on the main thread.
			InvokeOnMainThread(() => {
				UpdateCollection(devices);
			});
		}

		public override void Prepare() {
			base.Prepare();

			AddDeviceButtonClickCommand = new MvxCommand(OnAddDeviceClicked);
			DataEmptyHint = Resources.HintNoDevicesFound;
			LoadingHint = Resources.MessagingLoadingDevices;
			Title = Resources.TitleDevices;
		}

		public override void ViewCreated() {
			base.ViewCreated();

			UpdateCollection(ActiveUser.Devices);
		}

		private void UpdateCollection(IEnumerable<DeviceEntity> devices) {
			// Remove non-existent devices
			DeviceModel[] removedDevices = Data.Where(d => !devices.Any(de => de.UUID == d.Entity.UUID)).ToArray();

			if (removedDevices.Length > 0) {
				foreach (DeviceModel removedDevice in removedDevices) {
					Data.Remove(removedDevice);
				}
			}

			// Add new devices in
			DeviceEntity[] newDevices = devices.Where(d => !Data.Any(da => da.Entity.UUID == d.UUID)).ToArray();

			if (newDevices.Length > 0) {
				Data.AddRange(newDevices.Select(d => new DeviceModel(d)));
			}

			// IsDataEmpty is raised after the changes so the empty hint refreshes.
			RaisePropertyChanged(() => IsDataEmpty);
		}
	}
}
