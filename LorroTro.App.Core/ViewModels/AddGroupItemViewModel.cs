/*
 * Lists the outlet and switch services of the user's devices that are not yet in a given group,
 * and adds one to the group when its row is tapped. Prepare(NavigationParams) must store the group
 * before loading, because LoadInitialPageAsync reads the group's UUID and UpdateCollection filters
 * against its items. Loading fetches the group and the device list, then UpdateCollection
 * reconciles the bound Data rows with those devices. A tap marks its row as adding, sends one add
 * request and shows the outcome. On success it removes the row after a short pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;
using LorroTro.App.Data.Schema;
using LorroTro.Api.Entities;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.ViewModels
{
    public class AddGroupItemViewModel : RefreshableListViewModel<AddToGroupModel, AddGroupItemViewModel.NavigationParams>, IAccentingColor
    {
        /// <summary>
        /// The screen's accent follows the group's display colour, so Group must be set before this
        /// is read.
        /// </summary>
        public Color AccentingColor
            => Group.Settings.DisplayColor;

        public GroupEntity Group { get; private set; }

        public async override void OnItemClicked(AddToGroupModel item)
        {
            base.OnItemClicked(item);

            // A row already added to the group, or still being added, is ignored, so a repeated
            // tap never sends a second add request.
            if (item.IsAdded || item.IsAdding)
                return;

            // The group item is tied to the characteristic whose type is PowerState within the
            // tapped service.
            var newItem = new GroupAddItemEntity
            {
                DeviceUUID = item.Device.UUID,
                ServiceUUID = item.Service.UUID,
                CharacteristicUUID = item.Service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState).UUID
            };

            item.IsAdding = true;

            // RunTaskAsync yields a flag that is false when the add did not succeed. IsAdding is
            // cleared either way, so the row can be tapped again after a failure.
            var success = await AppCore.RunTaskAsync(() => AppClient.Groups.AddGroupItemAsync(Group, newItem)).ConfigureAwait(false);

            item.IsAdding = false;

            if (!success) {
                item.IsAdded = false;
                MessagingService.Snackbar(String.Format(Resources.ErrorFailedToAddItem, item.Title));
                return;
            }

            item.IsAdded = true;

            MessagingService.Snackbar(String.Format(Resources.MessageAddItemSuccess, item.Title));

            // The added row stays visible for three seconds so the user can see its added state
            // before it leaves the list; the bound list is changed on the main thread.
            await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);

            InvokeOnMainThread(() => Data.Remove(item));
        }

        public async override Task LoadInitialPageAsync()
        {
            // The fetched group is discarded here; only the device list feeds UpdateCollection.
            await AppClient.Groups.GetGroupAsync(Group.UUID);
            var devices = await AppClient.Devices.GetDevicesAsync();

            UpdateCollection(devices);
        }

        public override void Prepare()
        {
            base.Prepare();

            DataEmptyHint = Resources.HintNoDevicesFound;
            LoadingHint = Resources.MessagingLoadingDevices;
            Title = Resources.TitleAddDevices;
        }

        public override void Prepare(AddGroupItemViewModel.NavigationParams parameter)
        {
            Group = parameter.Group;
        }

        private void UpdateCollection(IEnumerable<DeviceEntity> devices)
        {
            // Cleanup Data
            var cleanup = new List<AddToGroupModel>();

            // Rows are only collected here and removed afterwards, so Data is not changed while
            // this loop enumerates it. A row is dropped when its device is missing from the new
            // list or no longer has that service.
            foreach (var item in Data)
            {
                var device = devices.FirstOrDefault(d => d.UUID == item.Device.UUID);

                if (device == null)
                    cleanup.Add(item);
                else if (!device.Services.Any(s => s.UUID == item.Service.UUID))
                    cleanup.Add(item);
            }

            if (cleanup.Count > 0) {
                foreach (var item in cleanup)
                    Data.Remove(item);
            }

            // Add new devices
            foreach (var device in devices)
            {
                foreach (var service in device.Services)
                {
                    // Only Outlet and Switch services become rows. A service is skipped if a row
                    // for the same device and service already exists or the group already holds
                    // that pair. Example: a device whose outlet is already in the group and whose
                    // switch is not yields one new row, for the switch.
                    if (service.TypeUUID != Service.Outlet && service.TypeUUID != Service.Switch)
                        continue;

                    if (Data.FirstOrDefault(d => d.Device.UUID == device.UUID && d.Service.UUID == service.UUID) != null)
                        continue;

                    if (Group.Items.Any(i => i.Device.UUID == device.UUID && i.Service.UUID == service.UUID))
                        continue;

                    Data.Add(new AddToGroupModel(device, service));
                }
            }
        }

        /// <summary>
        /// Hides the base navigation parameters with a type that also carries the group that items
        /// are added to.
        /// </summary>
        public new class NavigationParams : ListViewModel<AddToGroupModel, AddGroupItemViewModel.NavigationParams>.NavigationParams
        {
            public GroupEntity Group { get; set; }
        }
    }
}
