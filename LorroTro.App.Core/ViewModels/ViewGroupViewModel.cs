/*
 * Drives the screen for a single device group. It shows the group's image, name and accent color,
 * lists the group's outlet and switch services as sub-toggleables, and offers Energy, Timers and
 * Boost features that each open their own screen. Changes on the group and on its settings reach
 * the view through Entity_PropertyChanged, which AddEventHandlers and RemoveEventHandlers attach
 * and detach as a pair. Removing an item goes through a confirmation alert and RemoveItemAsync,
 * after which features and sub-toggleables are rebuilt on the main thread. When fewer than three
 * items remain, the user is asked to delete the whole group instead. A chosen image is applied
 * locally first and then saved in the background.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Schema;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Entities;
using Color = LorroTro.App.Data.Schema.Color;
using Resources = LorroTro.App.Core.Properties.Resources;
using Service = LorroTro.DeviceFramework.Service;

namespace LorroTro.App.Core.ViewModels
{
    /// <summary>
    /// Specializes the toggleable entity view model for GroupEntity. Entity, Features,
    /// SubToggleables, Title and the services used below are all inherited, since none is declared
    /// here.
    /// </summary>
    public class ViewGroupViewModel
        : ViewToggleableViewModel<GroupEntity>,
        IAccentingColor
    {
        /// <summary>
        /// Read straight from the group settings on every get, with no copy kept here.
        /// </summary>
        public Color AccentingColor
        {
            get { return Entity.Settings.DisplayColor; }
        }

        /// <summary>
        /// Assigned in the parameterless Prepare, so it stays null until that has run.
        /// </summary>
        public IMvxCommand AddDevicesClickCommand { get; private set; }

        public override string DeletingMessage
        {
            // The group's current name is put into the format string on every read, so a rename
            // shows the next time the text is asked for.
            get { return string.Format(Resources.MessagingDeletingGroup, Entity.Name); }
        }

        /// <summary>
        /// Kept in the group settings; OnImageChosen writes it there, and the settings' "Image"
        /// notification is forwarded as a change of this property.
        /// </summary>
        public override byte[] Image
        {
            get { return Entity.Settings.Image; }
        }

        private void AddDevices_Click()
        {
            // The group entity itself is passed on, so the add screen works on the same object
            // this view model shows.
            NavigationService.Navigate<AddGroupItemViewModel, AddGroupItemViewModel.NavigationParams>(new AddGroupItemViewModel.NavigationParams()
            {
                Group = Entity,
            });
        }
        /// <summary>
        /// Its OK action runs DeleteEntity and deletes the whole group, not only this item. The
        /// item serves only to pick the word for its kind in the message.
        /// </summary>
        public void ConfirmRemoveItemAndDeleteGroup(GroupItemEntity item)
        {
            // Outlet and switch services get their own word; any other service type falls back to
            // the generic device word, which is lower-cased in the message.
            string type = Resources.TypeDevice;

            if (item.Service.TypeUUID == Service.Outlet)
                type = Resources.TypeOutlet;
            else if (item.Service.TypeUUID == Service.Switch)
                type = Resources.TypeSwitch;

            AlertConfig alertConfig = new AlertConfig
            {
                Title = Resources.TitleConfirmDeleteGroup,
                Message = string.Format(Resources.MessageConfirmRemoveDeviceAndDeleteGroup, type.ToLower()),
                OkButtonText = Resources.ActionDelete,
                CancelButtonText = Resources.ActionCancel,
                OkButtonClickAction = DeleteEntity,
            };
            MessagingService.Alert(alertConfig);
        }
        /// <summary>
        /// Handles events from both the group and its settings. Only the names "Image" and "Name"
        /// are acted on: the first re-raises Image and the second copies the group name into Title.
        /// Every other property name is ignored.
        /// </summary>
        private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Image":
                    RaisePropertyChanged(() => Image);
                    break;
                case "Name":
                    Title = Entity.Name;
                    break;
            }
        }

        /// <summary>
        /// The base handler runs first, then the user must confirm. Only the OK button deletes the
        /// group; no action is set for the keep button.
        /// </summary>
        public override void OnDeleteClick()
        {
            base.OnDeleteClick();

            AlertConfig config = new AlertConfig
            {
                Title = string.Format(Resources.TitleConfirmDeleteDevice, Entity.Name),
                Message = Resources.MessageConfirmDeleteGroup,
                OkButtonText = Resources.ActionDelete,
                CancelButtonText = Resources.ActionKeep,
                OkButtonClickAction = DeleteEntity,
            };
            MessagingService.Alert(config);
        }
        public override void OnFeatureClick(FeatureModel item)
        {
            base.OnFeatureClick(item);

            // Features are told apart by the string stored in Data. If Data is not a string or
            // matches none of the three IDs, only the base handler has run.
            switch (item.Data as string)
            {
                case BoostFeatureID:
                    {
                        ConfigureBoostViewModel<GroupEntity>.NavigationParams navigationParams =
                            new ConfigureBoostViewModel<GroupEntity>.NavigationParams()
                            {
                                Entity = Entity,
                            };
                        NavigationService.Navigate<AddGroupBoostViewModel, ConfigureBoostViewModel<GroupEntity>.NavigationParams>(navigationParams);
                        break;
                    }
                case EnergyFeatureID:
                    {
                        // Metering: the first metering service of each item's device, once per
                        // device. Outlets and switches: the items' own services. Any array can be
                        // empty.
                        DeviceServiceEntity[] outletServicesWithMetering = Entity.Items.Where(i => i.Device.Services.Any(s => s.TypeUUID == Service.Metering))
                            .Select(s => s.Device.Services.FirstOrDefault(se => se.TypeUUID == Service.Metering)).Distinct().ToArray();

                        // Unlike the metering array, these hold each matching item's own service.
                        // For example, two outlets on one metered device give one metering entry
                        // and two outlet entries.
                        DeviceServiceEntity[] outletServices = Entity.Items.Where(i => i.Service.TypeUUID == Service.Outlet).Select(i => i.Service).ToArray();

                        DeviceServiceEntity[] switchServices = Entity.Items.Where(i => i.Service.TypeUUID == Service.Switch).Select(i => i.Service).ToArray();

                        // Models go in a fixed order: historical energy and live energy, then the
                        // outlet count, then the switch count. The list can stay empty, and the
                        // energy screen is opened all the same.
                        List<AnalyticsItemModel> analyticsItems = new List<AnalyticsItemModel>();

                        if (outletServicesWithMetering.Length > 0)
                        {
                            analyticsItems.Add(new AnalyticsHistoricalEnergyModel(outletServicesWithMetering));
                            analyticsItems.Add(new AnalyticsLiveEnergyModel(outletServicesWithMetering));
                        }
                        if (outletServices.Length > 0)
                        {
                            analyticsItems.Add(new AnalyticsOutletOnCountModel(outletServices));
                        }
                        if (switchServices.Length > 0)
                        {
                            analyticsItems.Add(new AnalyticsSwitchOnCountModel(switchServices));
                        }

                        GroupEnergyViewModel.NavigationParams navigationParams =
                            new GroupEnergyViewModel.NavigationParams()
                            {
                                Group = Entity,
                                Items = analyticsItems.ToArray(),
                            };
                        NavigationService.Navigate<GroupEnergyViewModel, GroupEnergyViewModel.NavigationParams>(navigationParams);
                        break;
                    }
                case TimersFeatureID:
                    {
                        TimersViewModel<GroupEntity>.NavigationParams navigationParams =
                            new TimersViewModel<GroupEntity>.NavigationParams()
                            {
                                Entity = Entity,
                            };
                        NavigationService.Navigate<GroupTimersViewModel, TimersViewModel<GroupEntity>.NavigationParams>(navigationParams);
                        break;
                    }
            }
        }
        public override void OnImageChosen(byte[] image)
        {
            base.OnImageChosen(image);

            // The image is set on the settings before saving, so the "Image" change notification
            // refreshes the bound picture at once; a failed save puts the old image back.
            var oldImage = Entity.Settings.Image;
            Entity.Settings.Image = image;
            SaveGroupSettings(oldImage);
        }
        public override void OnSettingsClick()
        {
            base.OnSettingsClick();

            GroupSettingsViewModel.NavigationParams navigationParams = new GroupSettingsViewModel.NavigationParams()
            {
                Group = Entity,
            };
            NavigationService.Navigate<GroupSettingsViewModel, GroupSettingsViewModel.NavigationParams>(navigationParams);
        }
        public override void OnSubToggleableClick(ToggleDeviceServiceModel item)
        {
            base.OnSubToggleableClick(item);

            ActionSheetConfig actionSheetConfig = new ActionSheetConfig
            {
                Title = Resources.HintChooseAction,
                CancelButtonText = Resources.ActionCancel,
            };
            actionSheetConfig.Items.Add(new ActionSheetItem
            {
                Text = Resources.ActionRemoveFromGroup,
                ClickAction = () =>
                {
                    // Matching on both device UUID and service UUID is needed because one device
                    // can add several services to a group. A null match means the item is no
                    // longer in the group, and the action does nothing.
                    GroupItemEntity groupItem = Entity.Items.FirstOrDefault(i =>
                        i.Device.UUID == item.Device.UUID && i.Service.UUID == item.Service.UUID);

                    if (groupItem == null)
                        return;
                    // With fewer than three items, removing one leaves at most a single member. A
                    // two-item group would keep one item, so the user is offered deleting the
                    // group instead.
                    if (Entity.Items.Count < 3)
                    {
                        ConfirmRemoveItemAndDeleteGroup(groupItem);
                        return;
                    }
                    RemoveItem(groupItem);
                },
            });
            MessagingService.ActionSheet(actionSheetConfig);
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            // Both subscriptions use the same handler. RemoveEventHandlers detaches from whatever
            // Settings object is current when it runs, so both calls must see the same Settings
            // instance.
            Entity.PropertyChanged += Entity_PropertyChanged;
            Entity.Settings.PropertyChanged += Entity_PropertyChanged;
        }
        public override async Task DeleteEntityAsync()
        {
            // The analytics event is logged only after the delete completes without throwing.
            // Because of ConfigureAwait(false), it may be logged away from the calling thread.
            await AppClient.Groups.DeleteGroupAsync(Entity).ConfigureAwait(false);

            AnalyticsService.LogEvent("delete", new KeyValuePair<string, string>("target", "Group"),
                new KeyValuePair<string, string>("target_uuid", Entity.UUID.ToString()));
        }
        public override Task GetEntityAsync()
        {
            // Returns the fetch task without awaiting it; nothing in this method stores the
            // fetched group.
            return AppClient.Groups.GetGroupAsync(Entity.UUID);
        }
        public override byte[] GetDefaultIcon()
        {
            return AppClient.Groups.GetDefaultIconForGroup(Entity);
        }
        public override byte[] GetDefaultPicture()
        {
            return AppClient.Groups.GetDefaultPictureForGroup(Entity);
        }
        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            Entity.PropertyChanged -= Entity_PropertyChanged;
            Entity.Settings.PropertyChanged -= Entity_PropertyChanged;
        }
        /// <summary>
        /// Only asks for confirmation; the removal itself starts when OK is pressed. A null item
        /// does nothing.
        /// </summary>
        public void RemoveItem(GroupItemEntity item)
        {
            if (item == null)
                return;

            // Uses the same type mapping as ConfirmRemoveItemAndDeleteGroup. The title uses the
            // word as it stands, while the message and loading text lower-case it.
            string type = Resources.TypeDevice;

            if (item.Service.TypeUUID == Service.Outlet)
                type = Resources.TypeOutlet;
            else if (item.Service.TypeUUID == Service.Switch)
                type = Resources.TypeSwitch;

            AlertConfig alertConfig = new AlertConfig
            {
                Title = string.Format(Resources.TitleConfirmRemoveDevice, type),
                Message = string.Format(Resources.MessageConfirmRemoveDevice, type.ToLower()),
                OkButtonText = Resources.ActionRemove,
                CancelButtonText = Resources.ActionCancel,
                OkButtonClickAction = async () =>
                {
                    MessagingService.ShowLoading(string.Format(Resources.MessagingRemovingDevice, type.ToLower()));
                    // RunTaskAsync reports success as a bool. The loading indicator is hidden
                    // either way, and the success toast appears only on true.
                    bool successful = await AppCore.RunTaskAsync(() => RemoveItemAsync(item)).ConfigureAwait(false);
                    MessagingService.HideLoading();

                    if (successful)
                        MessagingService.Toast(string.Format(Resources.MessageRemoveDeviceSuccessful, type));
                }
            };
            MessagingService.Alert(alertConfig);
        }
        public async Task RemoveItemAsync(GroupItemEntity item)
        {
            // The await does not resume on the captured context, so both refreshes are posted to
            // the main thread rather than run directly.
            await AppClient.Groups.DeleteGroupItemAsync(Entity, item).ConfigureAwait(false);

            InvokeOnMainThread(UpdateFeatures, true);
            InvokeOnMainThread(UpdateSubToggleables, true);
        }
        public override Task RenameEntityAsync(string newName)
        {
            // Only Name is filled in on the edit entity.
            return AppClient.Groups.EditGroupAsync(Entity, new GroupEditEntity
            {
                Name = newName,
            });
        }
        /// <summary>
        /// Merges into Features instead of rebuilding it. Energy is rebuilt, then swapped in place,
        /// added or removed to match the current items. Timers and Boost are added once if missing
        /// and are never removed here.
        /// </summary>
        public override void UpdateFeatures()
        {
            base.UpdateFeatures();
            List<FeatureModel> toBeAdded = new List<FeatureModel>();

            // Energy
            if (Entity.Items.Any(i => i.Device.Services.Any(s => s.TypeUUID == Service.Metering)))
            {
                // The entry is rebuilt from the metering services present now, so it follows the
                // group's items; an existing entry is replaced in its place.
                var energy = new EnergyFeatureModel(Entity.Items.Where(i => i.Device.Services.Any(s =>
                    s.TypeUUID == Service.Metering)).Select(s => s.Device.Services.FirstOrDefault(se =>
                    se.TypeUUID == Service.Metering)).Distinct().ToArray())
                {
                    Data = EnergyFeatureID,
                    Name = Resources.TitleEnergy,
                };
                // A negative index means there is no Energy entry yet, so the new one joins the
                // additions.
                var index = Features.IndexOf(Features.FirstOrDefault(f => f.Data is string data && data.Equals(EnergyFeatureID)));
                if (index < 0)
                    toBeAdded.Add(energy);
                else
                    Features[index] = energy;
            }
            else
            {
                FeatureModel feature = Features.FirstOrDefault(f => f.Data is string data && data.Equals(EnergyFeatureID));
                if (feature != null)
                {
                    Features.Remove(feature);
                }
            }

            // Timers
            if (!Features.Any(f => f.Data is string data && data.Equals(TimersFeatureID)))
            {
                toBeAdded.Add(new FeatureModel
                {
                    Data = TimersFeatureID,
                    Icon = Icon.Alarm,
                    Name = Resources.TitleTimers,
                });
            }

            // Boost Mode
            if (!Features.Any(f => f.Data is string data && data.Equals(BoostFeatureID)))
            {
                toBeAdded.Add(new FeatureModel
                {
                    Data = BoostFeatureID,
                    Icon = Icon.Boost,
                    Name = Resources.TitleBoost,
                });
            }

            // New entries are sorted by Name among themselves and appended after the entries
            // already present, which keep their positions.
            if (toBeAdded.Count > 0)
                Features.AddRange(toBeAdded.OrderBy(f => f.Name));
        }
        /// <summary>
        /// Also a merge, matched on device UUID plus service UUID. Entries without a matching group
        /// item are dropped first; then outlet and switch items that have no entry yet are added.
        /// </summary>
        public override void UpdateSubToggleables()
        {
            base.UpdateSubToggleables();

            // Remove possibly removed items
            ToggleDeviceServiceModel[] toBeRemoved = SubToggleables.Where(s =>
                !Entity.Items.Any(i => i.Device.UUID == s.Device.UUID && i.Service.UUID == s.Service.UUID)).ToArray();

            if (toBeRemoved.Length > 0)
            {
                foreach (var s in toBeRemoved)
                    SubToggleables.Remove(s);
            }

            // Add possibly added items
            List<ToggleOutletSwitchServiceModel> toBeAdded = new List<ToggleOutletSwitchServiceModel>();
            foreach (var item in Entity.Items.Where(i => i.Service.TypeUUID == Service.Outlet || i.Service.TypeUUID == Service.Switch))
            {
                if (!SubToggleables.Any(s => s.Device.UUID == item.Device.UUID && s.Service.UUID == item.Service.UUID))
                    toBeAdded.Add(new ToggleOutletSwitchServiceModel(item.Device, item.Service));
            }

            // As with features, only the new entries are sorted, here by Title, and they go after
            // the existing ones.
            if (toBeAdded.Count > 0)
                SubToggleables.AddRange(toBeAdded.OrderBy(s => s.Title));
        }
        public override void Prepare()
        {
            base.Prepare();

            AddDevicesClickCommand = new MvxCommand(AddDevices_Click);
            // Gives the inherited delete button the group-specific wording.
            DeleteButtonText = Resources.ActionDeleteGroup;
        }
        public override void Prepare(ViewToggleableViewModel<GroupEntity>.NavigationParams parameter)
        {
            base.Prepare(parameter);
            // Reads Entity right after the base call, so Entity must be set by the time
            // base.Prepare returns.
            Title = Entity.Name;
        }

        /// <summary>
        /// Fire-and-forget: the caller does not wait for the save. A failure is shown by
        /// AppCore.RunTaskAsync and restores <paramref name="oldImage"/>.
        /// </summary>
        private async void SaveGroupSettings(byte[] oldImage)
        {
            // A false result puts the old image back. Because the await does not resume on the
            // captured context, this assignment and the "Image" notification it raises may run off
            // the UI thread.
            if (!await AppCore.RunTaskAsync(() => AppClient.Groups.SaveGroupSettingsAsync(Entity.Settings)).ConfigureAwait(false))
                Entity.Settings.Image = oldImage;
        }
    }
}
