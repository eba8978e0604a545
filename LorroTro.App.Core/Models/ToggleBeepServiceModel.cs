/*
 * Row model that switches a device's beep on and off. The constructor finds the service's Beep
 * characteristic and relays its changes as ToggleState changes. ToggleAsync sends the inverse of
 * the current state to the API, then confirms it with a snackbar. The shown state always comes
 * from the characteristic, not from the value sent.
 */
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using Characteristic = LorroTro.App.Extended.DeviceFramework.Characteristic;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Row for the Configuration service: switches the device's beep through its Beep
    /// characteristic.
    /// </summary>
    public class ToggleBeepServiceModel : ToggleDeviceServiceModel
    {
        /// <summary>
        /// Null when the service has no Beep characteristic; the row then reads off.
        /// </summary>
        public DeviceServiceCharacteristicEntity BeepCharacteristic { get; }

        /// <summary>
        /// Reads off when the characteristic is missing or its value is not true.
        /// </summary>
        public override bool ToggleState => BeepCharacteristic?.ValueAsBool() == true;

        public override async Task ToggleAsync()
        {
            var state = !ToggleState;

            await AppCore.AppClient.Devices.EditDeviceServiceCharacteristicAsync(Device.UUID, Service.UUID, BeepCharacteristic,
                new LorroTro.Api.Entities.DeviceServiceCharacteristicEditEntity { Value = state }).ConfigureAwait(false);

            // Follows the awaited edit, so the message appears only if the edit did not throw.
            MessagingService.Snackbar(state ? Resources.EventBeepTurnedOn : Resources.EventBeepTurnedOff);
        }

        public ToggleBeepServiceModel(DeviceEntity device, DeviceServiceEntity service) : base(device, service)
        {
            BeepCharacteristic = Service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.Beep);

            if (BeepCharacteristic != null)
            {
                // Any property change on the characteristic refreshes ToggleState, so the row
                // redraws when the value updates.
                BeepCharacteristic.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(ToggleState));
            }
        }
    }
}
