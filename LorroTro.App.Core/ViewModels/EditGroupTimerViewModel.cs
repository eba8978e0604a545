/*
 * Edits or deletes one timer of a group through the API, using the group (Entity) and timer that
 * the base timer view model holds. Prepare sets up the delete command and the page texts. The
 * delete command asks for confirmation, and only its OK button starts DeleteTimer, which runs the
 * request under a loading indicator and closes the page on success. SubmitRequestAsync sends the
 * edited action, time and repetition.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
	public class EditGroupTimerViewModel : ConfigureTimerViewModel<GroupEntity>, IAccentingColor
	{
		public Color AccentingColor
		{
			get
			{
				return Entity.Settings.DisplayColor;
			}
		}

		public IMvxCommand DeleteTimerClickCommand { get; private set; }

		private void DeleteTimer_Click()
		{
			var config = new AlertConfig()
			{
				Title = Resources.TitleConfirmDeleteTimer,
				Message = Resources.MessageConfirmDeleteTimer,
				OkButtonText = Resources.ActionDelete,
				CancelButtonText = Resources.ActionKeep,
				OkButtonClickAction = DeleteTimer
			};

			MessagingService.Alert(config);
		}

		public async void DeleteTimer()
		{
			MessagingService.ShowLoading(Resources.MessagingDeletingTimer);

			// The page closes only when RunTaskAsync reports true; on false it stays open, with
			// the loading indicator already hidden.
			var result = await AppCore.RunTaskAsync(DeleteTimerAsync).ConfigureAwait(false);

			MessagingService.HideLoading();

			if (result)
			{
				await NavigationService.Close(this).ConfigureAwait(false);
			}
		}

		public async Task DeleteTimerAsync()
		{
			await ApiClient.Groups.DeleteGroupTimerAsync(Entity.UUID, Timer.UUID).ConfigureAwait(false);
			// The toast and the analytics event come after the awaited delete, so they run only if
			// that call returns without throwing.
			MessagingService.Toast(Resources.MessageDeleteTimerSuccess);
			AnalyticsService.LogEvent("delete", new KeyValuePair<string, string>("target", "Group Timer"), new KeyValuePair<string, string>("target_uuid", Timer.UUID.ToString()));
		}

		public override async Task<Api.Entities.TimerEntity> SubmitRequestAsync()
		{
			// Repetition is read first because GetTimerDateTime takes it as input.
			var repeats = GetTimerRepetition();
			
			var editEntity = new Api.Entities.GroupTimerEditEntity()
			{
				Action = TimerAction,
				DateTime = GetTimerDateTime(repeats),
				Repeats = repeats
			};

			var result = await ApiClient.Groups.EditGroupTimerAsync(Entity.UUID, Timer.UUID, editEntity).ConfigureAwait(false);
			MessagingService.Toast(Resources.MessageUpdateTimerSuccess);
			return result;
		}

		public override void Prepare()
		{
			base.Prepare();

			DeleteTimerClickCommand = new MvxCommand(DeleteTimer_Click);
			LoadingMessage = Resources.MessagingUpdatingTimer;
			SubmitButtonText = Resources.ActionUpdateTimer;
			Title = Resources.TitleEditTimer;
		}
	}
}
