/*
 * Drives the screen for a single device: it mirrors the device's name and settings image into the
 * view, builds the feature tiles and the per-service toggles from the device's services, and
 * routes clicks to navigation, confirmation alerts or rename prompts. Handlers are attached to the
 * device, its settings and the event client in AddEventHandlers and detached in
 * RemoveEventHandlers, so those two methods must stay paired. API work goes through
 * AppClient.Devices. Renames and settings saves run through AppCore.RunTaskAsync inside async void
 * methods, so their callers return before the request ends. A pushed delete event for this device
 * closes the screen once the user dismisses the alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.DeviceFramework;
using LorroTro.EventFramework.Entities;
using LorroTro.Api.Entities;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;
using LorroTro.App.Data.Schema;
using LorroTro.Api;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Schema;
using LorroTro.App.Client;
using LorroTro.App.Extended.EventClient;

namespace LorroTro.App.Core.ViewModels
{
    /// <summary>
    /// ViewModel for visualizing a device.
    /// </summary>
    public class ViewDeviceViewModel : ViewToggleableViewModel<DeviceEntity>, IAccentingColor
    {
        /// <summary>
        /// Implements IAccentingColor by reading the settings directly, so it reflects whatever
        /// DisplayColor holds when read; Entity_PropertyChanged raises no change for it.
        /// </summary>
        public Color AccentingColor
        {
            get { return Entity.Settings.DisplayColor; }
        }

        /// <summary>
        /// Fills the delete resource format with the device name current at the time of each read.
        /// </summary>
        public override string DeletingMessage
        {
            get { return string.Format(Properties.Resources.MessagingDeletingDevice, Entity.Name); }
        }

        /// <summary>
        /// Served from Entity.Settings rather than a stored field; Entity_PropertyChanged re-raises
        /// it when an Image property changes.
        /// </summary>
        public override byte[] Image
        {
            get { return Entity.Settings.Image; }
        }

        /// <summary>
        /// Shared by the device and its settings object, so it switches only on the property name.
        /// A Name change retitles the screen. Because nameof(Entity.Settings.Image) is just
        /// "Image", an Image change on either object re-raises Image for the view. Every other
        /// property name is ignored.
        /// </summary>
        private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Entity.Name):
                    Title = Entity.Name;
                    break;

                case nameof(Entity.Settings.Image):
                    RaisePropertyChanged(() => Image);
                    break;
            }
        }

        /// <summary>
        /// Reacts only to device-deleted events whose UUID matches this device; other event types
        /// and other devices are ignored. The screen is closed from DismissedAction rather than
        /// right away, so it stays open until the user acknowledges the alert.
        /// </summary>
        private void EventClient_Received(object sender, LorroTro.Api.EventReceivedEventArgs e)
        {
            if (e.Event.Data is UserDeviceDeletedEntity deviceDeletedEntity)
            {
                if (Entity.UUID != deviceDeletedEntity.UUID) return;

                var messageConfig = new AlertConfig
                {
                    Title = Properties.Resources.TitleDeviceDeleted,
                    Message = Properties.Resources.MessageDeviceDeletedPrompt,
                    OkButtonText = Properties.Resources.ActionOk,
                    DismissedAction = () => {
                        NavigationService.Close(this);
                    }
                };

                MessagingService.Alert(messageConfig);
            }
        }

        /// <summary>
        /// Implements a click handler for our delete button. When invoked, this will prompt the user for confirmation on deleting
        /// the device from the API.
        /// </summary>
        public override void OnDeleteClick()
        {
            base.OnDeleteClick();

            // The alert only asks for confirmation: DeleteEntity runs as the OK action, so nothing
            // is deleted when the user picks the keep button.
            var config = new AlertConfig
            {
                Title = string.Format(Properties.Resources.TitleConfirmDeleteDevice, this.Entity.Name),
                Message = Properties.Resources.MessageConfirmDeleteDevice,
                OkButtonText = Properties.Resources.ActionDelete,
                CancelButtonText = Properties.Resources.ActionKeep,
                OkButtonClickAction = DeleteEntity
            };

            MessagingService.Alert(config);
        }

        /// <summary>
        /// Implements a click handler for each of our features.
        /// </summary>
        /// <param name="item">Feature that was clicked</param>
        public override void OnFeatureClick(FeatureModel item)
        {
            base.OnFeatureClick(item);

            // Feature tiles carry their identifier in Data. Items whose Data is not a string, or
            // matches none of the IDs below, get nothing beyond the base handler.
            if (item.Data is string itemData)
            {
                if (itemData == BoostFeatureID)
                {
                    var navParams = new ConfigureBoostViewModel<DeviceEntity>.NavigationParams
                    {
                        Entity = this.Entity
                    };
                    NavigationService.Navigate<AddDeviceBoostViewModel, ConfigureBoostViewModel<DeviceEntity>.NavigationParams>(navParams);
                }
                else if (itemData == EnergyFeatureID)
                {
                    // Only the first metering service is passed to both analytics models, each in
                    // a one-element array.
                    var service = Entity.Services.FirstOrDefault(s => s.TypeUUID == DeviceFramework.Service.Metering);
                    var analyticsItems = new AnalyticsItemModel[]
                    {
                        new AnalyticsHistoricalEnergyModel(new DeviceServiceEntity[] { service }),
                        new AnalyticsLiveEnergyModel(new DeviceServiceEntity[] { service })
                    };
                    var navParams = new DeviceEnergyViewModel.NavigationParams
                    {
                        Device = Entity,
                        Items = analyticsItems
                    };
                    NavigationService.Navigate<DeviceEnergyViewModel, DeviceEnergyViewModel.NavigationParams>(navParams);
                }
                else if (itemData == HistoryFeatureID)
                {
                    var navParams = new HistoryViewModel.NavigationParams
                    {
                        Device = Entity
                    };
                    NavigationService.Navigate<HistoryViewModel, HistoryViewModel.NavigationParams>(navParams);
                }
                else if (itemData == SupportFeatureID)
                {
                    var navParams = new DeviceSupportViewModel.NavigationParams
                    {
                        Device = Entity
                    };
                    NavigationService.Navigate<DeviceSupportViewModel, DeviceSupportViewModel.NavigationParams>(navParams);
                }
                else if (itemData == TimersFeatureID)
                {
                    var navParams = new TimersViewModel<DeviceEntity>.NavigationParams
                    {
                        Entity = this.Entity
                    };

                    NavigationService.Navigate<DeviceTimersViewModel, TimersViewModel<DeviceEntity>.NavigationParams>(navParams);
                }
            }
        }

        /// <summary>
        /// Implements a click handler for the device image. When invoked this will save the image with the device settings
        /// asynchronously.
        /// </summary>
        /// <param name="image">The image's raw data</param>
        public override void OnImageChosen(byte[] image)
        {
            base.OnImageChosen(image);

            // Storing the image on the settings lets the settings PropertyChanged refresh Image
            // through Entity_PropertyChanged; a failed save puts the old image back.
            var oldImage = Entity.Settings.Image;
            Entity.Settings.Image = image;
            SaveDeviceSettings(oldImage);
        }

        /// <summary>
        /// Implements a click handler for our settings button. When invoked, this will show the current device's settings via our
        /// settings page.
        /// </summary>
        public override void OnSettingsClick()
        {
            base.OnSettingsClick();

            var navParams = new DeviceSettingsViewModel.NavigationParams {
                Device = this.Entity
            };
            NavigationService.Navigate<DeviceSettingsViewModel, DeviceSettingsViewModel.NavigationParams>(navParams).ConfigureAwait(false);
        }

        /// <summary>
        /// Implements a click handler for our device's sub-toggleables (outlet switches).
        /// </summary>
        /// <param name="item">The clicked toggleable</param>
        public override void OnSubToggleableClick(ToggleDeviceServiceModel item)
        {
            base.OnSubToggleableClick(item);

            // Only outlet/switch toggles can be renamed; the cast yields null for any model that
            // is not a ToggleOutletSwitchServiceModel.
            var toggleItem = item as ToggleOutletSwitchServiceModel;

            // Only show rename dialog if the device contains more than one outlet switch
            if (toggleItem == null || SubToggleables.Count(s => s.Service.TypeUUID == DeviceFramework.Service.Outlet || s.Service.TypeUUID == DeviceFramework.Service.Switch) < 2) return;

            // Example: a device with one outlet and one configuration service counts 1 and returns
            // above, while a device with two outlets opens the prompt titled for an outlet. The
            // generic title is kept only when the service is neither type.
            var title = Properties.Resources.TitleRename;
            if (toggleItem.Service.TypeUUID == DeviceFramework.Service.Outlet) {
                title = Properties.Resources.TitleRenameOutlet;
            } else if (toggleItem.Service.TypeUUID == DeviceFramework.Service.Switch) {
                title = Properties.Resources.TitleRenameSwitch;
            }

            var config = new PromptConfig
            {
                Title = title,
                Message = string.Format(Properties.Resources.MessageEnterNewName, toggleItem.Title),
                Hint = Properties.Resources.HintNewName,
                InputType = InputType.Name,
                Icon = Icon.Edit,
                OkButtonText = Properties.Resources.ActionRename,
                CancelButtonText = Properties.Resources.ActionCancel
            };

            // Assigned after construction because the lambda reads config.Result, the text the
            // prompt fills in. The input is trimmed, and blank input or a name equal to the
            // current Caption (a case-sensitive comparison) makes no API call.
            config.OkButtonClickAction = () =>
            {
                var newName = config.Result?.Trim();
                if (string.IsNullOrWhiteSpace(newName) || newName.Equals(toggleItem.Service.Caption)) return;

                this.RenameService(newName, toggleItem.Service);
            };

            MessagingService.Prompt(config);
        }

        /// <summary>
        /// Adds event handlers when starting.
        /// </summary>
        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // The same handler is attached to both the device and its settings.
            // RemoveEventHandlers must detach all three subscriptions, or the device and the event
            // client keep references to this view model.
            Entity.PropertyChanged += Entity_PropertyChanged;
            Entity.Settings.PropertyChanged += Entity_PropertyChanged;
            EventClient.Received += EventClient_Received;
        }

        /// <summary>
        /// Implements the logic (Deleting device from the API) for deleting an entity.
        /// </summary>
        public override async Task DeleteEntityAsync()
        {
            // The analytics event is logged only after the delete call completes without throwing.
            await AppClient.Devices.DeleteDeviceAsync(Entity).ConfigureAwait(false);
            AnalyticsService.LogEvent("delete", new KeyValuePair<string, string>("target", "Device"), new KeyValuePair<string, string>("target_uuid", Entity.UUID.ToString()));
        }

        /// <summary>
        /// Returns the proper default icon for our device.
        /// </summary>
        /// <returns>Byte array of our asset's image</returns>
        public override byte[] GetDefaultIcon()
        {
            // The asset is chosen by AppClient.Devices from the device; nothing is cached here.
            return AppClient.Devices.GetDefaultIconForDevice(Entity);
        }

        /// <summary>
        /// Returns the proper default picture for our device.
        /// </summary>
        /// <returns>Byte array of our asset's image</returns>
        public override byte[] GetDefaultPicture()
        {
            return AppClient.Devices.GetDefaultPictureForDevice(Entity);
        }

        /// <summary>
        /// Implements the logic (API fetch) for getting an entity.
        /// </summary>
        /// <returns>The task to await</returns>
        public override Task GetEntityAsync()
        {
            // Returns the fetch task only; this method itself does not assign a result to Entity.
            return AppClient.Devices.GetDeviceAsync(Entity.UUID);
        }

        /// <summary>
        /// Removes event handlers from subscriptions when closing.
        /// </summary>
        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            Entity.PropertyChanged -= Entity_PropertyChanged;
            Entity.Settings.PropertyChanged -= Entity_PropertyChanged;
            EventClient.Received -= EventClient_Received;
        }

        /// <summary>
        /// Wraps RenameServiceAsync in a loading indicator. Being async void, it cannot be awaited
        /// by callers such as the prompt's OK action. The boolean from RunTaskAsync is ignored, and
        /// HideLoading runs once that task completes.
        /// </summary>
        public async void RenameService(string newName, DeviceServiceEntity service)
        {
            MessagingService.ShowLoading(Properties.Resources.MessagingRenaming);
            await AppCore.RunTaskAsync(() => RenameServiceAsync(newName, service)).ConfigureAwait(false);
            MessagingService.HideLoading();
        }

        /// <summary>
        /// Implements the logic (API Rename device) for renaming an entity.
        /// </summary>
        /// <param name="newName">New name of device</param>
        public override Task RenameEntityAsync(string newName)
        {
            // Sends an edit that carries only the new Name. Title is updated by
            // Entity_PropertyChanged only if the device later raises a Name change.
            return AppClient.Devices.EditDeviceAsync(Entity, new DeviceEditEntity
            {
                Name = newName
            });
        }

        public async Task RenameServiceAsync(string newName, DeviceServiceEntity service) {
            // Edits the service's Caption under this device's UUID; no local state is changed
            // here.
            await AppClient.Devices.EditDeviceServiceAsync(Entity.UUID, service, new DeviceServiceEditEntity {
                Caption = newName
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds only the features not already present, so repeated calls do not duplicate tiles.
        /// Energy depends on a metering service existing and is dropped once none remains, while
        /// the other four are added whenever they are missing. New tiles are collected in a list
        /// and added in a single AddRange.
        /// </summary>
        public override void UpdateFeatures()
        {
            var tempFeatures = new List<FeatureModel>();

            if (Entity.Services.Any(s => s.TypeUUID == DeviceFramework.Service.Metering))
            {
                if (!Features.Any(f => f.Data is string d && d.Equals(EnergyFeatureID)))
                {
                    // The feature gets every metering service, whereas the energy page opened in
                    // OnFeatureClick is built only from the first one.
                    tempFeatures.Add(new EnergyFeatureModel(Entity.Services.Where(s => s.TypeUUID == DeviceFramework.Service.Metering).ToArray())
                    {
                        Data = EnergyFeatureID,
                        Name = Properties.Resources.TitleEnergy
                    });
                }
            }
            else
            {
                // Removal is applied to Features at once, unlike additions, which wait for the
                // batch at the end.
                var energyFeature = this.Features.FirstOrDefault(f => f.Data is string d && d.Equals(EnergyFeatureID));
                if (energyFeature != null)
                {
                    this.Features.Remove(energyFeature);
                }
            }

            if (!Features.Any(f => f.Data is string d && d.Equals(TimersFeatureID)))
            {
                tempFeatures.Add(new FeatureModel
                {
                    Data = TimersFeatureID,
                    Icon = Icon.Alarm,
                    Name = Properties.Resources.TitleTimers
                });
            }

            if (!Features.Any(f => f.Data is string d && d.Equals(HistoryFeatureID)))
            {
                tempFeatures.Add(new FeatureModel
                {
                    Data = HistoryFeatureID,
                    Icon = Icon.History,
                    Name = Properties.Resources.TitleHistory
                });
            }

            if (!Features.Any(f => f.Data is string d && d.Equals(BoostFeatureID)))
            {
                tempFeatures.Add(new FeatureModel
                {
                    Data = BoostFeatureID,
                    Icon = Icon.Boost,
                    Name = Properties.Resources.TitleBoost
                });
            }

            // Only the newly collected tiles are sorted, by display name, so their order depends
            // on the localized strings; tiles already in Features keep their positions. Example:
            // on the first call for a metered device, Energy, Timers, History and Boost are sorted
            // among themselves, then Support is appended after them.
            tempFeatures = tempFeatures.OrderBy(f => f.Name).ToList();

            if (!Features.Any(f => f.Data is string d && d.Equals(SupportFeatureID)))
            {
                tempFeatures.Add(new FeatureModel {
                    Data = SupportFeatureID,
                    Icon = Icon.LiveHelp,
                    Name = Properties.Resources.TitleSupport
                });
            }

            // Features is changed only when at least one tile is new.
            if (tempFeatures.Count > 0)
            {
                Features.AddRange(tempFeatures);
            }
        }

        /// <summary>
        /// Reconciles SubToggleables with Entity.Services by service UUID. Stale toggles are
        /// removed first, then a toggle is created for each service that is not yet represented.
        /// </summary>
        public override void UpdateSubToggleables()
        {
            base.UpdateSubToggleables();

            // Remove old subtoggles that are no longer in the entity
            var oldToggleables = SubToggleables.Where(s =>
                !Entity.Services.Any(se => se.UUID == s.Service.UUID)
            ).ToArray();

            if (oldToggleables.Length > 0)
            {
                foreach (var toggleable in oldToggleables)
                {
                    SubToggleables.Remove(toggleable);
                }
            }

            var tempToggleables = new List<ToggleDeviceServiceModel>();

            // Add new subtoggles form entity
            foreach (var service in Entity.Services)
            {
                // Outlet and switch services get an outlet/switch toggle and configuration
                // services a beep toggle; services of any other type get no toggle.
                if (SubToggleables.FirstOrDefault(s => s.Service.UUID == service.UUID) == null)
                {
                    if (service.TypeUUID == DeviceFramework.Service.Outlet || service.TypeUUID == DeviceFramework.Service.Switch)
                    {
                        tempToggleables.Add(new ToggleOutletSwitchServiceModel(Entity, service));
                    }
                    else if (service.TypeUUID == DeviceFramework.Service.Configuration)
                    {
                        tempToggleables.Add(new ToggleBeepServiceModel(Entity, service));
                    }
                }
            }

            if (tempToggleables.Count > 0)
            {
                // OrderByDescending on a boolean puts outlet and switch toggles before beep
                // toggles. The sort is stable, so each group keeps the order of Entity.Services,
                // and new toggles land after existing ones. Example: new services [Configuration,
                // Outlet A, Switch B] are added as Outlet A, Switch B, Configuration.
                SubToggleables.AddRange(tempToggleables.OrderByDescending(s => s.Service.TypeUUID == DeviceFramework.Service.Outlet || s.Service.TypeUUID == DeviceFramework.Service.Switch));
            }
        }

        public override void Prepare()
        {
            base.Prepare();
            // Set after base.Prepare(), so any value the base call assigns is overwritten.
            this.DeleteButtonText = Properties.Resources.ActionDeleteDevice;
        }

        public override void Prepare(ViewToggleableViewModel<DeviceEntity>.NavigationParams parameter)
        {
            base.Prepare(parameter);
            // Entity is read only after base.Prepare(parameter) has run. The title starts from the
            // current name, and Entity_PropertyChanged keeps it updated from then on.
            this.Title = Entity.Name;
        }

        /// <summary>
        /// Performs save asynchronously to prevent ANR.
        /// </summary>
        private async void SaveDeviceSettings(byte[] oldImage)
        {
            // This is async void, so OnImageChosen returns before the save finishes. A failure is
            // shown by AppCore.RunTaskAsync and restores the old image.
            if (!await AppCore.RunTaskAsync(() => AppClient.Devices.SaveDeviceSettingsAsync(Entity.Settings)).ConfigureAwait(false))
                Entity.Settings.Image = oldImage;
        }
    }
}
