using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for the signed-in LorroTro user
	/// </summary>
	[Table("wp_user")]
	public class UserEntity : NotifyingEntity
	{
		#region Fields
		private string _emailAddress = string.Empty;
		private string _familyName = string.Empty;
		private string _givenName = string.Empty;
		private string _phoneNumber = string.Empty;
		private string _username = string.Empty;
		#endregion

		#region Column
		/// <summary>
		/// Serialized API tokens, restored on the next start.
		/// </summary>
		[Column("authentication")]
		public string Authentication { get; set; }

		// Null is stored as an empty string, so callers can call Equals on these.
		[Column("email_address")]
		public string EmailAddress { get => _emailAddress; set => Set(ref _emailAddress, value ?? string.Empty); }

		[Column("family_name")]
		public string FamilyName { get => _familyName; set => Set(ref _familyName, value ?? string.Empty); }

		[Column("given_name")]
		public string GivenName { get => _givenName; set => Set(ref _givenName, value ?? string.Empty); }

		[Column("phone_number")]
		public string PhoneNumber { get => _phoneNumber; set => Set(ref _phoneNumber, value ?? string.Empty); }

		[Column("username")]
		public string Username { get => _username; set => Set(ref _username, value ?? string.Empty); }
		#endregion

		#region Navigation
		/// <summary>
		/// Start empty, and Settings starts as a new record, so a new user has its settings.
		/// </summary>
		public ICollection<DeviceEntity> Devices { get; set; } = new List<DeviceEntity>();
		public ICollection<GroupEntity> Groups { get; set; } = new List<GroupEntity>();
		public UserSettingsEntity Settings { get; set; } = new UserSettingsEntity();
		#endregion

		#region Key
		[Key]
		[Column("uuid")]
		public Guid UUID { get; set; }
		#endregion
	}
}
