/*
 * Keeps live voltage, current and power totals for metering services and exposes them as formatted
 * titles for an analytics tile. The constructor picks the metering services, either the ones
 * passed in or, when none are passed, the first metering service of each of the active user's
 * devices. For each service that has all three characteristics, it stores one EnergyItem per
 * characteristic and subscribes to that characteristic's change events. Characteristic events and
 * OnDevicesUpdated both write into the stored items and then call Recalculate, which folds the
 * three lists into the Voltage, Amperage and Wattage properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// The setters of the three numeric properties raise change notifications for the title
    /// strings, not for their own names, so bindings should use the titles.
    /// </summary>
    public class AnalyticsLiveEnergyModel : AnalyticsItemModel
    {
        /// <summary>
        /// One item per subscribed service in each list, keyed by the characteristic UUID in
        /// FilterUUID; the lists are filled only in the constructor.
        /// </summary>
        private readonly List<EnergyItem> _amperages = new List<EnergyItem>();
        private readonly List<EnergyItem> _voltages = new List<EnergyItem>();
        private readonly List<EnergyItem> _wattages = new List<EnergyItem>();
        private double _amperage;
        private double _voltage;
        private double _wattage;

        public double Amperage
        {
            get => _amperage;

            set
            {
                if (_amperage == value)
                {
                    return;
                }

                _amperage = value;
                OnPropertyChanged("VoltageAmperageTitle");
            }
        }

        public DeviceServiceEntity[] Filter { get; }

        public string LiveHint => Resources.HintLive.ToUpper();

        /// <summary>
        /// Both numbers share one title, so both the Voltage and the Amperage setters notify this
        /// name.
        /// </summary>
        public string VoltageAmperageTitle => string.Format(Resources.MessageVoltage, Voltage) + ", " +
                                              string.Format(Resources.MessageAmperage, Amperage);

        public double Voltage
        {
            get => _voltage;

            set
            {
                if (_voltage == value)
                {
                    return;
                }

                _voltage = value;
                OnPropertyChanged("VoltageAmperageTitle");
            }
        }

        public string WattageTitle => string.Format(Resources.MessageWattage, Wattage) ?? "";

        public double Wattage
        {
            get => _wattage;

            set
            {
                if (_wattage == value)
                {
                    return;
                }

                _wattage = value;
                OnPropertyChanged("WattageTitle");
            }
        }

        /// <summary>
        /// Filter keeps the caller's array before the empty case is replaced, so an empty Filter
        /// later means "all metering services".
        /// </summary>
        public AnalyticsLiveEnergyModel(params DeviceServiceEntity[] filterServices)
        {
            Filter = filterServices;

            // Without explicit services, each device that has a metering service contributes only
            // its first one.
            if (filterServices.Length < 1)
            {
                filterServices = AppCore.ActiveUser.Devices.Where(d => d.Services.Any(s => s.TypeUUID == Service.Metering))
                                        .Select(s => s.Services.FirstOrDefault(se => se.TypeUUID == Service.Metering))
                                        .ToArray();
            }

            foreach (var deviceService in filterServices)
            {
                // Services passed in by the caller can be of any type, so non-metering ones are
                // dropped here.
                if (deviceService.TypeUUID != Service.Metering)
                {
                    continue;
                }

                var voltageCharacteristic = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Voltage);
                var amperageCharacteristic = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Current);
                var wattageCharacteristic = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Wattage);

                // A service missing any of voltage, current or wattage is ignored entirely, which
                // keeps the three lists the same length.
                if (voltageCharacteristic == null || amperageCharacteristic == null || wattageCharacteristic == null)
                {
                    continue;
                }

                // The initial readings are taken now so the first Recalculate already shows values
                // before any change event arrives.
                _voltages.Add(new EnergyItem {FilterUUID = voltageCharacteristic.UUID, Value = GetValueFromRawValue(voltageCharacteristic)});
                _amperages.Add(new EnergyItem {FilterUUID = amperageCharacteristic.UUID, Value = GetValueFromRawValue(amperageCharacteristic)});
                _wattages.Add(new EnergyItem {FilterUUID = wattageCharacteristic.UUID, Value = GetValueFromRawValue(wattageCharacteristic)});

                // All three subscriptions share one handler, which tells the characteristics apart
                // by TypeUUID.
                voltageCharacteristic.PropertyChanged += MeteringCharacteristic_PropertyChanged;
                amperageCharacteristic.PropertyChanged += MeteringCharacteristic_PropertyChanged;
                wattageCharacteristic.PropertyChanged += MeteringCharacteristic_PropertyChanged;
            }

            Recalculate();
        }

        /// <summary>
        /// Converts the characteristic's raw Value into a double, using the type code derived from
        /// the characteristic's name.
        /// </summary>
        private double GetValueFromRawValue(DeviceServiceCharacteristicEntity characteristic) =>
            Characteristic.RawValueToValue<double>(characteristic.Value, Characteristic.TypeCodeFromName(characteristic.CharacteristicName));


        /// <summary>
        /// The handler does not check e.PropertyName, so a change to any property of a subscribed
        /// characteristic rereads its value and recalculates.
        /// </summary>
        private void MeteringCharacteristic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is DeviceServiceCharacteristicEntity characteristic))
            {
                return;
            }

            EnergyItem voltage = null;
            EnergyItem amperage = null;
            EnergyItem wattage = null;

            // Only the list that matches the characteristic's type is searched, so at most one of
            // the three locals ends up non-null.
            if (characteristic.TypeUUID == Characteristic.Voltage)
            {
                voltage = _voltages.FirstOrDefault(v => v.FilterUUID == characteristic.UUID);
            }

            if (characteristic.TypeUUID == Characteristic.Current)
            {
                amperage = _amperages.FirstOrDefault(v => v.FilterUUID == characteristic.UUID);
            }

            if (characteristic.TypeUUID == Characteristic.Wattage)
            {
                wattage = _wattages.FirstOrDefault(v => v.FilterUUID == characteristic.UUID);
            }

            // A characteristic with no matching stored item leaves the totals unchanged.
            if (voltage == null && amperage == null && wattage == null)
            {
                return;
            }

            (voltage ?? amperage ?? wattage).Value = GetValueFromRawValue(characteristic);

            Recalculate();
        }

        /// <summary>
        /// Rereads every tracked characteristic from the active user's devices. It only updates
        /// items created in the constructor; a service with no matching stored item is skipped.
        /// </summary>
        public override void OnDevicesUpdated()
        {
            base.OnDevicesUpdated();

            foreach (var device in AppCore.ActiveUser.Devices)
            {
                var filteredServices = device.Services.Where(s => s.TypeUUID == Service.Metering);

                // An empty Filter means every metering service on the device is considered.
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
                    var voltageCharacteristic = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Voltage);
                    var amperageCharacteristic = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Current);
                    var wattageCharacteristic = deviceService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Wattage);

                    if (voltageCharacteristic == null || amperageCharacteristic == null || wattageCharacteristic == null)
                    {
                        continue;
                    }

                    var voltageModel = _voltages.FirstOrDefault(v => v.FilterUUID == voltageCharacteristic.UUID);
                    var amperageModel = _amperages.FirstOrDefault(v => v.FilterUUID == amperageCharacteristic.UUID);
                    var wattageModel = _wattages.FirstOrDefault(v => v.FilterUUID == wattageCharacteristic.UUID);

                    // All three items must already exist, so a service that was not subscribed at
                    // construction is not added here.
                    if (voltageModel == null || amperageModel == null || wattageModel == null)
                    {
                        continue;
                    }

                    voltageModel.Value = Characteristic.RawValueToValue<double>(voltageCharacteristic.Value,
                                                                                Characteristic.TypeCodeFromName(voltageCharacteristic.CharacteristicName));
                    amperageModel.Value = Characteristic.RawValueToValue<double>(amperageCharacteristic.Value,
                                                                                 Characteristic.TypeCodeFromName(amperageCharacteristic.CharacteristicName));
                    wattageModel.Value = Characteristic.RawValueToValue<double>(wattageCharacteristic.Value,
                                                                                Characteristic.TypeCodeFromName(wattageCharacteristic.CharacteristicName));
                }
            }

            Recalculate();
        }

        /// <summary>
        /// Voltage is averaged, not summed, because parallel outlets share a supply voltage;
        /// current and power are summed across services.
        /// </summary>
        private void Recalculate()
        {
            // Zero and negative voltages are left out of the average, so idle or offline meters do
            // not drag it down. If none are positive, Voltage keeps its previous value.
            var filteredVoltages = _voltages.Where(e => e.Value > 0d);
            var positiveVoltages = filteredVoltages.ToArray();
            if (positiveVoltages.Any())
            {
                // For example, readings 230, 0 and 228 average the two positive ones to 229.
                Voltage = Math.Round(positiveVoltages.Average(e => e.Value), 0);
            }

            // For example, currents 1.234 and 0.5 sum to 1.734, which rounds to 1.73; wattages
            // 120.4 and 80.3 sum to 200.7, which rounds to 201.
            Amperage = Math.Round(_amperages.Sum(e => e.Value), 2);
            Wattage = Math.Round(_wattages.Sum(e => e.Value), 0);
        }
    }
}
