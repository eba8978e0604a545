using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for LorroTro Group
	/// </summary>
	[Table("wp_group")]
	public class GroupEntity : NotifyingEntity
	{
		#region Fields
		private string _name = string.Empty;
		#endregion

		#region Column
		[Column("name")]
		public string Name { get => _name; set => Set(ref _name, value ?? string.Empty); }

		[Column("user_uuid")]
		[ForeignKey(nameof(User))]
		public Guid UserUUID { get; set; }
		#endregion

		#region Navigation
		public UserEntity User { get; set; }
		/// <summary>
		/// Items starts empty and Settings starts as a new record, as on a device.
		/// </summary>
		public ICollection<GroupItemEntity> Items { get; set; } = new List<GroupItemEntity>();
		public GroupSettingsEntity Settings { get; set; } = new GroupSettingsEntity();
		#endregion

		#region Key
		[Key]
		[Column("uuid")]
		public Guid UUID { get; set; }
		#endregion
	}
}
