/*
 * Maps one service row of wp_device_service, tied to its device through DeviceUUID and holding its
 * characteristic rows. Caption and TypeUUID raise PropertyChanged only when the value really
 * changes, and Caption stores null as empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorroTro.App.Data.Entities
{
    /// <summary>
    /// Database Entity for LorroTro Device Service
    /// </summary>
    [Table("wp_device_service")]
    public class DeviceServiceEntity : INotifyPropertyChanged
    {
		#region Store

		#region Fields
		private string _caption = string.Empty;
		private Guid _typeUUID;
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Properties

		#region Column
		[Column("caption")]
		public string Caption
		{
			get => _caption;
			set
			{
				// Null becomes empty so the Equals check below never sees null.
				value = value ?? string.Empty;

				if (_caption.Equals(value))
					return;

				_caption = value;
				OnPropertyChanged(nameof(Caption));
			}
		}

		/// <summary>
		/// Foreign key to DeviceEntity.UUID, set by hand or by the mapping framework when the
		/// Device navigation is assigned.
		/// </summary>
		[Column("device_uuid")]
		[ForeignKey(nameof(Device))]
		public Guid DeviceUUID { get; set; }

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
		#endregion

		#region Navigation
		public DeviceEntity Device { get; set; }
		/// <summary>
		/// Starts as an empty list, so adding characteristics to a new service needs no null check.
		/// </summary>
		public ICollection<DeviceServiceCharacteristicEntity> Characteristics { get; set; } = new List<DeviceServiceCharacteristicEntity>();
		#endregion

		#region Key
		[Key]
		[Column("uuid")]
		public Guid UUID { get; set; }
		#endregion
		#endregion

		#region Methods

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
