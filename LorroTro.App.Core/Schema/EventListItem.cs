/*
 * Kinds of event-list entries: device availability and creation, overload, beep changes, service
 * use, and service on/off changes split by source. Unknown comes first, so it is the default value
 * 0.
 */
namespace LorroTro.App.Core.Schema
{
    public enum EventListItem
    {
        Unknown,
        DeviceAvailable,
        DeviceUnavailable,
        ServiceOverload,
        BeepSwitchedOn,
        BeepSwitchedOff,
        ServiceInUse,
        ServiceNotInUse,
        ServiceSwitchedOnSystem,
        ServiceSwitchedOffSystem,
        ServiceSwitchedOnTimer,
        ServiceSwitchedOffTimer,
        ServiceSwitchedOnExternalApp,
        ServiceSwitchedOffExternalApp,
        ServiceSwitchedOnDevice,
        ServiceSwitchedOffDevice,
        DeviceCreated
    }
}
