/*
 * Energy screen for a single device. Prepare(NavigationParams) stores the device passed in by
 * navigation, and the parameterless Prepare sets the title. AccentingColor reads that device's
 * display color, so it fails until Device has been set.
 */
using MvvmCross;

using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels {
	public class DeviceEnergyViewModel : EnergyViewModel<DeviceEnergyViewModel.NavigationParams>, IAccentingColor {
		public Color AccentingColor => Device.Settings.DisplayColor;
		public DeviceEntity Device { get; private set; }

		public override void Prepare() {
			base.Prepare();

			Title = Resources.TitleEnergy;
		}

		public override void Prepare(NavigationParams parameter) {
			base.Prepare(parameter);

			Device = parameter.Device;
		}

		public class NavigationParams : EnergyViewModel<NavigationParams>.NavigationParams {
			public DeviceEntity Device { get; set; }
		}
	}
}
