/*
 * Lists the timers that belong to one group entity and sends the list's add action and item taps
 * to the group add-timer and edit-timer screens. Both scans fetch pages of the app's
 * items-per-page size for the group's UUID. The next-page scan differs from the initial scan only
 * in passing the current Cursor.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.Api;
using LorroTro.Api.Entities;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class GroupTimersViewModel :
        TimersViewModel<GroupEntity>,
        IAccentingColor
    {
        #region Properties

        /// <summary>
        /// The accent colour follows the group's display colour setting, so Entity and its Settings
        /// must be set before a binding reads this property.
        /// </summary>
        public Color AccentingColor
        {
            get => Entity.Settings.DisplayColor;
        }

        #endregion Properties

        #region Command methods

        public override void OnAddTimerClicked()
        {
            // Only the group is passed and Timer stays unset, because the add screen starts a new
            // timer for this group.
            var navParams = new ConfigureTimerViewModel<GroupEntity>.NavigationParams
            {
                Entity = Entity
            };

            NavigationService.Navigate<AddGroupTimerViewModel, ConfigureTimerViewModel<GroupEntity>.NavigationParams>(navParams);
        }

        public override void OnItemClicked(GenericListModel item)
        {
            base.OnItemClicked(item);

            // If the tapped item's Data is not a TimerEntity, the base handling still runs but no
            // edit screen opens.
            var timer = item.Data as TimerEntity;

            if (timer == null)
            {
                return;
            }

            // The edit screen gets both the owning group and the tapped timer.
            var navParams = new ConfigureTimerViewModel<GroupEntity>.NavigationParams
            {
                Entity = Entity,
                Timer = timer
            };

            NavigationService.Navigate<EditGroupTimerViewModel, ConfigureTimerViewModel<GroupEntity>.NavigationParams>(navParams);
        }

        #endregion Command methods

        #region Methods

        public override string GetDisplayName(TimerEntity timer)
        {
            // Group timers' display name is always the group's name
            return Entity.Name;
        }

        public override Task<ScanResult<TimerEntity>> ScanInitialPageAsync()
        {
            return ApiClient.Groups.ScanGroupTimersAsync(Entity.UUID, AppClient.ItemsPerPage);
        }

        public override Task<ScanResult<TimerEntity>> ScanNextPageAsync()
        {
            return ApiClient.Groups.ScanGroupTimersAsync(Entity.UUID, AppClient.ItemsPerPage, Cursor);
        }

        #endregion Methods
    }
}
