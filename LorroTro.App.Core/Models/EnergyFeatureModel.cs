/*
 * Combines live readings from metering services into one voltage, current and power summary. The
 * constructor keeps each metering service that has all three characteristics, records their
 * current values in three lists keyed by characteristic UUID, and subscribes to their change
 * events. On a change, the matching item is updated and Recalculate averages the powered voltages
 * and sums the currents and wattages. Each setter announces only EnergyTitle, the combined text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.Models
{
    public class EnergyFeatureModel : FeatureModel
    {
        /// <summary>
        /// Items are added to all three lists together for each accepted service, and lookups match
        /// by characteristic UUID, not by position.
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
                // Exact comparison of the rounded value, so a reading that rounds to the same
                // number raises no notification.
                if (_amperage == value)
                {
                    return;
                }

                _amperage = value;

                // Only EnergyTitle is announced, so a binding to Amperage itself gets no change
                // event; Voltage and Wattage behave the same way.
                OnPropertyChanged(nameof(EnergyTitle));
            }
        }

        public string LiveHint => Resources.HintLive.ToUpper();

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

                OnPropertyChanged(nameof(EnergyTitle));
            }
        }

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

                OnPropertyChanged(nameof(EnergyTitle));
            }
        }

        public string EnergyTitle => string.Format(Resources.MessageVoltage, Voltage) + ", " +
                                     string.Format(Resources.MessageAmperage, Amperage) + ",\n" +
                                     string.Format(Resources.MessageWattage, Wattage);

        /// <summary>
        /// Any property change on a tracked characteristic lands here, whatever e.PropertyName is.
        /// The sender's UUID is looked up in the list for its type, and only a match updates a
        /// value and recalculates.
        /// </summary>
        private void MeteringCharacteristic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is DeviceServiceCharacteristicEntity characteristic))
            {
                return;
            }

            EnergyItem item = null;

            // These are independent checks on the type, and a type matching none leaves item null,
            // so the event is ignored.
            if (characteristic.TypeUUID == Characteristic.Voltage)
            {
                item = _voltages.FirstOrDefault(v => v.FilterUUID == characteristic.UUID);
            }

            if (characteristic.TypeUUID == Characteristic.Current)
            {
                item = _amperages.FirstOrDefault(v => v.FilterUUID == characteristic.UUID);
            }

            if (characteristic.TypeUUID == Characteristic.Wattage)
            {
                item = _wattages.FirstOrDefault(v => v.FilterUUID == characteristic.UUID);
            }

            if (item == null)
            {
                return;
            }

            item.Value = characteristic.ValueAsDouble();

            Recalculate();
        }

        private void Recalculate()
        {
            // Only voltages above zero are averaged, so services without power don't drag the mean
            // down: readings of 230 and 0 give 230, not 115. If none is above zero, Voltage keeps
            // its previous value, which is 0 at first.
            var currentVoltagesWithPower = _voltages.Where(e => e.Value > 0).ToArray();

            if (currentVoltagesWithPower.Length > 0)
            {
                Voltage = Math.Round(currentVoltagesWithPower.Average(e => e.Value), 0);
            }

            // Currents and wattages are summed as a total load: currents of 0.5 and 1.234 give
            // 1.734, shown as 1.73. Math.Round defaults to rounding half to even, so a wattage of
            // 2.5 becomes 2.
            Amperage = Math.Round(_amperages.Sum(e => e.Value), 2);

            Wattage = Math.Round(_wattages.Sum(e => e.Value), 0);
        }

        /// <summary>
        /// Services of any other type are skipped. So is a metering service missing any of the
        /// three characteristics, which means the lists never hold part of one service.
        /// </summary>
        public EnergyFeatureModel(params DeviceServiceEntity[] meteringServices)
        {
            foreach (var service in meteringServices)
            {
                if (service.TypeUUID != DeviceFramework.Service.Metering)
                {
                    continue;
                }

                var voltageChar = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Voltage);

                var currentChar = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Current);

                var wattageChar = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Wattage);

                if (voltageChar == null || currentChar == null || wattageChar == null)
                {
                    continue;
                }

                _voltages.Add(new EnergyItem
                {
                    FilterUUID = voltageChar.UUID,
                    Value = voltageChar.ValueAsDouble()
                });

                _amperages.Add(new EnergyItem
                {
                    FilterUUID = currentChar.UUID,
                    Value = currentChar.ValueAsDouble()
                });

                _wattages.Add(new EnergyItem
                {
                    FilterUUID = wattageChar.UUID,
                    Value = wattageChar.ValueAsDouble()
                });

                // Each accepted characteristic routes its changes to the shared handler, which
                // finds its item by UUID.
                voltageChar.PropertyChanged += MeteringCharacteristic_PropertyChanged;
                currentChar.PropertyChanged += MeteringCharacteristic_PropertyChanged;
                wattageChar.PropertyChanged += MeteringCharacteristic_PropertyChanged;
            }

            // Fills the summary from the values read above; with no accepted services, all three
            // stay 0.
            Recalculate();
        }
    }
}
