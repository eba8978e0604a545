using System;
using System.Collections.Generic;
using System.Linq;
using LorroTro.DeviceFramework.Collections;

namespace LorroTro.DeviceFramework
{
    /// <summary>
    /// Represents a service.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Provides access to the power outlet service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Outlet = new Guid("1ea7e8ab-5981-4d9d-8343-3deae13b4fff");
        /// <summary>
        /// Provides access to the switch service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Switch = new Guid("5d956555-7890-4c07-b55f-a34e230b6f9c");
        /// <summary>
        /// Provides access to the power metering service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Metering = new Guid("e4b8c402-e3f8-4ba3-8593-8565664a18bf");
        /// <summary>
        /// Provides access to the electronic locking service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Lock = new Guid("69e984c7-cf89-4092-bcfe-c6b831c4b28d");
        /// <summary>
        /// Provides access to the configuration service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Configuration = new Guid("f146db56-b20d-4d74-a5f4-fbd28abdb0f9");

        private IList<Characteristic> _characteristics;
        private IList<Service> _linkedServices;
        private Device _parent;

        /// <summary>
        /// Gets or sets the unique identifier of the service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public Guid UUID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the type of service (i.e. meaning).
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public Guid TypeUUID { get; set; }

        /// <summary>
        /// Gets or sets the caption that is displayed with the service.
        /// </summary>
        public string Caption { get; set; } = "";

        /// <summary>
        /// Gets or sets the characteristics assoicated with this service.
        /// </summary>
        public IList<Characteristic> Characteristics { get { return _characteristics; } set { _characteristics = value; } }

        /// <summary>
        /// Gets the services that are linked with this service.
        /// </summary>
        public IList<Service> LinkedServices => _linkedServices;

        /// <summary>
        /// Gets or sets the device information assoicated with this service.
        /// </summary>
        public Device Device { get { return _parent; } internal set { _parent = value; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Service"/> class.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public Service()
        {
            _characteristics = new ServiceCharacteristicList(this);
            _linkedServices = new LinkedServiceList(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Service"/> class.
        /// </summary>
        /// <param name="characteristics"></param>
        // ReSharper disable once UnusedMember.Global
        public Service(IEnumerable<Characteristic> characteristics)
        {
            _characteristics = new ServiceCharacteristicList(this, characteristics);
            _linkedServices = new LinkedServiceList(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Service"/> class.
        /// </summary>
        /// <param name="service"></param>
        public Service(Service service)
        {
            UUID = service.UUID;
            TypeUUID = service.TypeUUID;
            Caption = service.Caption;
            // Each characteristic is deep-copied and pointed at the new service. The list
            // constructor sets Service as well, so both settings agree.
            _characteristics = new ServiceCharacteristicList(this, service._characteristics.Select(c => new Characteristic(c) {Service = this}));
            // Links are not copied here because they point at other service instances;
            // ServiceList's copy constructor rebuilds them among the copies.
            _linkedServices = new LinkedServiceList(this);
            // The copy keeps the source's device until a ServiceList assigns a new one.
            _parent = service._parent;
        }

        /// <summary>
        /// Gets a characteristic by its Uuid.
        /// </summary>
        /// <param name="characteristicUuid">The characteristic UUID.</param>
        /// <returns>The characteristic that provides the specified UUID.</returns>
        public Characteristic this[Guid characteristicUuid]
        {
            get
            {
                // Lookup is by the characteristic's own UUID. Duplicates throw
                // InvalidOperationException, and no match throws KeyNotFoundException.
                var c = _characteristics.SingleOrDefault(c1 => c1.UUID == characteristicUuid);
                if (c == null)
                    throw new KeyNotFoundException("The characteristic could not be found in the service");

                return c;
            }
        }

        /// <summary>
        /// Gets the value of a specified characteristic type.
        /// </summary>
        /// <param name="typeUuid">The characteristic type UUID.</param>
        /// <returns>The value provided by the specified characteristic type.</returns>
        public object GetCharacteristicValue(Guid typeUuid)
        {
            // Lookup here is by TypeUUID, the meaning of the value, rather than by the instance
            // UUID; two characteristics with the same TypeUUID make SingleOrDefault throw.
            var c = _characteristics.SingleOrDefault(c1 => c1.TypeUUID == typeUuid);
            if (c == null)
                throw new KeyNotFoundException("The characteristic could not be found");

            return c.Value;
        }

        /// <summary>
        /// Gets the value of a specified characteristic type casted to a specific type.
        /// </summary>
        /// <typeparam name="T">The type to cast the characteristic value to.</typeparam>
        /// <param name="typeUuid">The characteristic type UUID.</param>
        /// <returns>The value provided by the specified characteristic type (casted).</returns>
        public T GetCharacteristicValue<T>(Guid typeUuid)
        {
            // This is an unboxing cast, so T must match the stored type exactly: an Integer value
            // must be read as long, not as int.
            return (T)GetCharacteristicValue(typeUuid);
        }

        /// <summary>
        /// Gets the value of a specified characteristic type casted to a specific type, or a default value if not present.
        /// </summary>
        /// <typeparam name="T">The type to cast the characteristic value to.</typeparam>
        /// <param name="typeUuid">The characteristic type UUID.</param>
        /// <returns>
        /// The value provided by the specified characteristic type (casted).
        /// </returns>
        public T GetCharacteristicValueOrDefault<T>(Guid typeUuid)
        {
            var c = _characteristics.SingleOrDefault(c1 => c1.TypeUUID == typeUuid);
            // A missing characteristic gives default(T), but a value that is present with the
            // wrong type still throws InvalidCastException.
            return c == null ? default(T) : (T)c.Value;
        }

        /// <summary>
        /// Sets the value of a specified characteristic type.
        /// </summary>
        /// <param name="typeUuid">The characteristic type UUID.</param>
        /// <param name="value">The value to set the characteristic type to.</param>
        public void SetCharacteristicValue(Guid typeUuid, object value)
        {
            var c = _characteristics.SingleOrDefault(c1 => c1.TypeUUID == typeUuid);
            if (c == null)
            {
                // The new characteristic's Type is left at its default, String, so SetValue below
                // stores the value as text.
                c = new Characteristic(this)
                {
                    UUID = Guid.NewGuid(),
                    TypeUUID = typeUuid,
                    Permissions = CharacteristicPermissions.ReadWrite
                };
            }

            c.SetValue(value);
        }
    }
}
