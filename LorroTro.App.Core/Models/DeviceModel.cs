/*
 * Wraps a device entity as a toggleable item and fixes its outlet and switch services as the
 * toggleable set when it is built. It listens to the entity, its settings and each toggleable
 * power-state characteristic, and re-raises the matching notifications for the bound properties. A
 * device with more than one toggleable service shows an action sheet with one item per service.
 * Other devices use the base toggle, which sends a control request for the first outlet or switch
 * service. Each control request goes through the app client and is then logged to analytics.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;
using LorroTro.DeviceFramework;
using Characteristic = LorroTro.DeviceFramework.Characteristic;
using Service = LorroTro.DeviceFramework.Service;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Models
{
    public class DeviceModel : ToggleableModel<DeviceEntity>
    {
        #region Public Properties

        public override byte[] Image => Entity.Settings.Image;

        public override bool IsOnline => Entity.IsOnline;

        /// <summary>
        /// Any progress above zero counts as an update in progress.
        /// </summary>
        public override bool IsFirmwareUpdateInProgress => Entity.FirmwareUpdateProgress > 0;

        public override string Name => Entity.Name;

        /// <summary>
        /// Filled once in the constructor and never refreshed.
        /// </summary>
        public DeviceServiceEntity[] ToggleableServices { get; }

        public override bool ToggleState
        {
            get
            {
                // An offline device always reads off, whatever its characteristics hold.
                if (!IsOnline)
                {
                    return false;
                }

                // A device with several gangs always reads on here, and the olive colour below
                // marks that mixed case.
                if (ToggleableServices.Length > 1)
                {
                    return true;
                }

                // A device with no toggleable services reads off.
                var characteristic = ToggleableServices.FirstOrDefault()?.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                // With no service or no power-state characteristic this compares null to true and
                // so reads off.
                return characteristic?.ValueAsBool() == true;
            }
        }

        public override Color ToggleStateColor
        {
            get
            {
                if (ToggleableServices.Length > 1)
                {
                    return Color.Olive;
                }

                return base.ToggleStateColor;
            }
        }

        #endregion

        #region Event Handlers

        private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Progress changes only refresh the colour.
                case nameof(Entity.FirmwareUpdateProgress):
                {
                    OnPropertyChanged(nameof(ToggleStateColor));

                    break;
                }

                case nameof(Entity.IsOnline):
                {
                    OnPropertyChanged(nameof(IsOnline));
                    // ToggleState and its colour depend on IsOnline, so both are re-raised.
                    OnPropertyChanged(nameof(ToggleState));
                    OnPropertyChanged(nameof(ToggleStateColor));

                    break;
                }

                case nameof(Entity.Name):
                {
                    OnPropertyChanged(nameof(Name));

                    break;
                }
            }
        }

        private void EntitySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // nameof of a member access yields only the last name, so this matches "Image".
                case nameof(Entity.Settings.Image):
                {
                    OnPropertyChanged(nameof(Image));

                    break;
                }
            }
        }

        private void ToggleCharacteristic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A value change on any watched gang refreshes the state and colour.
                case nameof(DeviceServiceCharacteristicEntity.Value):
                {
                    OnPropertyChanged(nameof(ToggleState));
                    OnPropertyChanged(nameof(ToggleStateColor));

                    break;
                }
            }
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// The first item tells whether toggling is allowed and the second carries the message. The
        /// offline check comes first, so an offline device in mid-update reports being offline.
        /// </summary>
        public override System.Tuple<bool, string> CanToggle()
        {
            if (!IsOnline)
            {
                return System.Tuple.Create(false, string.Format(Resources.ErrorOffline, Name));
            }

            if (IsFirmwareUpdateInProgress)
            {
                return System.Tuple.Create(false, string.Format(Resources.ErrorFirmwareUpdateInProgress, Name));
            }

            return System.Tuple.Create<bool, string>(true, null);
        }

        public void RequestToggleMultiGang()
        {
            var actionSheetConfig = new ActionSheetConfig
            {
                Title = string.Format(Resources.TitleToggle, Name), CancelButtonText = Resources.ActionCancel, UseBottomSheet = true
            };

            // Items follow the service order, and a service without a power-state characteristic
            // gets no item.
            foreach (var service in Entity.Services.Where(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch))
            {
                var characteristic = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                if (characteristic == null)
                {
                    continue;
                }

                // Each item proposes the opposite of the gang's current state, e.g. gang A on and
                // gang B off give "turn off A" and "turn on B". The lambda captures this
                // iteration's service and state.
                var state = !characteristic.ValueAsBool();

                actionSheetConfig.Items.Add(new ActionSheetItem
                {
                    Text = string.Format(state ? Resources.MessageTurnOn : Resources.MessageTurnOff, service.Caption), ClickAction = () => ToggleService(service, state)
                });
            }

            MessagingService.ActionSheet(actionSheetConfig);
        }

        public override void ToggleEntity()
        {
            // Only multi-gang devices take the action-sheet path; one or zero services go to the
            // base toggle.
            if (ToggleableServices.Length > 1)
            {
                RequestToggleMultiGang();

                return;
            }

            base.ToggleEntity();
        }

        /// <summary>
        /// Only the first outlet or switch service is controlled; with none, nothing is sent or
        /// logged.
        /// </summary>
        public override async Task ToggleEntityAsync(bool state)
        {
            var service = Entity.Services.FirstOrDefault(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch);

            if (service == null)
            {
                return;
            }

            await AppCore.AppClient.Devices.ControlDeviceAsync(Entity.UUID, service, state).ConfigureAwait(false);

            // Logging follows the awaited control call, so a call that throws is not logged.
            LogToggleEvent(service, state);
        }

        /// <summary>
        /// IsToggling brackets the request. A false result from RunTaskAsync skips the refresh and
        /// the snackbar.
        /// </summary>
        public async void ToggleService(DeviceServiceEntity service, bool state)
        {
            IsToggling = true;

            var result = await AppCore.RunTaskAsync(() => ToggleServiceAsync(service, state)).ConfigureAwait(false);

            IsToggling = false;

            if (!result)
            {
                return;
            }

            // ToggleState is re-raised here as well as by the characteristic handler.
            OnPropertyChanged(nameof(ToggleState));

            MessagingService.Snackbar(string.Format(state ? Resources.MessageTurnedOn : Resources.MessageTurnedOff, service.Caption));
        }

        /// <summary>
        /// Does the same as ToggleEntityAsync, but for a given service.
        /// </summary>
        public async Task ToggleServiceAsync(DeviceServiceEntity service, bool state)
        {
            await AppCore.AppClient.Devices.ControlDeviceAsync(Entity.UUID, service, state).ConfigureAwait(false);

            LogToggleEvent(service, state);
        }

        public DeviceModel(DeviceEntity entity) : base(entity)
        {
            Entity.PropertyChanged += Entity_PropertyChanged;
            Entity.Settings.PropertyChanged += EntitySettings_PropertyChanged;

            // Kept as an array so Length can be read cheaply by ToggleState and the toggle paths.
            ToggleableServices = Entity.Services.Where(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch).ToArray();

            // Devices with no toggleable service skip the characteristic subscriptions but still
            // get the entity and settings handlers.
            if (ToggleableServices.Length < 1)
            {
                return;
            }

            foreach (var service in ToggleableServices)
            {
                var characteristic = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                if (characteristic != null)
                {
                    characteristic.PropertyChanged += ToggleCharacteristic_PropertyChanged;
                }
            }
        }

        #endregion

        #region Logic

        private void LogToggleEvent(DeviceServiceEntity service, bool state)
        {
            // Services of other types are logged with the target "Device".
            string target = "Device";

            if (service.TypeUUID == Service.Outlet)
            {
                target = "Outlet";
            }
            else if (service.TypeUUID == Service.Switch)
            {
                target = "Switch";
            }
            else if (service.TypeUUID == Service.Configuration)
            {
                target = "Configuration";
            }

            // The event records the service type, its UUID and the requested state as "On" or
            // "Off".
            AnalyticsService.LogEvent
            (
                "toggle",
                new System.Collections.Generic.KeyValuePair<string, string>("target", target),
                new System.Collections.Generic.KeyValuePair<string, string>("target_uuid", service.UUID.ToString()),
                new System.Collections.Generic.KeyValuePair<string, string>("state", state ? "On" : "Off")
            );
        }

        #endregion
    }
}
