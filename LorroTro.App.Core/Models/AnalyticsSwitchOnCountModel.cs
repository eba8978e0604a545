/*
 * Counts the switch services that read as switched on across the active user's devices, optionally
 * limited to the filter services matched by UUID. The constructor subscribes to each matching
 * power-state characteristic, and the handler then moves OnCount up or down by one on each value
 * change. OnDevicesUpdated replaces that running count with a fresh tally. OnItemClick walks the
 * same selection again to list the switches that are on in an alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;
using DeviceVariant = LorroTro.App.Extended.DeviceFramework.DeviceVariant;
using Characteristic = LorroTro.DeviceFramework.Characteristic;
using Service = LorroTro.DeviceFramework.Service;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Models
{
    public class AnalyticsSwitchOnCountModel : AnalyticsOnCountModel
    {
        #region Public Properties

        /// <summary>
        /// Only a count of exactly one uses the singular hint, so 0 and 2 both read as plural.
        /// </summary>
        public override string OnCountHint => OnCount == 1 ? Resources.HintSwitchSwitchedOn : Resources.HintSwitchesSwitchedOn;

        #endregion

        #region Public Methods

        public override void OnItemClick()
        {
            // The base behaviour runs before the alert is built.
            base.OnItemClick();

            var lines = new List<string>();

            foreach (var device in AppCore.ActiveUser.Devices)
            {
                var switchServices = device.Services.Where(s => s.TypeUUID == Service.Switch);

                // An empty filter keeps every switch service; otherwise a service stays only if
                // some filter entry has the same UUID.
                if (Filter.Length > 0)
                {
                    switchServices = switchServices.Where(s => Filter.Any(f => f.UUID == s.UUID));
                }

                // Count() enumerates the deferred query once just to test for emptiness, and the
                // foreach below enumerates it again.
                if (switchServices.Count() < 1)
                {
                    continue;
                }

                foreach (var switchService in switchServices)
                {
                    // Only the first power-state characteristic of a service is read; a service
                    // without one is skipped.
                    var characteristic = switchService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                    // The raw value is decoded with the type code looked up from the
                    // characteristic's name, then cast to bool, so switches that read off are left
                    // out.
                    if (characteristic == null || !(bool)Characteristic.RawValueToValue(characteristic.Value, Characteristic.TypeCodeFromName(characteristic.CharacteristicName)))
                    {
                        continue;
                    }

                    var line = device.Name;

                    // Only devices whose variant differs from the default get the service caption
                    // appended, so such lines read "Name, Caption".
                    if (device.Variant != DeviceVariant.Default)
                    {
                        line += ", " + switchService.Caption;
                    }

                    // Offline devices are still listed, with the lower-cased unavailable hint in
                    // brackets, e.g. "Hall, Left (unavailable)".
                    if (!device.IsOnline)
                    {
                        line += " (" + Resources.HintUnavailable.ToLower() + ")";
                    }

                    lines.Add(line);
                }
            }

            // The lines are joined one per row; with no switch on, the alert shows the fixed
            // no-switches message instead of an empty body.
            var alertConfig = new AlertConfig
            {
                Title = Resources.TitleSwitchesOn,
                Message = lines.Count > 0 ? string.Join("\n", lines) : Resources.MessageNoSwitchesOn,
                OkButtonText = Resources.ActionClose,
            };

            MessagingService.Alert(alertConfig);
        }

        #endregion

        #region Event Handlers

        private void PowerStateCharacteristic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications from anything other than a characteristic entity are ignored.
            if (!(sender is DeviceServiceCharacteristicEntity entity))
            {
                return;
            }

            // Only changes to Value on a power-state characteristic move the count.
            if (!e.PropertyName.Equals("Value") || entity.TypeUUID != Characteristic.PowerState)
            {
                return;
            }

            // A value that decodes to on adds one and any other value subtracts one, so each
            // notification is taken as a flip of that switch.
            OnCount += (bool)Characteristic.RawValueToValue(entity.Value, Characteristic.TypeCodeFromName(entity.CharacteristicName)) ? 1 : -1;
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// The filter and power-state checks here are the same as in OnItemClick, and only on
        /// switches are counted.
        /// </summary>
        public override void OnDevicesUpdated()
        {
            var count = 0;

            foreach (var device in AppCore.ActiveUser.Devices)
            {
                foreach (var service in device.Services.Where(s => s.TypeUUID == Service.Switch))
                {
                    if (Filter.Length > 0)
                    {
                        if (!Filter.Any(f => f.UUID == service.UUID))
                        {
                            continue;
                        }
                    }

                    var characteristic = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                    if (characteristic == null)
                    {
                        continue;
                    }

                    var power = (bool)Characteristic.RawValueToValue(characteristic.Value, Characteristic.TypeCodeFromName(characteristic.CharacteristicName));

                    if (!power)
                    {
                        continue;
                    }

                    count++;
                }
            }

            // OnCount is assigned once after the loop, not per matching switch.
            OnCount = count;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// With no filter services passed, every switch service of every device is watched.
        /// </summary>
        public AnalyticsSwitchOnCountModel(params DeviceServiceEntity[] filterServices) : base(filterServices)
        {
            foreach (var device in AppCore.ActiveUser.Devices)
            {
                var switchServices = device.Services.Where(s => s.TypeUUID == Service.Switch);

                if (filterServices.Length > 0)
                {
                    switchServices = switchServices.Where(s => filterServices.Any(f => f.UUID == s.UUID));
                }

                if (switchServices.Count() < 1)
                {
                    continue;
                }

                foreach (var switchService in switchServices)
                {
                    var characteristic = switchService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                    if (characteristic != null)
                    {
                        // Subscriptions are made only here, for the characteristics present when
                        // the model is built.
                        characteristic.PropertyChanged += PowerStateCharacteristic_PropertyChanged;
                    }
                }
            }
        }

        #endregion
    }
}
