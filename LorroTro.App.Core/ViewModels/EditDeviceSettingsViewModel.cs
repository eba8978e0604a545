/*
 * Shows caller-supplied setting items for one device, taking the items, device and title from the
 * navigation parameters.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels {
	public class EditDeviceSettingsViewModel : ListViewModel<EditDeviceSettingModel, EditDeviceSettingsViewModel.NavigationParams>, IAccentingColor {
		public Color AccentingColor => Device.Settings.DisplayColor;
		public DeviceEntity Device { get; private set; }

		public override void Prepare(NavigationParams parameter) {
			// Items are added to what Data already holds, and Title is set even when null.
			Data.AddRange(parameter.Items);

			Device = parameter.Device;
			Title = parameter.Title;
		}

		public class NavigationParams : ListViewModel<EditDeviceSettingModel, NavigationParams>.NavigationParams {
			public DeviceEntity Device { get; set; }
			public string Title { get; set; }
		}
	}
}
