/*
 * Creates a timer for a group from the timer settings held by the ConfigureTimerViewModel base,
 * posts it through the API client and returns the created timer. The repetition is read first
 * because GetTimerDateTime takes it to work out the timer's date and time.
 */
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;
using LorroTro.Api.Entities;

namespace LorroTro.App.Core.ViewModels
{
    public class AddGroupTimerViewModel : ConfigureTimerViewModel<GroupEntity>, IAccentingColor
    {
        public Color AccentingColor
            => Entity.Settings.DisplayColor;

        public override async Task<TimerEntity> SubmitRequestAsync()
        {
            var repeats = GetTimerRepetition();
            var entity = new GroupTimerAddEntity
            {
                Action = TimerAction,
                DateTime = GetTimerDateTime(repeats),
                Repeats = repeats
            };

            // If this call throws, the success toast below is never shown.
            var result = await ApiClient.Groups.AddGroupTimerAsync(Entity.UUID, entity).ConfigureAwait(false);

            MessagingService.Toast(Resources.MessageAddTimerSuccess);

            return result;
        }

        public override void Prepare()
        {
            base.Prepare();

            LoadingMessage = Resources.MessagingAddingTimer;
            SubmitButtonText = Resources.ActionAddTimer;
            Title = Resources.TitleAddTimer;
        }
    }
}
