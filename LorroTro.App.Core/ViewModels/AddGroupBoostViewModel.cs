/*
 * Sends a timed boost for a whole group and logs it under the analytics target "Group". Prepare
 * sets the group-specific help text, and EntityName is always the group's name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class AddGroupBoostViewModel : ConfigureBoostViewModel<GroupEntity>, IAccentingColor
    {
        #region Properties

        public Color AccentingColor => Entity.Settings.DisplayColor;

        public override string EntityName => Entity.Name;

        #endregion

        #region Methods

        public override async Task AddBoostAsync()
        {
            // The analytics event is logged only after the boost request completes without
            // throwing, with Minutes as the duration.
            await ApiClient.Groups.BoostGroupAsync(Entity.UUID, TimeSpan.FromMinutes(Minutes)).ConfigureAwait(false);

            AnalyticsService.LogEvent("boost", new[]
            {
                new KeyValuePair<string, string>("target", "Group"),
                new KeyValuePair<string, string>("target_uuid", Entity.UUID.ToString()),
                new KeyValuePair<string, string>("duration", Minutes.ToString())
            });
        }

        public override void Prepare()
        {
            base.Prepare();

            BoostHelpMessage = Resources.MessageGroupBoostHelp;
        }

        #endregion
    }
}
