using System;
using System.Linq;

namespace LorroTro.DeviceFramework
{
    /// <summary>
    /// The permissions of a characteristic.
    /// </summary>
    [Flags]
    public enum CharacteristicPermissions
    {
        /// <summary>
        /// No permissions at all.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        None = 0,
        /// <summary>
        /// The characteristic is readable.
        /// </summary>
        Read = 0x01,
        /// <summary>
        /// The characteristic is writable.
        /// </summary>
        Write = 0x02,
        /// <summary>
        /// The characteristic is readable and writable.
        /// </summary>
        ReadWrite = Read | Write,
        /// <summary>
        /// The characteristic is hidden from usual use and should be displayed separately.
        /// </summary>
        Hidden = 0x04
    }

    /// <summary>
    /// Describes a characteristic that contains a certain type.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public enum CharacteristicType
    {
        /// <summary>
        /// The characteristic contains a string.
        /// </summary>
        String,
        /// <summary>
        /// The characteristic contains a double precision float.
        /// </summary>
        Double,
        /// <summary>
        /// The characteristic contains an integer.
        /// </summary>
        Integer,
        /// <summary>
        /// The characteristic contains a Boolean value (<c>true</c> or <c>false</c>).
        /// </summary>
        Boolean,
        /// <summary>
        /// The characteristic contains a binary blob (collection of binary data bytes).
        /// </summary>
        Blob
    }

    /// <summary>
    /// Describes a characteristic of a service.
    /// </summary>
    public class Characteristic
    {
        private Service _parent;
        private object _value;

        /// <summary>
        /// Represents the unique identifier of the power state of a service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid PowerState = new Guid("a9e8093e-38cf-4758-bff9-a4b4ad9f0c81");

        /// <summary>
        /// Represents the unique identifier of the wattage of a service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Wattage = new Guid("c73c0220-a122-45c4-bc00-c4f88de34dbf");

        /// <summary>
        /// Represents the unique identifier of the voltage of a service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Voltage = new Guid("b1c83641-18b2-4092-9f0a-ec3c28d8e644");

        /// <summary>
        /// Represents the unique identifier of the current of a service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid Current = new Guid("9bcaa8ce-efcb-4068-9c8f-4bb0093b6984");

        /// <summary>
        /// Represents the unique identifier of the in-use state of a metering service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid InUse = new Guid("5f9982cb-aaeb-4d05-9e03-1a739a47fba0");

        /// <summary>
        /// Represents the unique identifier of the current lock state of a lock service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid CurrentLockState = new Guid("9676e1bd-93b0-4617-82e6-3225aef31395");

        /// <summary>
        /// Represents the unique identifier of the desired lock state of a lock service.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static readonly Guid DesiredLockState = new Guid("dc76dd87-f140-42b1-8c84-c824e9dbde0e");

        /// <summary>
        /// Gets or sets the unique identifier of the characteristic.
        /// </summary>
        public Guid UUID
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the unique identifier of the type of characteristic (i.e. meaning).
        /// </summary>
        public Guid TypeUUID
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the actual value of the characteristic. Generally this is a numeric value (or Boolean value) or a string.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gets or sets the service information assoicated with this characteristic.
        /// </summary>
        public Service Service
        {
            get { return _parent; }
            internal set { _parent = value; }
        }

        /// <summary>
        /// Gets or sets the type of the value.
        /// </summary>
        public CharacteristicType Type
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the permissions of the characteristic.
        /// </summary>
        public CharacteristicPermissions Permissions { get; set; } = CharacteristicPermissions.ReadWrite;

        /// <summary>
        /// Gets a value indicating whether this characteristic is a numeric type.
        /// </summary>
        public bool IsNumeric => Type == CharacteristicType.Double || Type == CharacteristicType.Integer;

        /// <summary>
        /// Gets a value indicating whether this characteristic is a text type.
        /// </summary>
        public bool IsText => Type == CharacteristicType.String;

        /// <summary>
        /// Gets a value indicating whether this characteristic is trackable (which is determined by the type).
        /// </summary>
        public bool IsTrackable => IsTypeTrackable(Type);

