/*
 * Declares device operations: fetching one or all devices, switching a device service on or off,
 * and editing a device, service or characteristic through edit entities. It also covers deleting
 * devices and batch saves of devices, services and characteristics, plus saving settings. The
 * alias pins DeviceEntity to the App.Data type. The default picture and icon lookups are
 * synchronous and return raw bytes.
 */
using System;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;

namespace LorroTro.App.Client.Operations
{
    public interface IDeviceOperations
    {
        /// <summary>
        /// The two overloads name the target differently: one takes a device UUID with a service
        /// entity, the other a device entity with a service UUID.
        /// </summary>
        Task<bool> ControlDeviceAsync(Guid deviceUuid, DeviceServiceEntity service, bool state);
        Task<bool> ControlDeviceAsync(DeviceEntity device, Guid serviceUuid, bool state);
        Task<bool> DeleteDeviceAsync(DeviceEntity device);
        Task<DeviceEntity> EditDeviceAsync(DeviceEntity device, DeviceEditEntity deviceEditEntity);
        Task<DeviceServiceEntity> EditDeviceServiceAsync(Guid deviceUuid, DeviceServiceEntity service, DeviceServiceEditEntity deviceServiceEditEntity);
        Task<DeviceServiceCharacteristicEntity> EditDeviceServiceCharacteristicAsync(Guid deviceUuid, Guid serviceUuid, DeviceServiceCharacteristicEntity characteristic, DeviceServiceCharacteristicEditEntity deviceServiceCharacteristicEditEntity);
        Task<DeviceEntity> GetDeviceAsync(Guid deviceUuid);
        Task<DeviceEntity[]> GetDevicesAsync();
        byte[] GetDefaultPictureForDevice(DeviceEntity device);
        byte[] GetDefaultIconForDevice(DeviceEntity device);
        Task<bool> RemoveDevicesAsync(params DeviceEntity[] devices);
        Task<DeviceEntity[]> SaveDevicesAsync(params DeviceEntity[] devices);
        Task<DeviceServiceEntity[]> SaveDeviceServicesAsync(params DeviceServiceEntity[] services);
        Task<DeviceServiceCharacteristicEntity[]> SaveDeviceServiceCharacteristicsAsync(params DeviceServiceCharacteristicEntity[] characteristics);
        Task<DeviceSettingsEntity> SaveDeviceSettingsAsync(DeviceSettingsEntity settings);
    }
}
