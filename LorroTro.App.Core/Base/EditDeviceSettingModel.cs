using System.Threading.Tasks;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    ///  Provides an entity model for modifying <see cref="DeviceEntity"/> settings.
    /// </summary>
    public class EditDeviceSettingModel : BaseModel
    {
        /// <summary>
        ///   Gets the actual device.
        /// </summary>
        public DeviceEntity Device { get; }

        /// <summary>
        ///   Synchronizes the settings with the server.
        /// </summary>
        public async void Save()
        {
            // Because this is async void, callers cannot await the save or observe its exceptions.
            await AppCore.AppClient.Devices.SaveDeviceSettingsAsync(Device.Settings).ConfigureAwait(false);
        }

        public EditDeviceSettingModel(DeviceEntity device)
        {
            // The device is kept as given, and Save sends its Settings object.
            Device = device;
        }
    }
}
