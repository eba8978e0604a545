/*
 * Builds a new group from the user's devices on one list that mixes a single name input row with a
 * selectable row for each outlet or switch service. Tapping a device row toggles its IsAdded flag.
 * The save command requires at least two selected rows and a name, then CreateGroup runs
 * CreateGroupAsync under a loading indicator. CreateGroupAsync posts the group with one item per
 * selected row, fetches it back through the app client and logs an analytics event. On success the
 * screen closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Schema;
using LorroTro.App.Core.Properties;
using LorroTro.Api.Entities;
using LorroTro.DeviceFramework;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;

namespace LorroTro.App.Core.ViewModels
{
    public class AddGroupViewModel : RefreshableListViewModel<BaseModel>
    {
        public IMvxCommand SaveClickCommand { get; private set; }

        public override void OnItemClicked(BaseModel item)
        {
            base.OnItemClicked(item);

            // Rows that are not device rows, such as the name input, are ignored; a device row
            // flips between selected and not selected.
            var device = item as AddToGroupModel;

            if (device != null)
                device.IsAdded = !device.IsAdded;
        }

        public virtual void OnSaveClicked()
        {
            var selectedDevices = Data.Where(d => d is AddToGroupModel).Select(d => (AddToGroupModel)d);

            // The count runs before the name check. With three device rows and one of them
            // selected, the count is 1, so saving stops here. Any list that holds device rows has
            // also had the name row put at its start by UpdateCollection.
            if (selectedDevices.Count(d => d.IsAdded) < 2) {
                MessagingService.Snackbar(Resources.ErrorNotEnoughGroupItems);
                return;
            }
                
            var textInput = Data.FirstOrDefault(d => d is TextInputModel) as TextInputModel;
            // Trimming makes a name of only spaces count as empty; a null Result gives a null
            // name, which the check below also rejects.
            var groupName = textInput.Result?.Trim();

            if (String.IsNullOrEmpty(groupName)) {
                MessagingService.Snackbar(Resources.ErrorGroupNameEmpty);
                return;
            }

            CreateGroup(groupName);
        }

        public async void CreateGroup(string groupName)
        {
            MessagingService.ShowLoading(Resources.MessagingCreatingGroup);

            // The loading indicator is hidden whether the task succeeded or not; on failure the
            // screen stays open.
            var success = await AppCore.RunTaskAsync(() => CreateGroupAsync(groupName)).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (!success)
                return;

            MessagingService.Toast(Resources.MessageAddGroupSuccessful);

            await NavigationService.Close(this).ConfigureAwait(false);
        }

        public async Task CreateGroupAsync(string groupName)
        {
            var newItems = new List<GroupAddItemEntity>();
            var newDevices = Data.Where(d => d is AddToGroupModel).Select(d => (AddToGroupModel)d);

            foreach (var device in newDevices)
            {
                if (device.IsAdded)
                {
                    newItems.Add(new GroupAddItemEntity
                    {
                        DeviceUUID = device.Device.UUID,
                        ServiceUUID = device.Service.UUID,
                        CharacteristicUUID = device.Service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState).UUID
                    });
                }
            }

            var newGroup = new GroupAddEntity
            {
                Name = groupName,
                Items = newItems.ToArray()
            };

            var group = await ApiClient.Groups.AddGroupAsync(newGroup).ConfigureAwait(false);

            // The UUID returned by the add call is used both for this fetch and for the analytics
            // event.
            await AppClient.Groups.GetGroupAsync(group.UUID).ConfigureAwait(false);

            AnalyticsService.LogEvent("added_toggleable", new KeyValuePair<string, string>("type", "Group"), new KeyValuePair<string, string>("uuid", group.UUID.ToString()));
        }

        public override async Task LoadInitialPageAsync()
        {
            var devices = await AppClient.Devices.GetDevicesAsync().ConfigureAwait(false);

            // After ConfigureAwait(false) the continuation may run off the main thread, so the
            // bound Data list is updated there.
            InvokeOnMainThread(() => UpdateCollection(devices));
        }

        public override void Prepare()
        {
            base.Prepare();

            SaveClickCommand = new MvxCommand(OnSaveClicked);

            DataEmptyHint = Resources.HintNoDevicesFound;
            LoadingHint = Resources.MessagingLoadingDevices;
            Title = Resources.TitleAddGroup;
        }

        /// <summary>
        /// Reconciles Data with the latest device list while keeping existing rows, so selections
        /// survive a refresh. addGroupItems is a lazy query over Data that is evaluated again on
        /// each use, so the duplicate check in the add loop also sees rows added earlier in the
        /// same pass.
        /// </summary>
        private void UpdateCollection(IEnumerable<DeviceEntity> devices)
        {
            // Cleanup Data
            var addGroupItems = Data.Where(d => d is AddToGroupModel).Select(d => (AddToGroupModel)d);
            // Removals are collected first, so Data is not changed while the query over it is
            // being enumerated.
            var cleanup = new List<AddToGroupModel>();

            foreach (var item in addGroupItems)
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
                    if (service.TypeUUID != Service.Outlet && service.TypeUUID != Service.Switch)
                        continue;

                    // Group membership is not checked here; any Outlet or Switch service without a
                    // row gets one.
                    if (addGroupItems.FirstOrDefault(d => d.Device.UUID == device.UUID && d.Service.UUID == service.UUID) == null)
                        Data.Add(new AddToGroupModel(device, service));
                }
            }

            // The name row is inserted once, at index 0, and only when at least one device row
            // exists; with no supported services Data stays empty.
            if (Data.Count > 0) {
                var hasTextInput = Data.Any(d => d is TextInputModel);

                if (!hasTextInput) {
                    var input = new TextInputModel
                    {
                        EnterTextHint = Resources.HintEnterGroupName,
                        Hint = Resources.HintGroupName,
                        InputType = InputType.Name,
                        Icon = Icon.Group
                    };

                    Data.Insert(0, input);
                }
            }
        }
    }
}