        /// <summary>
        /// Initializes a new instance of the <see cref="Characteristic"/> class.
        /// </summary>
        /// <param name="parent"></param>
        public Characteristic(Service parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Characteristic"/> class by cloning another one. This operation performs a deep clone.
        /// </summary>
        /// <param name="characteristic"></param>
        public Characteristic(Characteristic characteristic)
        {
            UUID = characteristic.UUID;
            TypeUUID = characteristic.TypeUUID;
            Type = characteristic.Type;
            Permissions = characteristic.Permissions;
            // Type is copied before Value is assigned because the Value setter converts by Type;
            // in the other order the copy would be checked against the default String type.
            _parent = characteristic._parent;

            // Blob contents are copied so the clone never shares a byte array with the source;
            // every other value type is immutable once boxed, so sharing it is harmless.
            if (characteristic.Type == CharacteristicType.Blob)
            {
                var other = (byte[]) characteristic.Value;
                var clone = new byte[other.Length];

                // BlockCopy counts bytes, which for a byte array equals the element count.
                Buffer.BlockCopy(other, 0, clone, 0, clone.Length);
                Value = clone;
            }
            else
            {
                Value = characteristic.Value;
            }
        }

        /// <summary>
        /// Converts a characteristic type code to its name.
        /// </summary>
        /// <param name="code">The code to convert.</param>
        /// <returns>The converted type name.</returns>
        // ReSharper disable once InconsistentNaming
        public static string TypeCodeToName(CharacteristicType code)
        {
            // The names returned here are the same lowercase words that TypeCodeFromName and
            // SetType accept, so a name written out by this method reads back to the same code.
            switch (code)
            {
                case CharacteristicType.Blob:
                    return "blob";
                case CharacteristicType.Boolean:
                    return "boolean";
                case CharacteristicType.Double:
                    return "double";
                case CharacteristicType.Integer:
                    return "integer";
                case CharacteristicType.String:
                    return "string";
                default:
                    throw new NotSupportedException("The type code is not supported");
            }
        }

        /// <summary>
        /// Converts a characteristic type name to its code.
        /// </summary>
        /// <param name="name">The name to convert.</param>
        /// <returns>The converted type code.</returns>
        // ReSharper disable once InconsistentNaming
        public static CharacteristicType TypeCodeFromName(string name)
        {
            // Matching ignores case, so "Integer" and "INTEGER" both map to Integer. Any name that
            // is not listed throws instead of falling back to a default.
            if (name.Equals("integer", StringComparison.CurrentCultureIgnoreCase))
                return CharacteristicType.Integer;
            if (name.Equals("double", StringComparison.CurrentCultureIgnoreCase))
                return CharacteristicType.Double;
            if (name.Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                return CharacteristicType.Boolean;
            if (name.Equals("string", StringComparison.CurrentCultureIgnoreCase))
                return CharacteristicType.String;
            if (name.Equals("blob", StringComparison.CurrentCultureIgnoreCase))
                return CharacteristicType.Blob;
            throw new NotSupportedException("The type name is not supported");
        }

        /// <summary>
        /// Converts a string value to a value of type <typeparamref name="T"/> using the specified type.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="type">The type of value to convert to.</param>
        /// <returns>A typed value.</returns>
        public static T RawValueToValue<T>(string value, CharacteristicType type)
        {
            return (T) Convert.ChangeType(RawValueToValue(value, type), typeof(T));
        }

        /// <summary>
        /// Converts a string value to a value using the specified type.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="type">The type of value to convert to.</param>
        /// <returns>A typed value.</returns>
        // ReSharper disable once InconsistentNaming
        public static object RawValueToValue(string value, CharacteristicType type)
        {
            // The parsed value's runtime type is the one SetValue stores for that characteristic
            // type: bool, double, long, string or byte[].
            switch (type)
            {
                case CharacteristicType.Boolean:
                    // Any text other than "true" in some casing becomes false, so "1", "yes" and
                    // an empty string all read as false.
                    return value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                case CharacteristicType.Double:
                    // Parsing uses the current culture, so "1,5" and "1.5" read differently on
                    // different machines. ValueToRawValue also formats with the current culture,
                    // so a round trip holds only when both sides run under the same culture.
                    return double.Parse(value);
                case CharacteristicType.Integer:
                    // Integers are held as 64-bit values; text outside the long range throws an
                    // OverflowException.
                    return long.Parse(value);
                case CharacteristicType.String:
                    return value;
                case CharacteristicType.Blob:
                    return Convert.FromBase64String(value);
                default:
                    throw new NotImplementedException($"The characteristic type {type} is not implemented");
            }
        }

        /// <summary>
        /// Converts a value to its raw string representation.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The string representation of the value.</returns>
        // ReSharper disable once InconsistentNaming
        public static string ValueToRawValue(object value)
        {
            // The checks follow the runtime types SetValue stores. A boxed int, short or other
            // narrower integer matches none of them and falls through to the exception.
            if (value is bool)
                return (bool)value ? "true" : "false";
            // A float is widened to double before formatting, so it is written in double
            // precision.
            if (value is float || value is double)
                return Convert.ToDouble(value).ToString();
            if (value is long)
                return Convert.ToInt64(value).ToString();
            if (value is string)
                return (string) value;
            if (value is byte[])
                return Convert.ToBase64String((byte[]) value);
            throw new NotImplementedException($"The characteristic type is '{value.GetType().FullName}' not implemented");
        }

        /// <summary>
        /// Determines whether the characteristic contains the specified permission.
        /// </summary>
        /// <param name="permission">The permission to check for.</param>
        /// <returns><c>true</c> if the permission is present, <c>false</c> otherwise.</returns>
        public bool HasPermission(CharacteristicPermissions permission)
        {
            // Every bit in the argument must be present. Passing ReadWrite needs both Read and
            // Write, and passing None is always true.
            return (Permissions & permission) == permission;
        }

        /// <summary>
        /// Sets the value of this characteristic.
        /// </summary>
        /// <param name="value">Value to set.</param>
        public void SetValue(object value)
        {
            // Values are normalised on write: Integer always stores a long and Double always
            // stores a double, whichever numeric type came in. For example, 3.7 assigned to an
            // Integer characteristic is stored as 4, because Convert.ToInt64 rounds to the nearest
            // whole number.
            if (Type == CharacteristicType.Integer)
            {
                if (value is int || value is long || value is short || value is uint || value is ulong ||
                    value is ushort || value is byte || value is sbyte || value is float || value is double)
                {
                    _value = Convert.ToInt64(value);
                    return;
                }
            }
            else if (Type == CharacteristicType.Double)
            {
                if (value is int || value is long || value is short || value is uint || value is ulong ||
                    value is ushort || value is byte || value is sbyte || value is float || value is double)
                {
                    _value = Convert.ToDouble(value);
                    return;
                }
            }
            else if (Type == CharacteristicType.Boolean)
            {
                if (value is bool)
                {
                    _value = value;
                    return;
                }
            }
            else if (Type == CharacteristicType.String)
            {
                // String is the only type that accepts any input, turning it into text with
                // ToString.
                if (value is string)
                    _value = value;
                else
                    _value = value.ToString();
                return;
            }
            else if (Type == CharacteristicType.Blob)
            {
                if (value is byte[])
                {
                    _value = value;
                    return;
                }
            }
            else
            {
                throw new NotImplementedException($"The characteristic type '{Type}' is not implemented");
            }
            // This is reached when the input does not match the current Type, for example a string
            // assigned to a Boolean characteristic.
            throw new InvalidCastException($"The characteristic type '{Type}' cannot be casted from '{value.GetType().FullName}'");
        }

        /// <summary>
        /// Sets the raw value of this characteristic (as a string).
        /// </summary>
        /// <param name="value">Value to set.</param>
        // ReSharper disable once UnusedMember.Global
        public void SetRawValue(string value)
        {
            // This goes through the Value setter, so the parsed value is converted again by
            // SetValue.
            Value = RawValueToValue(value, Type);
        }

        /// <summary>
        /// Sets the type of this characteristic using a string name.
        /// </summary>
        /// <param name="type">Type name.</param>
        // ReSharper disable once InconsistentNaming
        public void SetType(string type)
        {
            // Changing Type does not convert the value already stored, so the old value can keep a
            // runtime type that no longer matches the new Type.
            if (type.Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                Type = CharacteristicType.Boolean;
            else if (type.Equals("integer", StringComparison.CurrentCultureIgnoreCase))
                Type = CharacteristicType.Integer;
            else if (type.Equals("double", StringComparison.CurrentCultureIgnoreCase))
                Type = CharacteristicType.Double;
            else if (type.Equals("string", StringComparison.CurrentCultureIgnoreCase))
                Type = CharacteristicType.String;
            else if (type.Equals("blob", StringComparison.CurrentCultureIgnoreCase))
                Type = CharacteristicType.Blob;
            else
                throw new NotImplementedException($"The characteristic type '{type}' is not implemented");
        }

        /// <summary>
        /// Determines whether the specified type is trackable.
        /// </summary>
        /// <param name="type">The type code to check.</param>
        /// <returns><c>true</c> if the type is trackable, <c>false</c> otherwise.</returns>
        public static bool IsTypeTrackable(CharacteristicType type)
        {
            // Only numeric and Boolean values count as trackable; text and binary values do not.
            return type != CharacteristicType.Blob && type != CharacteristicType.String;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The stored runtime type decides the text produced here, not the Type property.
            return ValueToRawValue(Value);
        }
    }
}
