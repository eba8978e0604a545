/*
 * Lists a device's timers page by page from the API and opens add or edit screens for them. Paging
 * starts with ScanInitialPageAsync, then ScanNextPageAsync passes the base's Cursor to continue
 * after the last page. Both navigation paths pass the current Entity, and editing also passes the
 * tapped TimerEntity.
 */
using System.Linq;
using System.Threading.Tasks;

using LorroTro.Api;
using LorroTro.Api.Entities;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;
using LorroTro.App.Data.Schema;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.ViewModels {
	public class DeviceTimersViewModel : TimersViewModel<DeviceEntity>, IAccentingColor {
		public Color AccentingColor => Entity.Settings.DisplayColor;

		public override void OnAddTimerClicked() {
			ConfigureTimerViewModel<DeviceEntity>.NavigationParams navigationParams = new ConfigureTimerViewModel<DeviceEntity>.NavigationParams {
				Entity = Entity
			};

			NavigationService.Navigate<AddDeviceTimerViewModel, ConfigureTimerViewModel<DeviceEntity>.NavigationParams>(navigationParams);
		}
		public override void OnItemClicked(GenericListModel item) {
			base.OnItemClicked(item);

			// Rows without a TimerEntity in Data are ignored after the base click handling.
			TimerEntity timer = item.Data as TimerEntity;

			if (timer == null) {
				return;
			}

			ConfigureTimerViewModel<DeviceEntity>.NavigationParams navigationParams = new ConfigureTimerViewModel<DeviceEntity>.NavigationParams {
				Entity = Entity,
				Timer = timer
			};

			NavigationService.Navigate<EditDeviceTimerViewModel, ConfigureTimerViewModel<DeviceEntity>.NavigationParams>(navigationParams);
		}

		/// <summary>
		/// Names a timer after the service it controls only when the device has more than one
		/// outlet or switch service and that service has a caption. Otherwise the device name is
		/// used. For example, outlets captioned "Lamp" and "Fan" with a timer on the first give
		/// "Lamp", while a device with one captioned outlet gives its device name. The lookup uses
		/// the timer's first item for this device.
		/// </summary>
		public override string GetDisplayName(TimerEntity timer) {
			// Get a list of what 'power control' services we own
			DeviceServiceEntity[] switchServices = Entity.Services.Where(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch).ToArray();

			// Get the affected service of this timer
			DeviceServiceEntity affectedService = switchServices.FirstOrDefault(s => s.UUID == timer.Items.FirstOrDefault(i => i.DeviceUUID == Entity.UUID).ServiceUUID);

			// A caption is an easier identifier than the service name
			if (switchServices.Length > 1 && affectedService != null && !string.IsNullOrWhiteSpace(affectedService.Caption)) {
				return affectedService.Caption;
			}

			return Entity.Name;
		}
		public override Task<ScanResult<TimerEntity>> ScanInitialPageAsync() {
			return ApiClient.Devices.ScanDeviceTimersAsync(Entity.UUID, AppClient.ItemsPerPage);
		}
		/// <summary>
		/// Cursor comes from the base paging state, so this continues after the previous page.
		/// </summary>
		public override Task<ScanResult<TimerEntity>> ScanNextPageAsync() {
			return ApiClient.Devices.ScanDeviceTimersAsync(Entity.UUID, AppClient.ItemsPerPage, Cursor);
		}
	}
}
