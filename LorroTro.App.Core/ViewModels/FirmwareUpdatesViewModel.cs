using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Extensions;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.ViewModels
{
	/// <summary>
	/// Lists devices with a pending firmware update, plus an "update all" row that is shown only
	/// while more than one device can still be started.
	/// </summary>
	public class FirmwareUpdatesViewModel : RefreshableListViewModel<BaseModel>
	{
		public ActionModel UpdateAllActionModel { get; private set; }

		private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is FirmwareUpdateModel model))
			{
				return;
			}

			switch (e.PropertyName)
			{
				case nameof(model.HasUpdateFailed):
				{
					var alert = new AlertConfig()
					{
						Title = Resources.TitleUpdateFailed,
						Message = string.Format(Resources.MessageFirmwareUpdateFailedFormatted, model.Device.Name),
						OkButtonText = Resources.ActionOk
					};

					MessagingService.Alert(alert);
					break;
				}
				case nameof(model.IsUpdateComplete):
				{
					MessagingService.Snackbar(string.Format(Resources.MessageDeviceUpdated, model.Device.Name));
					// The finished device stays visible for five seconds after the snackbar before
					// it is unsubscribed and removed from the list, on the main thread because the
					// collection is bound to the view.
					await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
					model.PropertyChanged -= Model_PropertyChanged;
					InvokeOnMainThread(() => Data.Remove(model));
					break;
				}
				case nameof(model.IsUpdateInProgress):
				{
					InvokeOnMainThread(AddRemoveUpdateAll);
					break;
				}
			}
		}

		public virtual void OnUpdateAllClicked()
		{
			var alert = new AlertConfig()
			{
				Title = Resources.TitleStartUpdates,
				Message = string.Format(Resources.MessageConfirmStartUpdates, Data.Count(d => d is FirmwareUpdateModel m && !m.IsUpdateInProgress && !m.IsUpdateComplete && !m.HasUpdateFailed)),
				OkButtonText = Resources.ActionStart,
				OkButtonClickAction = UpdateAll,
				CancelButtonText = Resources.ActionCancel
			};

			MessagingService.Alert(alert);
		}

		public override async Task LoadInitialPageAsync()
		{
			var devices = await AppClient.Devices.GetDevicesAsync().ConfigureAwait(false);

			// Skips offline devices, devices whose progress has reached 1, and devices already in
			// the list, so a refresh never adds duplicates.
			foreach (var device in devices.Where(d => d.FirmwareUpdateProgress < 1 && d.IsOnline && !Data.Any(da => da is FirmwareUpdateModel m && d.UUID == m.Device.UUID)))
			{
				var update = await ApiClient.Devices.CheckLatestFirmwwareAsync(device.UUID).ConfigureAwait(false);

				if (!update.IsLatest)
				{
					// Rows are added on the main thread because the collection is bound to the
					// view.
					InvokeOnMainThread(() =>
					{
						var model = new FirmwareUpdateModel(device, update);
						model.PropertyChanged += Model_PropertyChanged;
						Data.Add(model);
						AddRemoveUpdateAll();
					});
				}
			}

			// Runs again after the loop so the "update all" row is also corrected when no device
			// was added; queued on the main thread after the rows added above.
			InvokeOnMainThread(AddRemoveUpdateAll);
		}

		public async void UpdateAll()
		{
			var tasks = new List<Task<bool>>();

			// Only devices that have not started, finished or failed are included; the same filter
			// is used for the confirmation count and for AddRemoveUpdateAll. The rows are listed
			// first: a started row removes "update all" from Data.
			foreach (var model in Data.Where(d => d is FirmwareUpdateModel m && !m.IsUpdateInProgress && !m.IsUpdateComplete && !m.HasUpdateFailed).ToList())
			{
				tasks.Add(AppCore.RunTaskAsync(() => ApplyUpdateAsync((FirmwareUpdateModel)model)));
			}

			if (tasks.Count < 1)
			{
				return;
			}

			MessagingService.ShowLoading(Resources.MessagingStartingUpdates);
			await Task.WhenAll(tasks).ConfigureAwait(false);
			InvokeOnMainThread(AddRemoveUpdateAll);
			MessagingService.HideLoading();

			// Every task has completed after WhenAll, so reading Result does not block.
			var successes = tasks.Count(t => t.Result);
			var result = new AlertConfig()
			{
				OkButtonText = Resources.ActionOk
			};

			if (successes != 0)
			{
				result.Title = Resources.TitleUpdatesStarted;
				result.Message = string.Format(Resources.MessageUpdatesStarted, successes);
			}
			else
			{
				result.Title = Resources.TitleStartUpdateFailed;
				result.Message = Resources.MessageNoUpdatesStarted;
			}

			MessagingService.Alert(result);
		}

		public async Task ApplyUpdateAsync(FirmwareUpdateModel model)
		{
			await model.ApplyUpdateAsync().ConfigureAwait(false);
			// The model is marked in progress only after ApplyUpdateAsync returns, so an exception
			// leaves it startable for a later attempt.
			model.IsUpdateInProgress = true;
		}

		public override void Prepare()
		{
			base.Prepare();

			UpdateAllActionModel = new ActionModel(Resources.MessageMultipleUpdatesAvailable, Resources.ActionUpdateAll, OnUpdateAllClicked);
			DataEmptyHint = Resources.HintNoUpdatesAvailable;
			LoadingHint = Resources.MessagingCheckingForUpdates;
			Title = Resources.TitleFirmwareUpdates;
		}

		public override void ViewCreated()
		{
			base.ViewCreated();
			UpdateCollection(ActiveUser.Devices);
		}

		private void AddRemoveUpdateAll()
		{
			// Counts the devices that can still be started; for example, 3 such devices show the
			// row and 1 removes it.
			var startableCount = Data.Count(d => d is FirmwareUpdateModel m && !m.IsUpdateInProgress && !m.IsUpdateComplete && !m.HasUpdateFailed);

			if (startableCount > 1 && !Data.Contains(UpdateAllActionModel))
			{
				// Index 0 keeps the "update all" row above the device rows.
				Data.Insert(0, UpdateAllActionModel);
			}
			else if (startableCount < 2 && Data.Contains(UpdateAllActionModel))
			{
				Data.Remove(UpdateAllActionModel);
			}
		}

		private void UpdateCollection(IEnumerable<DeviceEntity> devices)
		{
			var newModels = new List<FirmwareUpdateModel>();
			// Devices whose update has already started are shown as in progress, with no update
			// information attached.
			foreach (var device in devices.Where(d => d.FirmwareUpdateProgress > 0))
			{
				var model = new FirmwareUpdateModel(device, null)
				{
					IsUpdateInProgress = true
				};
				// Subscribed as the rows LoadInitialPageAsync adds are, so completion and failure
				// are handled for every row.
				model.PropertyChanged += Model_PropertyChanged;
				newModels.Add(model);
			}

			if (newModels.Count > 0)
			{
				Data.AddRange(newModels);
			}
		}
	}
}
