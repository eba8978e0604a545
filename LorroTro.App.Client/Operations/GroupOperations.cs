using System;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LorroTro.App.Client.Operations
{
    /// <summary>
    /// Does for groups what DeviceOperations does for devices: the cloud call first, then the
    /// active user's groups and the local database are brought in step.
    /// </summary>
    public class GroupOperations : ClientCore, IGroupOperations
    {
        /// <summary>
        /// Adds the item in the cloud, then to the group with its device, service and characteristic.
        /// </summary>
        public async Task<GroupItemEntity> AddGroupItemAsync(GroupEntity group, GroupAddItemEntity groupAddItemEntity)
        {
            var i = await ApiClient.Groups.AddGroupItemAsync(group.UUID, groupAddItemEntity).ConfigureAwait(false);

            var item = UpdateLocalGroupItem(group, i.UUID, i.DeviceUUID, i.ServiceUUID, i.CharacteristicUUID);

            await SaveGroupsAsync(group).ConfigureAwait(false);

            return item;
        }

        /// <summary>
        /// Switches every item of the group; each item's characteristic takes the state the cloud reports.
        /// </summary>
        public async Task<bool> ControlGroupAsync(GroupEntity group, bool state)
        {
            var control = await ApiClient.Groups.ControlGroupAsync(group.UUID, state).ConfigureAwait(false);

            var characteristics = group.Items.Select(i => i.Characteristic).ToArray();
            foreach (var characteristic in characteristics)
            {
                characteristic.Value = DeviceFramework.Characteristic.ValueToRawValue(control.State);
                characteristic.CharacteristicName = DeviceFramework.Characteristic.TypeCodeToName(
                    Extended.DeviceFramework.Characteristic.TypeCodeFromValue(control.State));
            }

            await AppClient.Devices.SaveDeviceServiceCharacteristicsAsync(characteristics).ConfigureAwait(false);

            return control.State;
        }

        /// <summary>
        /// Deletes the group in the cloud, then from the active user and the database.
        /// </summary>
        public async Task<bool> DeleteGroupAsync(GroupEntity group)
        {
            await ApiClient.Groups.DeleteGroupAsync(group.UUID).ConfigureAwait(false);

            var removal = AppClient.ActiveUser.Groups.FirstOrDefault(g => g.UUID == group.UUID);
            if (removal != null)
            {
                AppClient.ActiveUser.Groups.Remove(removal);
            }

            await RemoveGroupsAsync(group).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Deletes the item in the cloud, then from the group and the database.
        /// </summary>
        public async Task<bool> DeleteGroupItemAsync(GroupEntity group, GroupItemEntity item)
        {
            await ApiClient.Groups.DeleteGroupItemAsync(group.UUID, item.UUID).ConfigureAwait(false);

            group.Items.Remove(item);

            await RemoveGroupItemsAsync(item).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Only the name the cloud returns is copied back.
        /// </summary>
        public async Task<GroupEntity> EditGroupAsync(GroupEntity group, GroupEditEntity groupEditEntity)
        {
            var g = await ApiClient.Groups.EditGroupAsync(group.UUID, groupEditEntity).ConfigureAwait(false);

            group.Name = g.Name;

            await SaveGroupsAsync(group).ConfigureAwait(false);

            return group;
        }

        /// <summary>
        /// Merges the cloud's copy into the active user's groups, creating the group when new.
        /// </summary>
        public async Task<GroupEntity> GetGroupAsync(Guid groupUuid)
        {
            var g = await ApiClient.Groups.GetGroupAsync(groupUuid).ConfigureAwait(false);

            await RemoveGroupItemsAsync(UpdateLocalGroupCollection(g)).ConfigureAwait(false);

            var localGroup = AppClient.ActiveUser.Groups.FirstOrDefault(gr => gr.UUID == groupUuid);

            await SaveGroupsAsync(localGroup).ConfigureAwait(false);

            return localGroup;
        }

        /// <summary>
        /// Local groups missing from the cloud's list are removed; the others are merged.
        /// </summary>
        public async Task<GroupEntity[]> GetGroupsAsync()
        {
            var groups = await ApiClient.Groups.ListGroupsAsync().ConfigureAwait(false);

            var removals = AppClient.ActiveUser.Groups.Where(g => !groups.Any(gr => gr.UUID == g.UUID)).ToArray();
            foreach (var removal in removals)
            {
                AppClient.ActiveUser.Groups.Remove(removal);
            }

            await RemoveGroupsAsync(removals).ConfigureAwait(false);
            await RemoveGroupItemsAsync(UpdateLocalGroupCollection(groups)).ConfigureAwait(false);

            var localGroups = AppClient.ActiveUser.Groups.ToArray();
            await SaveGroupsAsync(localGroups).ConfigureAwait(false);

            return localGroups;
        }

        /// <summary>
        /// Every group gets the generic home picture.
        /// </summary>
        public byte[] GetDefaultPictureForGroup(GroupEntity group)
        {
            return Properties.Resources.ImageLorroTroHome;
        }

        /// <summary>
        /// Every group gets the same default icon as devices.
        /// </summary>
        public byte[] GetDefaultIconForGroup(GroupEntity group)
        {
            return Properties.Resources.ImageToggleIcon;
        }

        /// <summary>
        /// Deletes the group rows with their items and settings in one SaveChanges.
        /// </summary>
        public async Task<bool> RemoveGroupsAsync(params GroupEntity[] groups)
        {
            if (groups.Length < 1)
            {
                return true;
            }

            var uuids = groups.Select(g => g.UUID).ToArray();

            using (await MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                context.GroupItems.RemoveRange(context.GroupItems.Where(i => uuids.Contains(i.GroupUUID)));
                context.GroupSettings.RemoveRange(context.GroupSettings.Where(s => uuids.Contains(s.UUID)));
                context.Groups.RemoveRange(context.Groups.Where(g => uuids.Contains(g.UUID)));

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Deletes the item rows by UUID.
        /// </summary>
        public async Task<bool> RemoveGroupItemsAsync(params GroupItemEntity[] groupItems)
        {
            if (groupItems.Length < 1)
            {
                return true;
            }

            var uuids = groupItems.Select(i => i.UUID).ToArray();

            using (await MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                context.GroupItems.RemoveRange(context.GroupItems.Where(i => uuids.Contains(i.UUID)));

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Inserts or overwrites each group, its settings and items; the user is added or attached.
        /// </summary>
        public async Task<GroupEntity[]> SaveGroupsAsync(params GroupEntity[] groups)
        {
            if (groups.Length < 1)
            {
                return groups;
            }

            using (await MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                foreach (var group in groups)
                {
                    if (!context.Users.Any(u => u.UUID == group.User.UUID))
                    {
                        await context.Users.AddAsync(group.User).ConfigureAwait(false);
                    }
                    else if (!context.Users.Local.Any(u => u.UUID == group.User.UUID))
                    {
                        context.Users.Attach(group.User);
                    }

                    await AddOrModifyAsync(context, group, context.Groups.Any(g => g.UUID == group.UUID)).ConfigureAwait(false);
                    await AddOrModifyAsync(context, group.Settings, context.GroupSettings.Any(s => s.UUID == group.Settings.UUID)).ConfigureAwait(false);

                    foreach (var item in group.Items)
                    {
                        await AddOrModifyAsync(context, item, context.GroupItems.Any(i => i.UUID == item.UUID)).ConfigureAwait(false);
                    }
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return groups;
        }

        /// <summary>
        /// The group is only added or attached, so its own columns are left unchanged.
        /// </summary>
        public async Task<GroupSettingsEntity> SaveGroupSettingsAsync(GroupSettingsEntity settings)
        {
            using (await MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                if (!context.Groups.Any(g => g.UUID == settings.Group.UUID))
                {
                    await context.Groups.AddAsync(settings.Group).ConfigureAwait(false);
                }
                else if (!context.Groups.Local.Any(g => g.UUID == settings.Group.UUID))
                {
                    context.Groups.Attach(settings.Group);
                }

                await AddOrModifyAsync(context, settings, context.GroupSettings.Any(s => s.UUID == settings.UUID)).ConfigureAwait(false);

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return settings;
        }

        /// <summary>
        /// Inserts the entity when no row holds it yet, otherwise marks every column modified.
        /// </summary>
        private static async Task AddOrModifyAsync(MainContext context, object entity, bool exists)
        {
            if (!exists)
            {
                await context.AddAsync(entity).ConfigureAwait(false);
            }
            else
            {
                context.Entry(entity).State = EntityState.Modified;
            }
        }

        /// <summary>
        /// Synchronizes, or creates, the given cloud groups in the active user; returns the items
        /// that are no longer in the cloud, already dropped from their group.
        /// </summary>
        private GroupItemEntity[] UpdateLocalGroupCollection(params GroupInfoEntity[] groups)
        {
            var removals = new System.Collections.Generic.List<GroupItemEntity>();

            foreach (var group in groups)
            {
                var localGroup = AppClient.ActiveUser.Groups.FirstOrDefault(g => g.UUID == group.UUID);

                if (localGroup == null)
                {
                    localGroup = new GroupEntity()
                    {
                        User = AppClient.ActiveUser,
                        UserUUID = AppClient.ActiveUser.UUID,
                        UUID = group.UUID,
                    };
                    // Settings share the group's UUID, as device settings do.
                    localGroup.Settings.Group = localGroup;
                    localGroup.Settings.UUID = localGroup.UUID;

                    AppClient.ActiveUser.Groups.Add(localGroup);
                }

                localGroup.Name = group.Name;

                if (localGroup.Settings.Image == null)
                {
                    localGroup.Settings.Image = GetDefaultPictureForGroup(localGroup);
                }

                foreach (var removal in localGroup.Items.Where(i => !group.Items.Any(it => it.UUID == i.UUID)).ToArray())
                {
                    localGroup.Items.Remove(removal);
                    removals.Add(removal);
                }

                foreach (var item in group.Items)
                {
                    UpdateLocalGroupItem(localGroup, item.UUID, item.DeviceUUID, item.ServiceUUID, item.CharacteristicUUID);
                }
            }

            return removals.ToArray();
        }

        /// <summary>
        /// Finds the group's item, or creates it from the active user's device, service and
        /// characteristic; null when one of them is not known locally.
        /// </summary>
        private GroupItemEntity UpdateLocalGroupItem(GroupEntity group, Guid uuid, Guid deviceUuid, Guid serviceUuid, Guid characteristicUuid)
        {
            var item = group.Items.FirstOrDefault(i => i.UUID == uuid);
            var device = AppClient.ActiveUser.Devices.FirstOrDefault(d => d.UUID == deviceUuid);
            var service = device?.Services.FirstOrDefault(s => s.UUID == serviceUuid);
            var characteristic = service?.Characteristics.FirstOrDefault(c => c.UUID == characteristicUuid);

            if (item != null || characteristic == null)
            {
                return item;
            }

            item = new GroupItemEntity()
            {
                UUID = uuid,
                Group = group,
                GroupUUID = group.UUID,
                Device = device,
                DeviceUUID = device.UUID,
                Service = service,
                ServiceUUID = service.UUID,
                Characteristic = characteristic,
                CharacteristicUUID = characteristic.UUID,
            };
            group.Items.Add(item);

            return item;
        }
    }
}
