/*
 * Keeps the active user's in-memory device tree (devices, their services and each service's
 * characteristics) and the local database in step with the remote API. Most public operations
 * first call ApiClient.Devices, then copy the returned values onto the local entities, then
 * persist them through the Save and Remove methods. Each of those methods opens its own
 * MainContext while holding MainContext.LockAsync. Reads go through UpdateLocalDeviceCollection,
 * which merges API entities into AppClient.ActiveUser.Devices by UUID before anything is saved.
 * Deleting a device, or dropping it during a full list refresh, also removes group items that
 * point at its characteristics, both in memory and in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;
namespace LorroTro.App.Client.Operations
{
    /// <summary>
    /// Public methods fall into three groups: API calls that mirror the server's answer onto local
    /// entities, default image lookups, and database upserts and deletes that the first group
    /// relies on.
    /// </summary>
    public class DeviceOperations : ClientCore, IDeviceOperations
    {
        /// <summary>
        /// Sends the requested on/off state for one service, then stores the state the API reports
        /// back rather than the requested one, so the local power-state characteristic matches what
        /// the server reports even if it differs from state.
        /// </summary>
        public async Task<Boolean> ControlDeviceAsync(System.Guid deviceUuid,
            DeviceServiceEntity service,
            bool state)
        {
            var control = await ApiClient.Devices.ControlDeviceServiceAsync(deviceUuid,
                service.UUID,
                state)
                .ConfigureAwait(false);

            // Only the characteristic whose TypeUUID is the power-state type is touched; the
            // service is expected to contain one, since the result is used right away without a
            // null check.
            var powerChara = service.Characteristics
                .FirstOrDefault(c => c.TypeUUID == DeviceFramework.Characteristic.PowerState);

            // The raw stored value and the display name both come from the same bool, one through
            // ValueToRawValue and the other through TypeCodeFromValue then TypeCodeToName, so the
            // two stay consistent.
            powerChara.Value = DeviceFramework.Characteristic.ValueToRawValue(control.State);
            powerChara.CharacteristicName =
                DeviceFramework.Characteristic.TypeCodeToName(Extended.DeviceFramework.Characteristic
                    .TypeCodeFromValue(control.State));

            // Saving the whole service also upserts its parent device row and every characteristic
            // of the service, not just the one that changed.
            await this.SaveDeviceServicesAsync(service)
                .ConfigureAwait(false);

            return control.State;
        }

        /// <summary>
        /// Looks up the service by UUID in the device's own Services list and forwards to the Guid
        /// overload; an unknown serviceUuid hands a null service to that overload.
        /// </summary>
        public Task<Boolean> ControlDeviceAsync(DeviceEntity device,
            System.Guid serviceUuid,
            bool state) =>
            this.ControlDeviceAsync(device.UUID,
            device.Services
            .FirstOrDefault(s => s.UUID == serviceUuid),
            state);

        public async Task<Boolean> DeleteDeviceAsync(DeviceEntity device)
        {
            // The server-side delete runs first, so if it throws, neither the in-memory list nor
            // the database is changed.
            await ApiClient.Devices.DeleteDeviceAsync(device.UUID);
            
            // Finds the instance held in the active user's list by UUID, because the passed-in
            // device may be a different object with the same key.
            var removal = AppClient.ActiveUser.Devices.FirstOrDefault(d => d.UUID == device.UUID);

            if (removal != null)
            {
                AppClient.ActiveUser.Devices.Remove(removal);
            }

            // Cleanup used entities from groups
            foreach (var service in removal?.Services ?? Enumerable.Empty<DeviceServiceEntity>())
            {
                // For each characteristic of the removed device, every group is searched for an
                // item matching the device, service and characteristic UUIDs, and the first match
                // per group is removed; when no local instance was found, the empty fallback means
                // this loop does nothing.
                foreach (var characteristic in service.Characteristics)
                {
                    foreach (var group in AppClient.ActiveUser.Groups)
                    {
                        var item = group.Items.FirstOrDefault(i => i.DeviceUUID == removal.UUID
                            && i.ServiceUUID == service.UUID
                            && i.CharacteristicUUID == characteristic.UUID);

                        if (item != null)
                        {
                            group.Items.Remove(item);
                        }
                    }
                }
            }

            // The database delete works from the UUID of the passed device, so rows are removed
            // even when no in-memory instance was found; it also deletes the matching GroupItems
            // rows.
            await this.RemoveDevicesAsync(device);

            // Always reports true; failures surface as exceptions from the API call or the
            // database.
            return true;
        }

        public async Task<DeviceEntity> EditDeviceAsync(DeviceEntity device,
            LorroTro.Api.Entities.DeviceEditEntity deviceEditEntity)
        {
            // Only the name returned by the server is copied back; other fields of
            // deviceEditEntity are not applied locally, and the returned device is the same
            // instance that was passed in.
            var d = await ApiClient.Devices
                .EditDeviceAsync(device.UUID, deviceEditEntity)
                .ConfigureAwait(false);

            device.Name = d.Name;

            // SaveDevicesAsync writes the device together with its settings, services and
            // characteristics.
            await this.SaveDevicesAsync(device)
                .ConfigureAwait(false);

            return device;
        }

        public async Task<DeviceServiceEntity> EditDeviceServiceAsync(System.Guid deviceUuid,
            DeviceServiceEntity service,
            LorroTro.Api.Entities.DeviceServiceEditEntity deviceServiceEditEntity)
        {
            // Only Caption from the server's answer is mirrored onto the local service, which is
            // then returned as the same instance.
            var d = await ApiClient.Devices
                .EditDeviceServiceAsync(deviceUuid,
                service.UUID,
                deviceServiceEditEntity)
                .ConfigureAwait(false);

            service.Caption = d.Caption;

            await this.SaveDeviceServicesAsync(service)
                .ConfigureAwait(false);

            return service;
        }

        public async Task<DeviceServiceCharacteristicEntity> EditDeviceServiceCharacteristicAsync(System.Guid deviceUuid,
            System.Guid serviceUuid,
            DeviceServiceCharacteristicEntity characteristic,
            LorroTro.Api.Entities.DeviceServiceCharacteristicEditEntity deviceServiceCharacteristicEditEntity)
        {
            // The API result is discarded; the local characteristic is updated from the value that
            // was sent, not from a server reply.
            await ApiClient.Devices
                .EditDeviceServiceCharacteristicAsync(deviceUuid,
                serviceUuid,
                characteristic.UUID,
                deviceServiceCharacteristicEditEntity)
                .ConfigureAwait(false);

            // Name and raw value are derived from the edited Value the same way
            // UpdateLocalDeviceCollection derives them for fetched characteristics, so both paths
            // store the same form.
            characteristic.CharacteristicName =
                DeviceFramework.Characteristic.TypeCodeToName(Extended.DeviceFramework.Characteristic
                    .TypeCodeFromValue(deviceServiceCharacteristicEditEntity.Value));
            characteristic.Value =
                DeviceFramework.Characteristic.ValueToRawValue(deviceServiceCharacteristicEditEntity.Value);

            // Writes the characteristic, adding or attaching its parent service so the
            // relationship is tracked.
            await this.SaveDeviceServiceCharacteristicsAsync(characteristic)
                .ConfigureAwait(false);

            return characteristic;
        }

        public async Task<DeviceEntity> GetDeviceAsync(System.Guid deviceUuid)
        {
            // Fetches one device, merges it into the active user's list, then saves and returns
            // the merged local instance rather than the API object.
            var device = await ApiClient.Devices
                .GetDeviceAsync(deviceUuid)
                .ConfigureAwait(false);

            this.UpdateLocalDeviceCollection(device);

            // After merging, the lookup finds the device whenever the API returned one with the
            // requested UUID, because UpdateLocalDeviceCollection adds it when it is missing.
            var localDevice = AppClient.ActiveUser.Devices.FirstOrDefault(d => d.UUID == deviceUuid);

            await this.SaveDevicesAsync(localDevice);

            return localDevice;
        }

        public async Task<DeviceEntity[]> GetDevicesAsync()
        {
            // Full refresh: the server's list decides which devices the active user keeps, both in
            // memory and in the database.
            var devices = await ApiClient.Devices
                .ListDevicesAsync()
                .ConfigureAwait(false);

            // Devices whose Variant equals any entry of the user's variant blacklist are dropped,
            // and the blacklist is rebuilt for each device checked. Because filtering happens
            // before the removal step, a blacklisted device already stored locally is removed from
            // memory, groups and the database as if the server no longer had it.
            devices = devices
                .Where(d => !AppClient.ActiveUser.Settings.ConstructVariantBlacklist().Any(v => d.Variant.Equals(v)))
                .ToArray();

            // Local devices with no UUID match in the filtered list; ToArray takes a snapshot so
            // the loop below can remove from ActiveUser.Devices without changing the sequence it
            // iterates.
            var removals = AppClient.ActiveUser.Devices.Where(d => !devices.Any(de => de.UUID == d.UUID)).ToArray();
            if (removals.Length > 0)
            {
                foreach (var removal in removals)
                {
                    // The device leaves the list first; group cleanup then walks the removed
                    // object's own services and characteristics.
                    AppClient.ActiveUser.Devices.Remove(removal);

                    // Cleanup used entities from groups
                    foreach (var service in removal.Services)
                    {
                        // Same group cleanup as in DeleteDeviceAsync: the first item per group
                        // that matches the device, service and characteristic triple is removed.
                        foreach (var characteristic in service.Characteristics)
                        {
                            foreach (var group in AppClient.ActiveUser.Groups)
                            {
                                var item = group.Items.FirstOrDefault(i => i.DeviceUUID == removal.UUID
                                    && i.ServiceUUID == service.UUID
                                    && i.CharacteristicUUID == characteristic.UUID);

                                if (item != null)
                                {
                                    group.Items.Remove(item);
                                }
                            }
                        }
                    }
                }

                // One database call deletes all stale devices with their services, characteristics
                // and group items.
                await this.RemoveDevicesAsync(removals)
                    .ConfigureAwait(false);
            }

            // Merging happens after the removals, so the list saved below holds only devices the
            // filtered server list contained plus their refreshed data.
            this.UpdateLocalDeviceCollection(devices);

            // The snapshot holds every local device, including unchanged ones, and each is written
            // back, so a refresh rewrites the whole tree.
            var localDevices = AppClient.ActiveUser.Devices.ToArray();
            await this.SaveDevicesAsync(localDevices)
                .ConfigureAwait(false);

            return localDevices;
        }

        public byte[] GetDefaultIconForDevice(DeviceEntity device)
        {
            // Returns the same toggle icon for every device; the parameter is not read.
            return Properties.Resources.ImageToggleIcon;
        }

        public byte[] GetDefaultPictureForDevice(DeviceEntity device)
        {
            // Chooses a bundled picture by exact, case-sensitive match on Type, and for GLASS also
            // on Variant. For example, Type GLASS with a variant that is neither two-gang nor
            // three-gang gets the one-gang picture, and any Type not listed gets the home picture.
            if (device.Type.Equals("GLASS"))
            {
                if (device.Variant.Equals(Extended.DeviceFramework.DeviceVariant.GlassTwoGang))
                {
                    return Properties.Resources.ImageLorroTroGlassTwoGang;
                }
                else if (device.Variant.Equals(Extended.DeviceFramework.DeviceVariant.GlassThreeGang))
                {
                    return Properties.Resources.ImageLorroTroGlassThreeGang;
                }
                else
                {
                    return Properties.Resources.ImageLorroTroGlassOneGang;
                }
            }
            else if (device.Type.Equals("MINI"))
            {
                return Properties.Resources.ImageLorroTroMini;
            }
            else if (device.Type.Equals("POWER"))
            {
                return Properties.Resources.ImageLorroTroPower;
            }
            else if (device.Type.Equals("LORROTRO2"))
            {
                return Properties.Resources.ImageLorroTroTwo;
            }
            else
            {
                return Properties.Resources.ImageLorroTroHome;
            }
        }

        public async Task<Boolean> RemoveDevicesAsync(params DeviceEntity[] devices)
        {
            // Empty input returns true at once, without taking the lock or opening a context.
            if (devices.Length < 1)
            {
                return true;
            }

            // The shared lock is held until both using blocks end, so this delete does not
            // interleave with the save methods, which take the same lock around their own
            // contexts.
            using(await LorroTro.App.Data.MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                // Only devices that already have a database row are visited; UUIDs with no row are
                // skipped without error.
                foreach (var device in context.Devices.Where(d => devices.Select(de => de.UUID).Contains(d.UUID)))
                {
                    context.Entry(device).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;

                    // Services are matched against the Services of the entity loaded by this
                    // context, not against those of the passed-in device.
                    foreach (var service in context.DeviceServices.Where(d => device.Services.Select(s => s.UUID).Contains(d.UUID)))
                    {
                        context.Entry(service).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;

                        foreach (var characteristic in context.DeviceServiceCharacteristics.Where(d => service.Characteristics.Select(c => c.UUID).Contains(d.UUID)))
                        {
                            context.Entry(characteristic).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;

                            // Group items are picked by the full device, service and
                            // characteristic triple, so items of other devices stay.
                            foreach (var item in context.GroupItems.Where(g => g.DeviceUUID == device.UUID
                                && g.ServiceUUID == service.UUID
                                && g.CharacteristicUUID == characteristic.UUID))
                            {
                                context.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                            }
                        }
                    }
                }

                // Every delete is only marked in the loops above and written by this single
                // SaveChangesAsync call.
                await context.SaveChangesAsync()
                    .ConfigureAwait(false);

            }

            return true;
        }

        public async Task<DeviceEntity[]> SaveDevicesAsync(params DeviceEntity[] devices)
        {
            // Empty input returns the same empty array without taking the lock or opening a
            // context.
            if (devices.Length < 1)
            {
                return devices;
            }

            using (await LorroTro.App.Data.MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                foreach (var device in devices)
                {
                    // The user row is added when missing, or attached when it exists but this
                    // context does not track it yet, so adding the device below does not try to
                    // insert the user again; it is never marked Modified, so user columns are not
                    // rewritten here.
                    if (!context.Users.Any(u => u.UUID == device.User.UUID))
                    {
                        await context.Users.AddAsync(device.User)
                            .ConfigureAwait(false);
                    }
                    else if (!context.Users.Local.Any(d => d.UUID == device.User.UUID))
                    {
                        context.Users.Attach(device.User);
                    }

                    // Each entity follows the same pattern. Any on the DbSet asks the database
                    // whether the key exists, and if not, AddAsync marks it for insert. If it
                    // exists, Local checks whether this context already tracks an instance with
                    // that key, because EF Core throws when a second instance with the same key is
                    // attached. Setting Modified then makes SaveChanges write all columns, since
                    // an attached entity starts as Unchanged.
                    if (!context.Devices.Any(d => d.UUID == device.UUID))
                    {
                        await context.Devices.AddAsync(device)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        if (!context.Devices.Local.Any(d => d.UUID == device.UUID))
                        {
                            context.Devices.Attach(device);
                        }

                        context.Entry(device).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    }

                    // Settings created by UpdateLocalDeviceCollection carry the device's UUID as
                    // their own, so this lookup uses the same value as the device check above.
                    if (!context.DeviceSettings.Any(d => d.UUID == device.Settings.UUID))
                    {
                        await context.DeviceSettings.AddAsync(device.Settings)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        if (!context.DeviceSettings.Local.Any(d => d.UUID == device.Settings.UUID))
                        {
                            context.DeviceSettings.Attach(device.Settings);
                        }

                        context.Entry(device.Settings).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    }

                    // Each service, and then each of its characteristics, is upserted with the
                    // same check.
                    foreach (var service in device.Services)
                    {
                        if (!context.DeviceServices.Any(d => d.UUID == service.UUID))
                        {
                            await context.DeviceServices.AddAsync(service)
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            if (!context.DeviceServices.Local.Any(d => d.UUID == service.UUID))
                            {
                                context.DeviceServices.Attach(service);
                            }

                            context.Entry(service).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }

                        foreach (var characteristic in service.Characteristics)
                        {
                            if (!context.DeviceServiceCharacteristics.Any(d => d.UUID == characteristic.UUID))
                            {
                                await context.DeviceServiceCharacteristics.AddAsync(characteristic)
                                    .ConfigureAwait(false);
                            }
                            else
                            {
                                if (!context.DeviceServiceCharacteristics.Local.Any(d => d.UUID == characteristic.UUID))
                                {
                                    context.DeviceServiceCharacteristics.Attach(characteristic);
                                }

                                context.Entry(characteristic).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            }
                        }
                    }
                }

                // Nothing reaches the database before this single call, which writes every change
                // gathered for all devices together.
                await context.SaveChangesAsync()
                    .ConfigureAwait(false);
            }

            return devices;
        }

        /// <summary>
        /// Same upsert as SaveDevicesAsync, starting from services: the parent Device is added when
        /// missing or attached when untracked, but never marked Modified, so its columns are not
        /// rewritten while the service and its characteristics are.
        /// </summary>
        public async Task<DeviceServiceEntity[]> SaveDeviceServicesAsync(params DeviceServiceEntity[] services)
        {
            if (services.Length < 1)
            {
                return services;
            }

            using (await LorroTro.App.Data.MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                foreach (var service in services)
                {
                    if (!context.Devices.Any(u => u.UUID == service.Device.UUID))
                    {
                        await context.Devices.AddAsync(service.Device)
                            .ConfigureAwait(false);
                    }
                    else if (!context.Devices.Local.Any(d => d.UUID == service.Device.UUID))
                    {
                        context.Devices.Attach(service.Device);
                    }

                    if (!context.DeviceServices.Any(d => d.UUID == service.UUID))
                    {
                        await context.DeviceServices.AddAsync(service)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        if (!context.DeviceServices.Local.Any(d => d.UUID == service.UUID))
                        {
                            context.DeviceServices.Attach(service);
                        }

                        context.Entry(service).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    }

                    foreach (var characteristic in service.Characteristics)
                    {
                        if (!context.DeviceServiceCharacteristics.Any(d => d.UUID == characteristic.UUID))
                        {
                            await context.DeviceServiceCharacteristics.AddAsync(characteristic)
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            if (!context.DeviceServiceCharacteristics.Local.Any(d => d.UUID == characteristic.UUID))
                            {
                                context.DeviceServiceCharacteristics.Attach(characteristic);
                            }

                            context.Entry(characteristic).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }
                    }
                }

                await context.SaveChangesAsync()
                    .ConfigureAwait(false);
            }

            return services;
        }

        /// <summary>
        /// Upserts characteristics only; the parent Service is added or attached so the
        /// relationship is tracked, but its own columns are not rewritten.
        /// </summary>
        public async Task<DeviceServiceCharacteristicEntity[]> SaveDeviceServiceCharacteristicsAsync(
            params DeviceServiceCharacteristicEntity[] characteristics)
        {
            if (characteristics.Length < 1)
            {
                return characteristics;
            }

            using (await LorroTro.App.Data.MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                foreach (var characteristic in characteristics)
                {
                    if (!context.DeviceServices.Any(u => u.UUID == characteristic.Service.UUID))
                    {
                        await context.DeviceServices.AddAsync(characteristic.Service)
                            .ConfigureAwait(false);
                    }
                    else if (!context.DeviceServices.Local.Any(d => d.UUID == characteristic.Service.UUID))
                    {
                        context.DeviceServices.Attach(characteristic.Service);
                    }

                    if (!context.DeviceServiceCharacteristics.Any(d => d.UUID == characteristic.UUID))
                    {
                        await context.DeviceServiceCharacteristics.AddAsync(characteristic)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        if (!context.DeviceServiceCharacteristics.Local.Any(d => d.UUID == characteristic.UUID))
                        {
                            context.DeviceServiceCharacteristics.Attach(characteristic);
                        }

                        context.Entry(characteristic).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    }
                }

                await context.SaveChangesAsync()
                    .ConfigureAwait(false);
            }

            return characteristics;
        }

        public async Task<DeviceSettingsEntity> SaveDeviceSettingsAsync(DeviceSettingsEntity settings)
        {
            // Single-entity save for settings, with no empty-input check; the parent Device is
            // added when missing or attached when untracked, never marked Modified.
            using (await LorroTro.App.Data.MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                if (!context.Devices.Any(u => u.UUID == settings.Device.UUID))
                {
                    await context.Devices.AddAsync(settings.Device)
                        .ConfigureAwait(false);
                }
                else if (!context.Devices.Local.Any(d => d.UUID == settings.Device.UUID))
                {
                    context.Devices.Attach(settings.Device);
                }

                if (!context.DeviceSettings.Any(d => d.UUID == settings.UUID))
                {
                    await context.DeviceSettings.AddAsync(settings)
                        .ConfigureAwait(false);
                }
                else
                {
                    if (!context.DeviceSettings.Local.Any(d => d.UUID == settings.UUID))
                    {
                        context.DeviceSettings.Attach(settings);
                    }

                    context.Entry(settings).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                }

                await context.SaveChangesAsync()
                    .ConfigureAwait(false);
            }

            return settings;
        }

        /// <summary>
        /// Syncronize, or create the specified devices, with the active local user.
        /// </summary>
        /// <param name="devices">The received devices to synchronize with the local devices.</param>
        private void UpdateLocalDeviceCollection(params Api.Entities.DeviceEntity[] devices)
        {
            // Matching is by UUID at every level: device, service, characteristic. Entities that
            // exist locally are updated in place, so objects held elsewhere keep seeing the new
            // values; missing ones are created and linked to their parent by both navigation and
            // foreign key UUID. Nothing is saved here; callers persist afterwards.
            foreach (var device in devices)
            {
                var localDevice = AppClient.ActiveUser.Devices.FirstOrDefault(d => d.UUID == device.UUID);

                if (localDevice == null)
                {
                    localDevice = new DeviceEntity()
                    {
                        User = AppClient.ActiveUser,
                        UserUUID = AppClient.ActiveUser.UUID,
                        UUID = device.UUID,
                    };
                    // A new DeviceEntity must already hold a Settings object, since it is used
                    // right away; it is linked back to the device and given the device's UUID.
                    localDevice.Settings.Device = localDevice;
                    localDevice.Settings.UUID = localDevice.UUID;

                    AppClient.ActiveUser.Devices.Add(localDevice);
                }

                // These fields are overwritten from the server on every merge, so any local change
                // to them that was not sent to the API is lost on refresh.
                localDevice.FirmwareVersion = device.FirmwareVersion;
                localDevice.IsOnline = device.IsOnline;
                localDevice.MacAddress = device.MacAddress;
                localDevice.Model = device.Model;
                localDevice.Name = device.Name;
                localDevice.Type = device.Type;
                localDevice.UserCount = device.UserCount;
                localDevice.Variant = device.Variant;

                // A stored picture is kept; only a device with no picture gets the default. This
                // runs after Type and Variant are copied, so a new device gets the picture for its
                // server-reported type.
                if (localDevice.Settings.Image == null)
                {
                    localDevice.Settings.Image = this.GetDefaultPictureForDevice(localDevice);
                }

                // Services missing from the server's entry are removed from the in-memory
                // collection only; ToArray snapshots them so removal does not change the sequence
                // being read.
                var serviceRemovals = localDevice.Services
                    .Where(s => !device.Services.Any(se => se.UUID == s.UUID))
                    .ToArray();

                if (serviceRemovals.Length > 0)
                {
                    foreach (var serviceRemoval in serviceRemovals)
                    {
                        localDevice.Services.Remove(serviceRemoval);
                    }
                }

                // For each server service, the local counterpart is found or created, then Caption
                // and TypeUUID are refreshed from the server.
                foreach (var service in device.Services)
                {
                    var localService = localDevice.Services.FirstOrDefault(s => s.UUID == service.UUID);

                    if (localService == null)
                    {
                        localService = new DeviceServiceEntity()
                        {
                            Device = localDevice,
                            DeviceUUID = localDevice.UUID,
                            UUID = service.UUID,
                        };

                        localDevice.Services.Add(localService);
                    }

                    localService.Caption = service.Caption;
                    localService.TypeUUID = service.TypeUUID;

                    // Characteristics are pruned the same way as services: those the server no
                    // longer lists leave the in-memory collection, using a snapshot.
                    var characteristicRemovals = localService.Characteristics
                        .Where(c => !service.Characteristics.Any(ch => ch.UUID == c.UUID))
                        .ToArray();

                    if (characteristicRemovals.Length > 0)
                    {
                        foreach (var characteristicRemoval in characteristicRemovals)
                        {
                            localService.Characteristics.Remove(characteristicRemoval);
                        }
                    }

                    foreach (var characteristic in service.Characteristics)
                    {
                        var localCharacteristic = localService.Characteristics
                            .FirstOrDefault(c => c.UUID == characteristic.UUID);

                        if (localCharacteristic == null)
                        {
                            localCharacteristic = new DeviceServiceCharacteristicEntity()
                            {
                                Service = localService,
                                ServiceUUID = localService.UUID,
                                UUID = characteristic.UUID,
                            };

                            localService.Characteristics.Add(localCharacteristic);
                        }

                        // The server's Value is turned into a type code and then a display name,
                        // and separately into the raw stored form, so both are recomputed from the
                        // same value on each merge.
                        localCharacteristic.CharacteristicName
                            = DeviceFramework.Characteristic.TypeCodeToName(
                                Extended.DeviceFramework.Characteristic.TypeCodeFromValue(characteristic.Value));
                        localCharacteristic.TypeUUID = characteristic.TypeUUID;
                        localCharacteristic.Value = DeviceFramework.Characteristic.ValueToRawValue(characteristic.Value);
                    }
                }
            }
        }
    }
}
