/*
 * Maps one row of wp_group_item, which ties a group to one device service characteristic; each
 * foreign key column is paired by its ForeignKey attribute with the navigation property named
 * there.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for one device service characteristic in a group
	/// </summary>
	[Table("wp_group_item")]
	public class GroupItemEntity
	{
		#region Column
		[Column("characteristic_uuid")]
		[ForeignKey(nameof(Characteristic))]
		public Guid CharacteristicUUID { get; set; }

		[Column("device_uuid")]
		[ForeignKey(nameof(Device))]
		public Guid DeviceUUID { get; set; }

		[Column("group_uuid")]
		[ForeignKey(nameof(Group))]
		public Guid GroupUUID { get; set; }

		[Column("service_uuid")]
		[ForeignKey(nameof(Service))]
		public Guid ServiceUUID { get; set; }
		#endregion

		#region Navigation
		public DeviceServiceCharacteristicEntity Characteristic { get; set; }
		public DeviceEntity Device { get; set; }
		public GroupEntity Group { get; set; }
		public DeviceServiceEntity Service { get; set; }
		#endregion

		#region Key
		/// <summary>
		/// The row's own key; the four foreign keys above are plain columns beside it, not part of
		/// it.
		/// </summary>
		[Key]
		[Column("uuid")]
		public Guid UUID { get; set; }
		#endregion
	}
}
