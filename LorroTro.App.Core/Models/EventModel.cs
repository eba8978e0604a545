/*
 * Turns one stored device event into a list row with a category, icon, colour, localized title and
 * timestamp text. Setting Event parses its JSON data to find the target service and characteristic
 * on the device, then classifies the event by type and activator. Assigning EventListItem in turn
 * fills the description, icon, colour and title. Because Event's setter reads Device, the
 * constructor must set Device first, and it also re-formats the timestamp when the 12/24-hour
 * setting changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorroTro.App.Core.Dictionaries;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Entities;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;
using LorroTro.Api.Entities;
using LorroTro.DeviceFramework;
using LorroTro.EventFramework.Entities;
using AppCharacteristic = LorroTro.App.Extended.DeviceFramework.Characteristic;

namespace LorroTro.App.Core.Models
{
    public class EventModel : GenericListModel
    {
        private EventListItem _eventListItem;

        private EventEntity _event;

        /// <summary>
        /// There is no equality check, so every assignment rebuilds the description, icon, colour
        /// and title. SetDescription reads Event, so this needs _event already stored, as Event's
        /// setter ensures.
        /// </summary>
        public EventListItem EventListItem
        {
            get => _eventListItem;
            set
            {
                _eventListItem = value;

                SetDescription();

                IconColor = EventListItemDictionaries.IconColors[EventListItem];
                Icon = EventListItemDictionaries.Icons[EventListItem];
                Title = GenerateTitle();
            }
        }

        public DeviceEntity Device { get; }

        public EventEntity Event
        {
            get => _event;
            set
            {
                _event = value;

                // The data is parsed as text, and a missing "ServiceUUID" or "CharacteristicUUID"
                // key yields null, which leaves the matching target null. new Guid throws
                // FormatException on text that isn't a GUID.
                var dataJObject = JObject.Parse(Event.Data.ToString());
                var serviceUuid = (string) dataJObject["ServiceUUID"];
                var characteristicUuid = (string) dataJObject["CharacteristicUUID"];

                TargetService = serviceUuid == null
                    ? null
                    : Device.Services.FirstOrDefault(s => s.UUID == new Guid(serviceUuid));

                // The characteristic is only searched inside the found service, so if there is no
                // service the result is null as well.
                TargetServiceCharacteristic = characteristicUuid == null
                    ? null
                    : TargetService?.Characteristics.FirstOrDefault(c => c.UUID == new Guid(characteristicUuid));

                // Runs last, because the titles it triggers read TargetService and Device.
                GenerateEventListItemFromEvent();
            }
        }

        public DeviceServiceCharacteristicEntity TargetServiceCharacteristic { get; set; }

        public DeviceServiceEntity TargetService { get; set; }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only the 24-hour flag affects this row; other settings changes are ignored.
                case nameof(AppCore.ActiveUser.Settings.UseTwentyFourHourView):
                    SetDescription();
                    break;
                default:
                    break;
            }
        }

        public EventModel(EventEntity @event, DeviceEntity device)
        {
            AppCore.ActiveUser.Settings.PropertyChanged += Settings_PropertyChanged;

            Device = device;

            // Must follow the Device assignment, since this setter searches Device.Services and
            // the titles use Device.Name.
            Event = @event;
        }

        /// <summary>
        /// Device-level events are titled with the device name. Service events use the target
        /// service's caption, falling back to the device name when there is no target service or
        /// its caption is blank: an overload on a service captioned "Lamp" formats
        /// EventServiceOverloaded with "Lamp".
        /// </summary>
        private string GenerateTitle()
        {
            switch (EventListItem)
            {
                case EventListItem.BeepSwitchedOn:
                    return Resources.EventBeepTurnedOn;

                case EventListItem.BeepSwitchedOff:
                    return Resources.EventBeepTurnedOff;

                case EventListItem.DeviceAvailable:
                    return string.Format(Resources.EventDeviceAvailable, Device.Name);

                case EventListItem.DeviceUnavailable:
                    return string.Format(Resources.EventDeviceUnavailable, Device.Name);

                case EventListItem.DeviceCreated:
                    return string.Format(Resources.EventDeviceCreated, Device.Name);

                case EventListItem.ServiceInUse:
                case EventListItem.ServiceNotInUse:
                case EventListItem.ServiceOverload:
                case EventListItem.ServiceSwitchedOnDevice:
                case EventListItem.ServiceSwitchedOffDevice:
                case EventListItem.ServiceSwitchedOnExternalApp:
                case EventListItem.ServiceSwitchedOffExternalApp:
                case EventListItem.ServiceSwitchedOnSystem:
                case EventListItem.ServiceSwitchedOffSystem:
                case EventListItem.ServiceSwitchedOnTimer:
                case EventListItem.ServiceSwitchedOffTimer:

                    var messageFormat = EventListItem switch
                    {
                        EventListItem.ServiceInUse => Resources.EventServiceInUse,
                        EventListItem.ServiceNotInUse => Resources.EventServiceNotInUse,
                        EventListItem.ServiceOverload => Resources.EventServiceOverloaded,
                        EventListItem.ServiceSwitchedOnDevice => Resources.EventToggleOnDevice,
                        EventListItem.ServiceSwitchedOffDevice => Resources.EventToggleOffDevice,
                        EventListItem.ServiceSwitchedOnExternalApp => Resources.EventToggleOnExternalApp,
                        EventListItem.ServiceSwitchedOffExternalApp => Resources.EventToggleOffExternalApp,
                        EventListItem.ServiceSwitchedOnSystem => Resources.EventToggleOnSystem,
                        EventListItem.ServiceSwitchedOffSystem => Resources.EventToggleOffSystem,
                        EventListItem.ServiceSwitchedOnTimer => Resources.EventToggleOnTimer,
                        EventListItem.ServiceSwitchedOffTimer => Resources.EventToggleOffTimer,
                        _ => Resources.EventUnknown,
                    };

                    return string.Format(messageFormat, (TargetService == null || string.IsNullOrWhiteSpace(TargetService.Caption) ? Device.Name : TargetService.Caption));

                default:
                    return Resources.EventUnknown;
            }
        }

        private void GenerateEventListItemFromEvent()
        {
            // Matches the type text exactly, and any other type becomes Unknown. Characteristic
            // changes and status events deserialize Data a second time, this time into typed
            // entities.
            switch (Event.Type)
            {
                case "characteristic_change":

                    GenerateEventListItemFromDeviceCharacteristicChangeEvent(
                        JsonConvert.DeserializeObject<DeviceCharacteristicChangeEntity>(
                            Event.Data.ToString()));

                    break;

                case "service_overload":

                    EventListItem = EventListItem.ServiceOverload;

                    break;

                case "status":

                    GenerateEventListItemFromStatusEvent(JsonConvert.DeserializeObject<DeviceStatusEntity>(Event.Data.ToString()));

                    break;

                case "device_created":

                    EventListItem = EventListItem.DeviceCreated;

                    break;

                default:

                    EventListItem = EventListItem.Unknown;

                    break;
            }
        }

        private void GenerateEventListItemFromDeviceCharacteristicChangeEvent(DeviceCharacteristicChangeEntity changeEntity)
        {
            // Beep and in-use changes depend only on the new boolean value, not on who made the
            // change.
            if (changeEntity.CharacteristicType == AppCharacteristic.Beep)
            {
                EventListItem = (bool)changeEntity.NewValue ? EventListItem.BeepSwitchedOn : EventListItem.BeepSwitchedOff;

                return;
            }

            if (changeEntity.CharacteristicType == Characteristic.InUse)
            {
                EventListItem = (bool)changeEntity.NewValue ? EventListItem.ServiceInUse : EventListItem.ServiceNotInUse;

                return;
            }

            // For power state, the activator is checked in order: oauth2app, then this same device
            // (both the type and the UUID must match), then system, then timer. Any other
            // activator, or a device activator with another UUID, falls through to Unknown.
            if (changeEntity.CharacteristicType == Characteristic.PowerState)
            {
                var switchedOn = (bool)changeEntity.NewValue;

                if (Event.Activator.Equals("oauth2app"))
                {
                    EventListItem = switchedOn
                        ? EventListItem.ServiceSwitchedOnExternalApp
                        : EventListItem.ServiceSwitchedOffExternalApp;

                    return;
                }

                if (Event.Activator.Equals("device") && Event.ActivatorUUID == Device.UUID)
                {
                    EventListItem = switchedOn
                        ? EventListItem.ServiceSwitchedOnDevice
                        : EventListItem.ServiceSwitchedOffDevice;

                    return;
                }

                if (Event.Activator.Equals("system"))
                {
                    EventListItem = switchedOn
                        ? EventListItem.ServiceSwitchedOnSystem
                        : EventListItem.ServiceSwitchedOffSystem;

                    return;
                }

                if (Event.Activator.Equals("timer"))
                {
                    EventListItem = switchedOn
                        ? EventListItem.ServiceSwitchedOnTimer
                        : EventListItem.ServiceSwitchedOffTimer;

                    return;
                }
            }

            EventListItem = EventListItem.Unknown;
        }

        private void GenerateEventListItemFromStatusEvent(DeviceStatusEntity statusEntity)
        {
            // A true new state means the device became available, and false means it became
            // unavailable.
            EventListItem = statusEntity.NewState ? EventListItem.DeviceAvailable : EventListItem.DeviceUnavailable;
        }

        private void SetDescription()
        {
            var date = Event.Timestamp;

            // Day without a leading zero, abbreviated month and four-digit year, then 24-hour time
            // or 12-hour time with an AM/PM designator. Month names and designators follow the
            // current culture.
            Description = date.ToString("d-MMM-yyyy, " + (AppCore.ActiveUser.Settings.UseTwentyFourHourView ? "HH:mm" : "h:mm tt"));
        }
    }
}
