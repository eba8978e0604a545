/*
 * Lists two device settings entries, Display and About Device, and opens the matching screen when
 * one is tapped. Each list item carries one of the string ids in its Data, and OnItemClicked
 * switches on that id to build the next screen's parameters from the current Device. The device
 * arrives through Prepare(NavigationParams) and is written to and read back from saved instance
 * state under DeviceBundleKey, so it survives a state restore.
 */
using System.Collections.Generic;

using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels {
	public class DeviceSettingsViewModel : ListViewModel<GenericListModel, DeviceSettingsViewModel.NavigationParams>, IAccentingColor {
		/// <summary>
		/// Item ids are stored in GenericListModel.Data by GenerateDeviceSettings and matched in
		/// OnItemClicked, so changing a value in one place only leaves that item doing nothing when
		/// tapped.
		/// </summary>
		public const string AboutDeviceID = "about_device";
		public const string DeviceBundleKey = "device";
		public const string DisplayID = "display";

		public Color AccentingColor => Device.Settings.DisplayColor;
		public DeviceEntity Device { get; private set; }

		public override void OnItemClicked(GenericListModel item) {
			base.OnItemClicked(item);

			// Items whose Data is null or not a string are ignored after the base handling, and an
			// unknown string id falls through the switch without navigating.
			string itemId = item.Data as string;

			if (itemId == null) {
				return;
			}

			switch (itemId) {
				case AboutDeviceID: {
					AboutDeviceViewModel.NavigationParams navigationParams = new AboutDeviceViewModel.NavigationParams {
						Device = Device
					};

					NavigationService.Navigate<AboutDeviceViewModel, AboutDeviceViewModel.NavigationParams>(navigationParams);
					break;
				}
				case DisplayID: {
					List<EditDeviceSettingModel> settings = new List<EditDeviceSettingModel>();

					// The Display screen is given one editable setting, the device color, and
					// takes the tapped item's title as its own.
					settings.Add(new SelectDeviceColorModel(Device));

					EditDeviceSettingsViewModel.NavigationParams navigationParams = new EditDeviceSettingsViewModel.NavigationParams {
						Device = Device,
						Items = settings.ToArray(),
						Title = item.Title
					};

					NavigationService.Navigate<EditDeviceSettingsViewModel, EditDeviceSettingsViewModel.NavigationParams>(navigationParams);
					break;
				}
			}
		}

		public override void Prepare() {
			base.Prepare();

			Title = Resources.TitleDeviceSettings;

			// GenerateDeviceSettings appends to Data, so each call to this Prepare adds another
			// pair of items.
			GenerateDeviceSettings();
		}

		public override void Prepare(NavigationParams parameter) {
			Device = parameter.Device;
		}

		public override void OnSaveInstanceState(IDictionary<string, object> outState) {
			base.OnSaveInstanceState(outState);

			outState.Add(DeviceBundleKey, Device);
		}

		public override void OnRestoreSavedInstanceState(IDictionary<string, object> inState) {
			base.OnRestoreSavedInstanceState(inState);

			// The lookup and cast fail if the key is absent or holds another type, so this depends
			// on OnSaveInstanceState having stored the device.
			Device = (DeviceEntity)inState[DeviceBundleKey];
		}

		private void GenerateDeviceSettings() {
			Data.Add(new GenericListModel {
				Title = Resources.TitleDisplay,
				Description = Resources.MessageDeviceDisplayDescription,
				Icon = Icon.Brightness,
				Data = DisplayID
			});
			Data.Add(new GenericListModel {
				Title = Resources.TitleAboutDevice,
				Description = Resources.MessageAboutDeviceDescription,
				Icon = Icon.DeviceInfo,
				Data = AboutDeviceID
			});
		}

		public class NavigationParams : ListViewModel<GenericListModel, NavigationParams>.NavigationParams {
			public DeviceEntity Device { get; set; }
		}
	}
}
