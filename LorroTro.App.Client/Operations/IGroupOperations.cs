/*
 * Declares group operations: fetching one or all groups, switching a whole group on or off, and
 * editing a group or adding items through edit and add entities. It also covers deleting groups or
 * items singly or in batches, saving groups and settings, and synchronous default picture and icon
 * lookups that return bytes.
 */
using System;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Client.Operations
{
    public interface IGroupOperations
    {
        Task<GroupItemEntity> AddGroupItemAsync(GroupEntity group, GroupAddItemEntity groupAddItemEntity);
        Task<bool> ControlGroupAsync(GroupEntity group, bool state);
        Task<bool> DeleteGroupAsync(GroupEntity group);
        Task<bool> DeleteGroupItemAsync(GroupEntity group, GroupItemEntity item);
        Task<GroupEntity> EditGroupAsync(GroupEntity group, GroupEditEntity groupEditEntity);
        Task<GroupEntity[]> GetGroupsAsync();
        Task<GroupEntity> GetGroupAsync(Guid groupUuid);
        byte[] GetDefaultPictureForGroup(GroupEntity group);
        byte[] GetDefaultIconForGroup(GroupEntity group);
        Task<bool> RemoveGroupsAsync(params GroupEntity[] groups);
        Task<bool> RemoveGroupItemsAsync(params GroupItemEntity[] groupItems);
        Task<GroupEntity[]> SaveGroupsAsync(params GroupEntity[] groups);
        Task<GroupSettingsEntity> SaveGroupSettingsAsync(GroupSettingsEntity settings);
    }
}
