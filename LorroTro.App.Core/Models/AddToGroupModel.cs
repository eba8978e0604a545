/*
 * List row for adding one device service to a group. The title names the device, and the
 * description and icon follow the IsAdding and IsAdded flags. Setting either flag reruns
 * SetupView, so the row text stays in step with them.
 */
using System.Linq;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.Models
{
	public class AddToGroupModel : GenericListModel
	{
		public AddToGroupModel(DeviceEntity device, DeviceServiceEntity service)
			: base()
		{
			Device = device;
			Service = service;
			// SetupView runs before either flag is set, so the row starts with the not-in-group
			// description.
			SetupView();

			// The caption is added only when the device has more than one outlet or switch service
			// and the caption isn't blank. For example, two outlets with caption "Left" give
			// "<device name>, Left".
			if (Device.Services.Count(s => s.TypeUUID == global::LorroTro.DeviceFramework.Service.Outlet || s.TypeUUID == global::LorroTro.DeviceFramework.Service.Switch) > 1 && !string.IsNullOrWhiteSpace(Service.Caption))
				Title = Device.Name + ", " + Service.Caption;
			else
				Title = Device.Name;
		}

		public DeviceEntity Device { get; }
		public byte[] Image
		{
			get
			{
				return Device.Settings.Image;
			}
		}

		private bool _isAdded = false;
		public bool IsAdded
		{
			get
			{
				return _isAdded;
			}
			set
			{
				if (_isAdded == value)
					return;
				
				_isAdded = value;
				OnPropertyChanged(nameof(IsAdded));
				SetupView();
			}
		}

		private bool _isAdding = false;
		public bool IsAdding
		{
			get
			{
				return _isAdding;
			}
			set
			{
				if (_isAdding == value)
					return;
				
				_isAdding = value;
				OnPropertyChanged(nameof(IsAdding));
				SetupView();
			}
		}
		public DeviceServiceEntity Service { get; }
		void SetupView()
		{
			if (IsAdding)
				Description = Resources.MessagingAddingToGroup;
			else
				Description = Resources.MessageNotInGroup;

			// Added takes priority over adding: its description replaces whichever one was just
			// chosen, and the icon changes only on this branch.
			if (IsAdded)
			{
				Icon = Icon.CheckCircleOutline;
				Description = Resources.MessageAddedToGroup;
			}
		}
	}
}
