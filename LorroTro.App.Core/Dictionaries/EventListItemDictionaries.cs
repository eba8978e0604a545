/*
 * Gives the list item for each event type its icon and icon color, as two lookup tables keyed by
 * the same seventeen EventListItem values. A row for an event takes its icon from one table and
 * that icon's color from the other. A value added to EventListItem needs an entry in each table,
 * since the indexer throws KeyNotFoundException for a missing key.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Dictionaries
{
    /// <summary>
    /// Unknown falls outside the color rule in the summary below and takes grey, paired with a help
    /// icon.
    /// </summary>
    public static class EventListItemDictionaries
    {
        /// <summary>
        /// Green marks a switch-on or an available state, orange marks off or unavailable, and red
        /// is used only for an overload.
        /// </summary>
        public static Dictionary<EventListItem, Color> IconColors { get; } = new Dictionary<EventListItem, Color>
        {
            { EventListItem.BeepSwitchedOff,            Color.Orange },
            { EventListItem.BeepSwitchedOn,             Color.Green },
            { EventListItem.DeviceAvailable,            Color.Green },
            { EventListItem.DeviceUnavailable,          Color.Orange },
            { EventListItem.ServiceInUse,               Color.Green },
            { EventListItem.ServiceNotInUse,            Color.Orange },
            { EventListItem.ServiceOverload,            Color.Red },
            { EventListItem.ServiceSwitchedOffSystem,   Color.Orange },
            { EventListItem.ServiceSwitchedOnSystem,    Color.Green },
            { EventListItem.ServiceSwitchedOffTimer,    Color.Orange },
            { EventListItem.ServiceSwitchedOnTimer,     Color.Green },
            { EventListItem.ServiceSwitchedOnDevice,    Color.Green },
            { EventListItem.ServiceSwitchedOffDevice,   Color.Orange },
            { EventListItem.ServiceSwitchedOnExternalApp,Color.Green },
            { EventListItem.ServiceSwitchedOffExternalApp,Color.Orange },
            { EventListItem.DeviceCreated,              Color.Green },
            { EventListItem.Unknown,                    Color.Grey }
        };

        /// <summary>
        /// All eight switch-on and switch-off events caused by the system, a timer, the device or
        /// an external app share PowerSettingsNew, so only the color from IconColors tells on from
        /// off; the beep and service-use events have distinct on and off icons.
        /// </summary>
        public static Dictionary<EventListItem, Icon> Icons { get; } = new Dictionary<EventListItem, Icon>
        {
            { EventListItem.BeepSwitchedOff,            Icon.VolumeOff },
            { EventListItem.BeepSwitchedOn,             Icon.VolumeUp },
            { EventListItem.DeviceAvailable,            Icon.CheckCircleOutline },
            { EventListItem.DeviceUnavailable,          Icon.CancelOutline },
            { EventListItem.ServiceInUse,               Icon.Power },
            { EventListItem.ServiceNotInUse,            Icon.PowerOff },
            { EventListItem.ServiceOverload,            Icon.EnergyBolt },
            { EventListItem.ServiceSwitchedOffSystem,   Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOnSystem,    Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOffTimer,    Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOnTimer,     Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOnDevice,    Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOffDevice,   Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOnExternalApp,Icon.PowerSettingsNew },
            { EventListItem.ServiceSwitchedOffExternalApp,Icon.PowerSettingsNew },
            { EventListItem.DeviceCreated,              Icon.AddCircle },
            { EventListItem.Unknown,                    Icon.HelpOutline }
        };
    }
}
