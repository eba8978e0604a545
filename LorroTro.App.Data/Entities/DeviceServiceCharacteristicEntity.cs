using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Data.Entities
{
    /// <summary>
    /// Database Entity for LorroTro Device Service Characteristic
    /// </summary>
    [Table("wp_device_service_characteristic")]
    public class DeviceServiceCharacteristicEntity : INotifyPropertyChanged
    {
		#region Store

		#region Fields
		private string _characteristicName = string.Empty;
		private Guid _typeUUID;
		private string _value = string.Empty;
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Properties

		#region Column
		[Column("characteristic_name")]
		public string CharacteristicName
		{
			get => _characteristicName;
			set
			{
				value = value ?? string.Empty;

				if (_characteristicName.Equals(value))
					return;

				_characteristicName = value;
				OnPropertyChanged(nameof(CharacteristicName));
			}
		}

		/// <summary>
		/// Foreign key without change notification. Edits here do not reach the user interface.
		/// </summary>
		[Column("service_uuid")]
		[ForeignKey(nameof(Service))]
		public Guid ServiceUUID { get; set; }

		[Column("type_uuid")]
		public Guid TypeUUID
		{
			get => _typeUUID;
			set
			{
				if (_typeUUID == value)
					return;

				_typeUUID = value;
				OnPropertyChanged(nameof(TypeUUID));
			}
		}

		[Column("value")]
		public string Value
		{
			get => _value;
			set
			{
				// Null is stored as an empty string, so the raw text read by ValueAsObject is
				// never null.
				value = value ?? string.Empty;

				if (_value.Equals(value))
					return;

				_value = value;
				OnPropertyChanged(nameof(Value));
			}
		}
		#endregion

		#region Key
		[Key]
		[Column("uuid")]
		public Guid UUID { get; set; }
		#endregion

		#region Navigation
		/// <summary>
		/// Starts as a new service rather than null. Assign the real service before saving.
		/// </summary>
		public DeviceServiceEntity Service { get; set; } = new DeviceServiceEntity();
		#endregion
		#endregion

		#region Methods

		/// <summary>
		/// Read characteristics value as bool
		/// </summary>
		/// <returns>Boolean</returns>
		public bool ValueAsBool()
		{
			object valueObject = ValueAsObject();

			// Any result that is not a boxed bool gives false, so false can also mean the stored
			// type differs.
			if (valueObject is bool result)
				return result;

			return false;
		}

		/// <summary>
		/// Read characteristics value as double
		/// </summary>
		/// <returns>Double</returns>
		public double ValueAsDouble()
		{
			object valueObject = ValueAsObject();

			// Only a boxed double passes. An int result such as 5 is not widened and gives 0.
			if (valueObject is double result)
				return result;

			return 0;
		}

		/// <summary>
		/// Read characteristics value as integer
		/// </summary>
		/// <returns>Integer</returns>
		public int ValueAsInt()
		{
			object valueObject = ValueAsObject();

			// Only a boxed int passes. Any other type gives 0.
			if (valueObject is int result)
				return result;

			return 0;
		}

		/// <summary>
		/// Read characteristics value as class
		/// </summary>
		/// <returns>Class</returns>
		public object ValueAsObject()
		{
			// The conversion type comes from CharacteristicName, so the name must be set before
			// any ValueAs call.
			return Characteristic.RawValueToValue(Value, Characteristic.TypeCodeFromName(CharacteristicName));
		}

		/// <summary>
		/// Read characteristics value as string
		/// </summary>
		/// <returns>String</returns>
		public string ValueAsString()
		{
			// Gives null when the converted value is not a string.
			return ValueAsObject() as string;
		}

		/// <summary>
		/// Raise property changed event
		/// </summary>
		/// <param name="propertyName">Name of the changed property</param>
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
		#endregion
	}
}
