using System;
using System.Linq;

using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.Base
{
	/// <summary>
	/// Dashboard tile counting the switched-on Outlet and Switch services across all of the active
	/// user's devices.
	/// </summary>
	public class AnalyticsOnCountModel : AnalyticsItemModel
	{
		// Public Properties
		public string LiveHint => Resources.HintLive.ToUpper();
		public int OnCount
		{
			get { return _onCount; }
			set
			{
				if(_onCount == value)
					return;
				
				_onCount = value;
				
				OnPropertyChanged(nameof(OnCount));
				// OnCountHint depends on OnCount, so both are raised together to pick singular or
				// plural text.
				OnPropertyChanged(nameof(OnCountHint));
			}
		}
		public virtual string OnCountHint => OnCount == 1 ? Resources.HintServiceSwitchedOn : Resources.HintServicesSwitchedOn;
		public string MoreInfoHint => Resources.ActionMoreInfo;
		
		// Filter represents all of the services whose "switched on" state signify being turned on
		public DeviceServiceEntity[] Filter { get; private set; }
		
		
		// Private Declarations
		private int _onCount;
		
		
		// Public Methods
		public override void OnDevicesUpdated()
		{
			base.OnDevicesUpdated();
			
			var count = 0;
			foreach(var device in AppCore.ActiveUser.Devices)
			{
				// Just in case a device is configured with a service type we recognize, but define our own type by mistake,
				// we only want to match device services of the "official" service types as defined
				// in the device framework
				foreach(var service in device.Services.Where(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch))
				{
					// An empty filter counts every outlet and switch; otherwise only services
					// whose UUID appears in the filter are counted.
					if(Filter.Length != 0 && !Filter.Any(f => f.UUID == service.UUID))
						continue;
					
					var characteristic = service.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);
					// Services without a power-state characteristic are skipped instead of counted
					// as off or on.
					if(characteristic != null && (bool)Characteristic.RawValueToValue(characteristic.Value, Characteristic.TypeCodeFromName(characteristic.CharacteristicName)))
						count++;
				}
			}
			
			OnCount = count;
		}
		
		
		// Constructor
		/// <summary>
		/// Used to initialize a new instance of AnalyticsOnCountModel
		/// </summary>
		/// <param name="filterServices">Filter services to describe what services should be filtered in or out to show the user</param>
		public AnalyticsOnCountModel(params DeviceServiceEntity[] filterServices)
		{
			Filter = filterServices;
		}
	}
}
