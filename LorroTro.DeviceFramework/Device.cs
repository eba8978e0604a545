using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using LorroTro.DeviceFramework.Collections;

namespace LorroTro.DeviceFramework
{
    /// <summary>
    /// Describes the type of the device.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public enum DeviceTypeCode
    {
        /// <summary>
        /// Mini model
        /// </summary>
        Mini = 0x00,
        /// <summary>
        /// Power
        /// </summary>
        Power = 0x01,
        /// <summary>
        /// Glass
        /// </summary>
        Glass = 0x40,
        /// <summary>
        /// Legacy model
        /// </summary>
        Legacy = 0x42,
        /// <summary>
        /// Home device
        /// </summary>
        Home = 0x80
    }

    /// <summary>
    /// Device interface.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public interface IDevice
    {
        /// <summary>
        /// Gets the device hardware model.
        /// </summary>
        // ReSharper disable once UnusedMemberInSuper.Global
        string Model { get; }
        /// <summary>
        /// Gets or sets the friendly user-set name of the device.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Gets a list of services.
        /// </summary>
        IList<Service> Services { get; }
        /// <summary>
        /// Gets the device type.
        /// </summary>
        // ReSharper disable once UnusedMemberInSuper.Global
        DeviceTypeCode TypeCode { get; }
        /// <summary>
        /// Gets the firmware version of the device.
        /// </summary>
        // ReSharper disable once UnusedMemberInSuper.Global
        string FirmwareVersion { get; }
        /// <summary>
        /// Gets the MAC address of the device.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        PhysicalAddress MacAddress { get; }
        /// <summary>
        /// Gets the unique identifier of the device (which is generally unchanging).
        /// </summary>
        // ReSharper disable once InconsistentNaming
        Guid UUID { get; }
        /// <summary>
        /// Gets the date and time the device was recognized by the system.
        /// </summary>
        DateTimeOffset CreatedAt { get; }
        /// <summary>
        /// Gets the date and time the device's details were recently updated.
        /// </summary>
        DateTimeOffset UpdatedAt { get; }
        /// <summary>
        /// Gets a value indicating whether the device is currently online.
        /// </summary>
        bool IsOnline { get; }
    }

    /// <summary>
    /// Describes a device.
    /// </summary>
    [DebuggerDisplay("{Name} ({UUID}) - {TypeCode}")]
    public class Device : IDevice
    {
        private string _name = "";
        private string _model = "";
        
        private Guid _uuid = Guid.Empty;
        /// <summary>
        /// A new device starts with an all-zero MAC address until a real one is assigned.
        /// </summary>
        private PhysicalAddress _macAddr = PhysicalAddress.Parse("000000000000");
        /// <summary>
        /// The implicit conversion from DateTime gives both timestamps a zero offset.
        /// </summary>
        private DateTimeOffset _createdAt = DateTime.UtcNow;
        private DateTimeOffset _updatedAt = DateTime.UtcNow;
        
        private bool _isOnline = false;

        private IList<Service> _services;

        /// <summary>
        /// Without a manifest, TypeCode falls back to the default enum value, Mini, and
        /// FirmwareVersion to "1.0.0", both taken from the shared None instance.
        /// </summary>
        private DeviceManifest _manifest = DeviceManifest.None;

        /// <summary>
        /// Gets or sets the device hardware model.
        /// </summary>
        public string Model { get { return _model; } set { _model = value; } }

        /// <summary>
        /// Gets or sets the device manifest.
        /// </summary>
        public virtual DeviceManifest Manifest { get { return _manifest; } set { _manifest = value; } }

        /// <summary>
        /// Gets or sets the friendly user-set name of the device.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Gets the services.
        /// </summary>
        public IList<Service> Services { get { return _services; } protected set { _services = value; } }

        /// <summary>
        /// Gets the device type.
        /// </summary>
        public DeviceTypeCode TypeCode => Manifest.TypeCode;

        /// <summary>
        /// Gets the firmware version of the device.
        /// </summary>
        public string FirmwareVersion => Manifest.Version;

        /// <summary>
        /// Gets or sets the MAC address of the device.
        /// </summary>
        public PhysicalAddress MacAddress { get { return _macAddr; } set { _macAddr = value; } }

