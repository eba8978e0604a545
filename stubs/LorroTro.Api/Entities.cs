// Stand-in for the maker's cloud client package: the device, group, timer, user and history entities (LorroTro.Api.Entities).
using System;
using System.Collections.Generic;
using LorroTro.Api.Schema;

namespace LorroTro.Api.Entities
{
    /// <summary>A device of the signed-in user with its services.</summary>
    public class DeviceEntity
    {
        public Guid UUID { get; set; }
        public string Name { get; set; }
        public string FirmwareVersion { get; set; }
        public string MacAddress { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string Variant { get; set; }
        public int UserCount { get; set; }
        public bool IsOnline { get; set; }
        public List<DeviceServiceInfoEntity> Services { get; set; } = new List<DeviceServiceInfoEntity>();
    }

    /// <summary>A service of a device (outlet, switch, metering, configuration).</summary>
    public class DeviceServiceInfoEntity
    {
        public Guid UUID { get; set; }
        public Guid TypeUUID { get; set; }
        public string Caption { get; set; }
        public List<DeviceCharacteristicInfoEntity> Characteristics { get; set; } = new List<DeviceCharacteristicInfoEntity>();
    }

    /// <summary>A characteristic of a service; its value is a bool or a double.</summary>
    public class DeviceCharacteristicInfoEntity
    {
        public Guid UUID { get; set; }
        public Guid TypeUUID { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The state a switched service reports back.</summary>
    public class ControlResultEntity
    {
        public bool State { get; set; }
    }

    /// <summary>Rename of a device.</summary>
    public class DeviceEditEntity
    {
        public string Name { get; set; }
    }

    /// <summary>Rename of a service.</summary>
    public class DeviceServiceEditEntity
    {
        public string Caption { get; set; }
    }

    /// <summary>New value of a characteristic.</summary>
    public class DeviceServiceCharacteristicEditEntity
    {
        public object Value { get; set; }
    }

    /// <summary>A device added by its MAC address.</summary>
    public class DeviceAddEntity
    {
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public string FirmwareVersion { get; set; }
        public int TypeCode { get; set; }
        public string Variant { get; set; }
    }

    /// <summary>A one-time token a new plug claims when it is onboarded; UUID is the device to be.</summary>
    public class DeviceSetupTokenEntity
    {
        public string Token { get; set; }
        public Guid UUID { get; set; }
    }

    /// <summary>A timer of a device or group.</summary>
    public class TimerEntity
    {
        public Guid UUID { get; set; }
        public DateTime DateTime { get; set; }
        public bool Action { get; set; }
        public TimerRepetition Repeats { get; set; }
        public List<TimerItemEntity> Items { get; set; } = new List<TimerItemEntity>();
    }

    /// <summary>What a timer switches.</summary>
    public class TimerItemEntity
    {
        public Guid DeviceUUID { get; set; }
        public Guid ServiceUUID { get; set; }
        public Guid CharacteristicUUID { get; set; }
    }

    /// <summary>A new device timer.</summary>
    public class DeviceTimerAddEntity
    {
        public bool Action { get; set; }
        public DateTime DateTime { get; set; }
        public TimerRepetition Repeats { get; set; }
        public Guid ServiceUUID { get; set; }
        public Guid? Characteristic { get; set; }
    }

    /// <summary>Changes to a device timer; unset fields stay.</summary>
    public class DeviceTimerEditEntity
    {
        public bool? Action { get; set; }
        public DateTime? DateTime { get; set; }
        public TimerRepetition? Repeats { get; set; }
        public Guid? ServiceUUID { get; set; }
        public Guid? CharacteristicUUID { get; set; }
    }

    /// <summary>A new group timer.</summary>
    public class GroupTimerAddEntity
    {
        public bool Action { get; set; }
        public DateTime DateTime { get; set; }
        public TimerRepetition Repeats { get; set; }
    }

    /// <summary>Changes to a group timer; unset fields stay.</summary>
    public class GroupTimerEditEntity
    {
        public bool? Action { get; set; }
        public DateTime? DateTime { get; set; }
        public TimerRepetition? Repeats { get; set; }
    }

    /// <summary>A group of switched services.</summary>
    public class GroupInfoEntity
    {
        public Guid UUID { get; set; }
        public string Name { get; set; }
        public List<GroupItemInfoEntity> Items { get; set; } = new List<GroupItemInfoEntity>();
    }

    /// <summary>A member of a group.</summary>
    public class GroupItemInfoEntity
    {
        public Guid UUID { get; set; }
        public Guid DeviceUUID { get; set; }
        public Guid ServiceUUID { get; set; }
        public Guid CharacteristicUUID { get; set; }
    }

    /// <summary>A new group.</summary>
    public class GroupAddEntity
    {
        public string Name { get; set; }
        public GroupAddItemEntity[] Items { get; set; }
    }

    /// <summary>A new member of a group.</summary>
    public class GroupAddItemEntity
    {
        public Guid DeviceUUID { get; set; }
        public Guid ServiceUUID { get; set; }
        public Guid CharacteristicUUID { get; set; }
    }

    /// <summary>Rename of a group.</summary>
    public class GroupEditEntity
    {
        public string Name { get; set; }
    }

    /// <summary>The signed-in user's profile.</summary>
    public class UserInfoEntity
    {
        public Guid UUID { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>Changes to the profile; unset fields stay.</summary>
    public class UserEditEntity
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>An entry of a device's history; Data is a JSON object.</summary>
    public class EventEntity
    {
        public Guid UUID { get; set; }
        public DateTime Timestamp { get; set; }
        public string Type { get; set; }
        public object Data { get; set; }
        public string Activator { get; set; }
        public Guid ActivatorUUID { get; set; }
    }

    /// <summary>Energy used in one hour or day.</summary>
    public class HistoricalEnergyConsumptionEntity
    {
        public DateTime Timestamp { get; set; }
        public double KilowattHours { get; set; }
    }
}
