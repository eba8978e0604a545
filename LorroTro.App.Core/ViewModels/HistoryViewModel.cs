/*
 * Shows a device's event history, loading pages of events from the device API and merging them
 * into Data on the main thread. Prepare(parameter) must supply Device before any load, because
 * every scan and each new EventModel uses it. Each scan stores the returned Cursor, and the
 * next-page load passes it back. The initial load also prunes rows, so after a refresh only events
 * from the first page remain; later pages only add rows or update existing ones.
 */
using MvvmCross.Commands;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;
using LorroTro.App.Core.Interfaces;
using LorroTro.Api;
using LorroTro.Api.Entities;
using System.Collections.Generic;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class HistoryViewModel :
        RefreshableListViewModel<EventModel, HistoryViewModel.NavigationParams>,
        IAccentingColor
    {
        #region Properties

        public Color AccentingColor
        {
            get => Device.Settings.DisplayColor;
        }

        /// <summary>
        /// Holds the paging position from the last scan, and LoadNextPageAsync passes it back to
        /// the device API.
        /// </summary>
        public Cursor Cursor { get; set; }

        public DeviceEntity Device { get; set; }

        #endregion Properties

        #region Methods

        public override async Task LoadInitialPageAsync()
        {
            var events = await ApiClient.Devices.ScanDeviceEventsAsync(Device.UUID, AppClient.ItemsPerPage).ConfigureAwait(false);

            Cursor = events.Cursor;

            // The scan resumes off the UI thread because of ConfigureAwait(false), so the
            // collection change is marshalled back to the main thread.
            InvokeOnMainThread(() =>
            {
                UpdateCollection(events.Entities, true);
            });
        }

        public override async Task LoadNextPageAsync()
        {
            var events = await ApiClient.Devices.ScanDeviceEventsAsync(Device.UUID, AppClient.ItemsPerPage, Cursor).ConfigureAwait(false);

            Cursor = events.Cursor;

            InvokeOnMainThread(() =>
            {
                UpdateCollection(events.Entities);
            });
        }

        public override void Prepare()
        {
            base.Prepare();

            DataEmptyHint = Resources.HintNothingToDisplay;
            LoadingHint = Resources.MessagingLoadingHistory;
            Title = Resources.TitleHistory;
        }

        /// <summary>
        /// Only the device to show history for is taken from the navigation parameter.
        /// </summary>
        public override void Prepare(NavigationParams parameter)
        {
            Device = parameter.Device;
        }

        /// <summary>
        /// Matches entries by event UUID. Existing rows get the fresh entity, and unknown events
        /// are inserted by timestamp.
        /// </summary>
        private void UpdateCollection(IEnumerable<EventEntity> collection, bool checkForRemovals = false)
        {
            if (checkForRemovals)
            {
                // Any row whose event is not in the incoming collection is removed, including rows
                // that came from later pages.
                var eventsToRemove = Data.Where(d => !collection.Any(c => c.UUID == d.Event.UUID)).ToArray();

                if (eventsToRemove.Length > 0)
                {
                    foreach (var eventToRemove in eventsToRemove)
                    {
                        Data.Remove(eventToRemove);
                    }
                }
            }

            foreach (var eventEntity in collection)
            {
                // The entity's own timestamp is converted to local time before it is compared or
                // stored, so later timestamp comparisons happen in local time.
                eventEntity.Timestamp = eventEntity.Timestamp.ToLocalTime();

                var dataEvent = Data.FirstOrDefault(d => d.Event.UUID == eventEntity.UUID);

                if (dataEvent == null)
                {
                    // A new event goes before the first row with an earlier timestamp. For
                    // example, with rows at 10:05, 10:00 and 09:50, an event at 09:55 is inserted
                    // at index 2. An event at 09:40 finds no earlier row and is appended at the
                    // end.
                    var dataEventWithLowerTimestamp = Data.FirstOrDefault(d => d.Event.Timestamp < eventEntity.Timestamp);

                    if (dataEventWithLowerTimestamp == null)
                    {
                        Data.Add(new EventModel(eventEntity, Device));
                    }
                    else
                    {
                        Data.Insert(Data.IndexOf(dataEventWithLowerTimestamp), new EventModel(eventEntity, Device));
                    }
                }
                else
                {
                    // A known event keeps its row and position, and only the wrapped entity is
                    // replaced.
                    dataEvent.Event = eventEntity;
                }
            }
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Hides the base list parameters type so this screen can receive the device whose history
        /// it shows.
        /// </summary>
        public new class NavigationParams :
            ListViewModel<EventModel, NavigationParams>.NavigationParams
        {
            #region Properties

            public DeviceEntity Device { get; set; }

            #endregion Properties
        }

        #endregion Classes
    }
}
