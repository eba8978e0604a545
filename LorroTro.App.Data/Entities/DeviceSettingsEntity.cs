/*
 * Maps the one settings row per device in wp_device_settings, sharing the device's UUID as its
 * primary key. Display colour and image raise PropertyChanged on change, and a new instance starts
 * with the default colour.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for LorroTro Device Settings
	/// </summary>
	[Table("wp_device_settings")]
	public class DeviceSettingsEntity : INotifyPropertyChanged
	{
		#region Store

		#region Static
		/// <summary>
		/// Display colour a new device or group starts with.
		/// </summary>
		public const Color DefaultDisplayColor = Color.Blue;
		#endregion

		#region Fields
		/// <summary>
		/// Every new settings object, including the one DeviceEntity creates for itself, starts
		/// blue.
		/// </summary>
		private Color _displayColor = DefaultDisplayColor;
		private byte[] _image;
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Properties

		#region Column
		[Column("display_color")]
		public Color DisplayColor
		{
			get => _displayColor;
			set
			{
				if (_displayColor == value)
					return;

				_displayColor = value;
				OnPropertyChanged(nameof(DisplayColor));
			}
		}

		[Column("image")]
		public byte[] Image
		{
			get => _image;
			set
			{
				// Compares array references only. A new array with the same bytes still raises the
				// event, while changing bytes inside the current array raises nothing.
				if (_image == value)
					return;

				_image = value;
				OnPropertyChanged(nameof(Image));
			}
		}
		#endregion

		#region Navigation
		public DeviceEntity Device { get; set; }
		#endregion

		#region Key
		/// <summary>
		/// The key is also the foreign key to DeviceEntity, making this a one-to-one row that
		/// shares the device's UUID.
		/// </summary>
		[Key]
		[Column("uuid")]
		[ForeignKey(nameof(Device))]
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
