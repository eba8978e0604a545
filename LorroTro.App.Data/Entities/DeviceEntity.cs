/*
 * Maps one device row of the wp_device table through data annotations and reports every real
 * property change through PropertyChanged. String setters turn null into an empty string and
 * ignore values equal to the current one, so listeners hear only actual changes.
 * FirmwareUpdateProgress is kept in memory only. Each change to it stamps the time and starts a
 * shared timer, whose Elapsed handler puts progress back to zero once ten seconds pass without a
 * change. Without a SynchronizingObject that handler runs on a thread pool thread, so the reset
 * and its event can arrive off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Timers;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for LorroTro Device
	/// </summary>
	[Table("wp_device")]
	public class DeviceEntity : INotifyPropertyChanged
    {
		#region Store

		#region Fields
		/// <summary>
		/// Starting string fields at empty means the Equals calls in the setters never run on a
		/// null field.
		/// </summary>
		private string _firmwareVersion = string.Empty;
		private int _firmwareUpdateProgress;
		private bool _isOnline;
		/// <summary>
		/// Time of the last real progress change, read by the Elapsed handler to decide whether the
		/// reset is due.
		/// </summary>
		private DateTime _latestFirmwareProgressChange;
		private string _macAddress = string.Empty;
		private string _model = string.Empty;
		private string _name = string.Empty;
		private string _type = string.Empty;
		private int _userCount;
		private string _variant = string.Empty;
		/// <summary>
		/// Ten seconds equals 10000 ms. The timer keeps ticking until the Elapsed handler disables
		/// it.
		/// </summary>
		private readonly Timer _resetFirmwareProgressTimer = new Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Properties

		#region Column
		[Column("firmware_version")]
		public string FirmwareVersion
		{
			get => _firmwareVersion;
			set
			{
				// Null is stored as empty, so assigning null over an empty version raises no
				// event.
				value = value ?? string.Empty;

				// String.Equals compares ordinally and is case-sensitive, so a change only in case
				// still counts as a change.
				if (_firmwareVersion.Equals(value))
					return;

				_firmwareVersion = value;
				OnPropertyChanged(nameof(FirmwareVersion));
			}
		}

		/// <summary>
		/// NotMapped keeps progress out of the table, so it is lost when the entity is reloaded.
		/// </summary>
		[NotMapped]
		public int FirmwareUpdateProgress
		{
			get => _firmwareUpdateProgress;
			set
			{
				if (_firmwareUpdateProgress == value)
					return;

				_firmwareUpdateProgress = value;
				// Each change pushes the reset back. Set 40 at t=0 and 60 at t=4: the tick at t=10
				// sees 4 within the last 10 s and returns, and the tick at t=20 resets progress to
				// 0.
				_latestFirmwareProgressChange = DateTime.Now;

				// State: Starting timer (already starts when having value)
				if (_resetFirmwareProgressTimer.Enabled == false)
					_resetFirmwareProgressTimer.Enabled = true;

				OnPropertyChanged(nameof(FirmwareUpdateProgress));
			}
		}

		[Column("is_online")]
		public bool IsOnline
		{
			get => _isOnline;
			set
			{
				// Do update only state has been changed
				if (_isOnline == value)
					return;

				// Do update value
				_isOnline = value;

				OnPropertyChanged(nameof(IsOnline));
			}
		}

		[Column("mac_address")]
		public string MacAddress
		{
			get => _macAddress;
			set
			{
				value = value ?? string.Empty;

				if (_macAddress.Equals(value))
					return;

				_macAddress = value;
				OnPropertyChanged(nameof(MacAddress));
			}
		}

		[Column("model")]
		public string Model
		{
			get => _model;
			set
			{
				value = value ?? string.Empty;

				if (_model.Equals(value))
					return;

				_model = value;
				OnPropertyChanged(nameof(Model));
			}
		}

		[Column("name")]
		public string Name
		{
			get => _name;
			set
			{
				value = value ?? string.Empty;

				if (_name.Equals(value))
					return;

				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		[Column("type")]
		public string Type
		{
			get => _type;
			set
			{
				value = value ?? string.Empty;

				if (_type.Equals(value))
					return;

				_type = value;
				OnPropertyChanged(nameof(Type));
			}
		}

		[Column("user_count")]
		public int UserCount
		{
			get => _userCount;
			set
			{
				if (_userCount == value)
					return;

				_userCount = value;
				OnPropertyChanged(nameof(UserCount));
			}
		}

		[Column("user_uuid")]
		[ForeignKey(nameof(User))]
		public Guid UserUUID { get; set; }
		#endregion

		#region Navigation
		public UserEntity User { get; set; }
		public ICollection<DeviceServiceEntity> Services { get; set; } = new List<DeviceServiceEntity>();
		public DeviceSettingsEntity Settings { get; set; } = new DeviceSettingsEntity();
		#endregion

		#region Key
		[Key]
		[Column("uuid")]
		public Guid UUID { get; set; }
		#endregion

		[Column("variant")]
		public string Variant
		{
			get => _variant;
			set
			{
				value = value ?? string.Empty;

				if (_variant.Equals(value))
					return;

				_variant = value;
				OnPropertyChanged(nameof(Variant));
			}
		}
		#endregion
		#endregion
		#region Implementation

		#region Constructor
		public DeviceEntity()
		{
			// Keeps the timer stopped until the first progress change, so a freshly built or
			// loaded device never resets progress on its own.
			_resetFirmwareProgressTimer.Enabled = false;
			_resetFirmwareProgressTimer.Elapsed += ResetFirmwareProgressTimer_Elapsed;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Callback: Update progress is finished
		/// </summary>
		/// <param name="sender">Timer instance</param>
		/// <param name="e">Event arguments</param>
		private void ResetFirmwareProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// State: Delaying reset or finished update
			if (_latestFirmwareProgressChange > DateTime.Now.AddSeconds(-10))
				return;

			// Reset progress and stop timer for further updates
			FirmwareUpdateProgress = 0;

			// The zero assignment above went through the setter, which left the timer running. It
			// is switched off here, and the next progress change starts it again.
			if (_resetFirmwareProgressTimer.Enabled)
				_resetFirmwareProgressTimer.Enabled = false;
		}

		/// <summary>
		/// Raise property changed event
		/// </summary>
		/// <param name="propertyName">Name of the changed property</param>
		private void OnPropertyChanged(string propertyName)
		{
			// The null-conditional call skips raising when no listener is attached.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
		#endregion
	}
}