        /// <summary>
        /// Gets the unique identifier of the device (which is generally unchanging).
        /// </summary>
        public Guid UUID => _uuid;

        /// <summary>
        /// Gets or sets the date and time the device was recognized by the system.
        /// </summary>
        public DateTimeOffset CreatedAt { get { return _createdAt; } set { _createdAt = value; } }

        /// <summary>
        /// Gets or sets the date and time the device's details were recently updated.
        /// </summary>
        public DateTimeOffset UpdatedAt { get { return _updatedAt; } set { _updatedAt = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether this device is online.
        /// </summary>
        public bool IsOnline { get { return _isOnline; } set { _isOnline = value; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Device"/> class.
        /// </summary>
        /// <param name="uuid">UUID of the new device.</param>
        public Device(Guid uuid)
        {
            _uuid = uuid;
            // The list sets each added service's Device to this instance, which keeps the parent
            // links in step.
            _services = new ServiceList(this);
        }

        /// <summary>
        /// Converts the device type code to its name.
        /// </summary>
        /// <param name="code">The code to convert.</param>
        /// <returns>The converted device type name.</returns>
        // ReSharper disable once InconsistentNaming
        public static string TypeCodeToName(DeviceTypeCode code)
        {
            // Codes outside the five named values throw, including any integer cast into the enum.
            switch (code)
            {
                case DeviceTypeCode.Glass:
                    return "glass";
                case DeviceTypeCode.Home:
                    return "home";
                case DeviceTypeCode.Power:
                    return "power";
                case DeviceTypeCode.Mini:
                    return "mini";
                case DeviceTypeCode.Legacy:
                    return "legacy";
                default:
                    throw new NotSupportedException("The type code is not supported");
            }
        }

        /// <summary>
        /// Converts the device type name to its code.
        /// </summary>
        /// <param name="name">The name to convert.</param>
        /// <returns>The converted device type code.</returns>
        // ReSharper disable once InconsistentNaming
        public static DeviceTypeCode TypeCodeFromName(string name)
        {
            // Each name that TypeCodeToName can produce reads back to its code.
            if (name.Equals("glass", StringComparison.CurrentCultureIgnoreCase))
                return DeviceTypeCode.Glass;
            if (name.Equals("home", StringComparison.CurrentCultureIgnoreCase))
                return DeviceTypeCode.Home;
            if (name.Equals("power", StringComparison.CurrentCultureIgnoreCase))
                return DeviceTypeCode.Power;
            if (name.Equals("mini", StringComparison.CurrentCultureIgnoreCase))
                return DeviceTypeCode.Mini;
            if (name.Equals("legacy", StringComparison.CurrentCultureIgnoreCase))
                return DeviceTypeCode.Legacy;
            throw new NotSupportedException("The type name is not supported");
        }

        /// <summary>
        /// Gets the characteristics of all services
        /// </summary>
        /// <returns>
        /// A collection of characteristics for all services.
        /// </returns>
        public IEnumerable<Characteristic> GetCharacteristics()
        {
            // Zero services and one service are returned directly; the single-service case gives
            // back the live characteristic list itself rather than a copy.
            if (_services.Count == 0)
                return Enumerable.Empty<Characteristic>();
            if (_services.Count == 1)
                return _services[0].Characteristics;

            IEnumerable<Characteristic> chars = _services[0].Characteristics;
            // The concatenation is lazy, so services and characteristics are read when the result
            // is enumerated, not when this method is called.
            foreach (var service in _services.Skip(1))
            {
                chars = chars.Concat(service.Characteristics);
            }
            return chars;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Gets a service by its Uuid.
        /// </summary>
        /// <param name="serviceUuid">The service UUID.</param>
        /// <returns>The service that provides the specified UUID.</returns>
        public Service this[Guid serviceUuid]
        {
            get
            {
                // SingleOrDefault throws InvalidOperationException when two services share the
                // same UUID. No match throws KeyNotFoundException below.
                var svc = _services.SingleOrDefault(c => c.UUID == serviceUuid);
                if (svc == null)
                    throw new KeyNotFoundException("The service could not be found in the device");

                return svc;
            }
        }
    }
}
