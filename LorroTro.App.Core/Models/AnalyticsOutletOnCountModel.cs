/*
 * Counts how many outlet services are switched on and lists them when the tile is clicked. The
 * constructor subscribes to the PowerState characteristic of each outlet service, restricted to
 * the passed services when any are given. Each change event then adjusts OnCount by one.
 * OnDevicesUpdated replaces that running count with a full recount, and OnItemClick reads the
 * current states again to build the alert text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;
using DeviceVariant = LorroTro.App.Extended.DeviceFramework.DeviceVariant;

namespace LorroTro.App.Core.Models
{
    public class AnalyticsOutletOnCountModel : AnalyticsOnCountModel
    {
        /// <summary>
        /// Any count other than one, including zero, uses the plural hint.
        /// </summary>
        public override string OnCountHint => OnCount != 1 ? Resources.HintOutletsSwitchedOn : Resources.HintOutletSwitchedOn;

        /// <summary>
        /// Filtering here uses the filterServices parameter directly, with the same rule as Filter
        /// later: an empty array means every outlet of every device.
        /// </summary>
        public AnalyticsOutletOnCountModel(params DeviceServiceEntity[] filterServices) : base(filterServices)
        {
            foreach (var device in AppCore.ActiveUser.Devices)
            {
                var filteredServices = device.Services.Where(s => s.TypeUUID == Service.Outlet);

                if (filterServices.Length > 0)
                {
                    filteredServices = filteredServices.Where(s => filterServices.Any(f => f.UUID == s.UUID));
                }

                if (filteredServices.Count() < 1)
                {
                    continue;
                }

                foreach (var deviceService in filteredServices)
                {
                    var powerState = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                    if (powerState != null)
                    {
                        // Outlets without a PowerState characteristic are not tracked and never
                        // add to the count.
                        powerState.PropertyChanged += PowerStateCharacteristic_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the power states again at click time instead of relying on OnCount, so the list
        /// reflects the current values even if the count has drifted.
        /// </summary>
        public override void OnItemClick()
        {
            base.OnItemClick();

            var outlets = new List<string>();

            foreach (var device in AppCore.ActiveUser.Devices)
            {
                var filteredServices = device.Services.Where(s => s.TypeUUID == Service.Outlet);

                if (Filter.Length > 0)
                {
                    filteredServices = filteredServices.Where(s => Filter.Any(f => f.UUID == s.UUID));
                }

                if (filteredServices.Count() < 1)
                {
                    continue;
                }

                foreach (var deviceService in filteredServices)
                {
                    var powerState = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);
                    // A missing PowerState counts as off.
                    var onState = powerState != null && Characteristic.RawValueToValue<bool>(powerState.Value, Characteristic.TypeCodeFromName(powerState.CharacteristicName));

                    if (!onState)
                    {
                        continue;
                    }

                    var outlet = device.Name;

                    // The service caption is appended unless the device has the default variant.
                    if (device.Variant != DeviceVariant.Default)
                    {
                        outlet += $", {deviceService.Caption}";
                    }

                    // Offline devices are still listed, with a lowercased "unavailable" hint
                    // appended, because their last known state was on.
                    if (!device.IsOnline)
                    {
                        outlet += $" ({Resources.HintUnavailable.ToLower()})";
                    }

                    outlets.Add(outlet);
                }
            }

            var alertConfig = new AlertConfig
            {
                Title = Resources.TitleOutletsOn,
                Message = outlets.Count > 0 ? string.Join("\n", outlets) : Resources.MessageNoOutletsOn,
                OkButtonText = Resources.ActionClose
            };

            MessagingService.Alert(alertConfig);
        }

        /// <summary>
        /// Updates the count incrementally, adding one when the new value is on and subtracting one
        /// when it is off. The count stays right only while each Value change is a real on/off
        /// transition.
        /// </summary>
        private void PowerStateCharacteristic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is DeviceServiceCharacteristicEntity characteristic))
            {
                return;
            }

            // Only Value changes on PowerState characteristics affect the count.
            if (!e.PropertyName.Equals("Value") || characteristic.TypeUUID != Characteristic.PowerState)
            {
                return;
            }

            OnCount += Characteristic.RawValueToValue<bool>(characteristic.Value,
                                                            Characteristic.TypeCodeFromName(characteristic.CharacteristicName))
                           ? 1
                           : -1;
        }

        /// <summary>
        /// Counts from zero over all outlets that pass the filter, so any drift from the
        /// incremental handler is discarded; for example, two outlets on and one off gives OnCount
        /// 2.
        /// </summary>
        public override void OnDevicesUpdated()
        {
            var onCount = 0;

            foreach (var device in AppCore.ActiveUser.Devices)
            {
                foreach (var outlet in device.Services.Where(s => s.TypeUUID == Service.Outlet))
                {
                    if (Filter.Length > 0 && !Filter.Any(f => f.UUID == outlet.UUID))
                    {
                        continue;
                    }

                    var powerState = outlet.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);

                    if (powerState != null && Characteristic.RawValueToValue<bool>(powerState.Value, Characteristic.TypeCodeFromName(powerState.CharacteristicName)))
                    {
                        onCount++;
                    }
                }
            }

            OnCount = onCount;
        }
    }
}
