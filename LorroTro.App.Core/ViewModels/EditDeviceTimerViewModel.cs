/*
 * Edit screen for an existing device timer, built on the shared timer configuration form.
 * AdjustViewForTimer preselects the service the timer already controls. SubmitRequestAsync sends
 * the edited action, time, repetition, service and characteristic to the API. The delete command
 * asks for confirmation before DeleteTimer removes the timer and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.Commands;

using LorroTro.Api.Entities;
using LorroTro.Api.Schema;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.ViewModels {
	public class EditDeviceTimerViewModel : ConfigureDeviceTimerViewModel, IAccentingColor {
		public Color AccentingColor => Entity.Settings.DisplayColor;

		public IMvxCommand DeleteTimerClickCommand { get; private set; }

		/// <summary>
		/// Called when the Delete Timer button is clicked.
		/// </summary>
		private void DeleteTimer_Click() {
			// Deletion runs only from the confirm button, and Keep dismisses the alert without
			// changes.
			AlertConfig confirmDelete = new AlertConfig {
				Title = Resources.TitleConfirmDeleteTimer,
				Message = Resources.MessageConfirmDeleteTimer,
				OkButtonText = Resources.ActionDelete,
				CancelButtonText = Resources.ActionKeep,
				OkButtonClickAction = DeleteTimer
			};

			MessagingService.Alert(confirmDelete);
		}

		public override void AdjustViewForTimer() {
			base.AdjustViewForTimer();

			// Matches on the service UUID of the timer's first item for this device;
			// SelectedService is null when no listed service matches.
			SelectedService = Services.FirstOrDefault(s => ((DeviceServiceEntity)s.Data).UUID == Timer.Items.FirstOrDefault(i => i.DeviceUUID == Entity.UUID).ServiceUUID);
		}

		/// <summary>
		/// Run as the alert's OkButtonClickAction. The loading indicator is hidden once
		/// RunTaskAsync returns, and the screen closes only when it reports success.
		/// </summary>
		public async void DeleteTimer() {
			MessagingService.ShowLoading(Resources.MessagingDeletingTimer);

			bool success = await AppCore.RunTaskAsync(DeleteTimerAsync).ConfigureAwait(false);

			MessagingService.HideLoading();

			if (success) {
				await NavigationService.Close(this).ConfigureAwait(false);
			}
		}
		public async Task DeleteTimerAsync() {
			// The toast and the analytics delete event come after this call, so neither happens if
			// the delete throws.
			await ApiClient.Devices.DeleteDeviceTimerAsync(Entity.UUID, Timer.UUID).ConfigureAwait(false);

			MessagingService.Toast(Resources.MessageDeleteTimerSuccess);

			AnalyticsService.LogEvent("delete", new[] {
				new KeyValuePair<string, string>("target", "Device Timer"),
				new KeyValuePair<string, string>("target_uuid", Timer.UUID.ToString())
			});
		}
		public override async Task<TimerEntity> SubmitRequestAsync() {
			// The repetition is computed first because GetTimerDateTime takes it to work out the
			// timer's date and time.
			TimerRepetition repetition = GetTimerRepetition();
			DeviceTimerEditEntity request = new DeviceTimerEditEntity {
				Action = TimerAction,
				DateTime = GetTimerDateTime(repetition),
				Repeats = repetition,
				ServiceUUID = TimerService.UUID,
				CharacteristicUUID = TimerServiceCharacteristic.UUID
			};
			TimerEntity newTimer = await ApiClient.Devices.EditDeviceTimerAsync(Entity.UUID, Timer.UUID, request).ConfigureAwait(false);

			MessagingService.Toast(Resources.MessageUpdateTimerSuccess);

			return newTimer;
		}

		public override void Prepare() {
			base.Prepare();

			DeleteTimerClickCommand = new MvxCommand(DeleteTimer_Click);
			LoadingMessage = Resources.MessagingUpdatingTimer;
			SubmitButtonText = Resources.ActionUpdateTimer;
			Title = Resources.TitleEditTimer;
		}
	}
}
