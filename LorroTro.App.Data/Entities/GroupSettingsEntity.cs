using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for LorroTro Group Settings
	/// </summary>
	[Table("wp_group_settings")]
	public class GroupSettingsEntity : NotifyingEntity
	{
		#region Fields
		private Color _displayColor = DeviceSettingsEntity.DefaultDisplayColor;
		private byte[] _image;
		#endregion

		#region Column
		[Column("display_color")]
		public Color DisplayColor { get => _displayColor; set => Set(ref _displayColor, value); }

		/// <summary>
		/// Compares array references, not contents.
		/// </summary>
		[Column("image")]
		public byte[] Image { get => _image; set => Set(ref _image, value); }
		#endregion

		#region Navigation
		public GroupEntity Group { get; set; }
		#endregion

		#region Key
		/// <summary>
		/// Both primary key and foreign key: the settings row shares its group's UUID.
		/// </summary>
		[Key]
		[Column("uuid")]
		[ForeignKey(nameof(Group))]
		public Guid UUID { get; set; }
		#endregion
	}
}
