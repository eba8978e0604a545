// Stand-in for the maker's real-time event package: the event and its payloads (LorroTro.EventFramework).
using System;

namespace LorroTro.EventFramework
{
    /// <summary>An event about a resource (a device); Data is one of the payloads below.</summary>
    public class ResourceEvent
    {
        public Guid ResourceUUID { get; set; }
        public string Type { get; set; }
        public DateTime Timestamp { get; set; }
        public object Data { get; set; }
    }
}

namespace LorroTro.EventFramework.Entities
{
    /// <summary>A characteristic took a new value.</summary>
    public class DeviceCharacteristicChangeEntity
    {
        public Guid ServiceUUID { get; set; }
        public Guid CharacteristicUUID { get; set; }
        public Guid CharacteristicType { get; set; }
        public object NewValue { get; set; }
    }

    /// <summary>A device went online or offline.</summary>
    public class DeviceStatusEntity
    {
        public bool NewState { get; set; }
    }

    /// <summary>Firmware update progress, 1 to 100, then 0 when done.</summary>
    public class DeviceUpgradeProgressEntity
    {
        public int Progress { get; set; }
    }

    /// <summary>A device left the user's account.</summary>
    public class UserDeviceDeletedEntity
    {
        public Guid UUID { get; set; }
    }
}
