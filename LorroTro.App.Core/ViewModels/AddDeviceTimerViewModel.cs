/*
 * Adds a new timer to a device through the API, using the action, service and schedule from
 * ConfigureDeviceTimerViewModel. Prepare sets the add-specific loading message, button text and
 * title.
 */
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Schema;
using LorroTro.Api.Entities;
using LorroTro.Api.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class AddDeviceTimerViewModel : ConfigureDeviceTimerViewModel, IAccentingColor
    {

        #region Properties

        public Color AccentingColor => Entity.Settings.DisplayColor;

        #endregion

        #region Methods

        public override async Task<TimerEntity> SubmitRequestAsync()
        {
            // The repetition is computed first because GetTimerDateTime takes it as input.
            var repeats = GetTimerRepetition();

            var timerAdd = new DeviceTimerAddEntity
            {
                Action = TimerAction,
                DateTime = GetTimerDateTime(repeats),
                Repeats = repeats,
                ServiceUUID = TimerService.UUID,
                Characteristic = TimerServiceCharacteristic.UUID
            };

            var response = await ApiClient.Devices.AddDeviceTimerAsync(Entity.UUID, timerAdd).ConfigureAwait(false);
            // The success toast shows only after the API call returns; if the call throws, it is
            // skipped.
            MessagingService.Toast(Resources.MessageAddTimerSuccess);

            return response;
        }

        public override void Prepare()
        {
            base.Prepare();

            LoadingMessage = Resources.MessagingAddingTimer;
            SubmitButtonText = Resources.ActionAddTimer;
            Title = Resources.TitleAddTimer;
        }

        #endregion

    }
}
