/*
 * Configures a timer for a device whose outlet and switch services are offered as spinner choices.
 * TimerService is the service chosen in the spinner or, if none is chosen, the device's first
 * outlet or switch service. TimerServiceCharacteristic is that service's power-state
 * characteristic, or null if it has none.
 */
using System.Linq;

using MvvmCross.ViewModels;

using LorroTro.DeviceFramework;
using LorroTro.App.Data.Entities;
using LorroTro.App.Core.Models;

namespace LorroTro.App.Core.Base
{
	public class ConfigureDeviceTimerViewModel : ConfigureTimerViewModel<DeviceEntity>
	{
		// Public Properties
		public MvxObservableCollection<SpinnerModel> Services { get; } = new MvxObservableCollection<SpinnerModel>();
		/// <summary>
		/// One service needs no choice, so the selector is shown only for two or more.
		/// </summary>
		public bool ShowServices => Services.Count > 1;
		public DeviceServiceCharacteristicEntity TimerServiceCharacteristic
		{
			get
			{
				return TimerService.Characteristics.FirstOrDefault(c => c.TypeUUID == Characteristic.PowerState);
			}
		}
		public DeviceServiceEntity TimerService
		{
			get
			{
				// The cast relies on each SpinnerModel.Data being a DeviceServiceEntity, as
				// Prepare sets it.
				return SelectedService != null ? (DeviceServiceEntity)SelectedService.Data : Entity.Services.FirstOrDefault(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch);
			}
		}
		
		private SpinnerModel _selectedService;
		public SpinnerModel SelectedService
		{
			get { return _selectedService; }
			set
			{
				// There is no equality check, so every assignment raises a notification, even the
				// same item.
				_selectedService = value;
				
				RaisePropertyChanged(() => SelectedService);
			}
		}
		
		
		
		// Public Methods
		public override void Prepare(NavigationParams parameter)
		{
			// Add all services for this device that are either a Switch or Outlet, before the
			// base sets Timer, whose AdjustViewForTimer preselects one of them
			Services.AddRange(
				parameter.Entity.Services.Where(se => se.TypeUUID == Service.Outlet || se.TypeUUID == Service.Switch)
					.Select(se => new SpinnerModel
					{
						Data = se,
						Text = se.Caption
					})
			);

			base.Prepare(parameter);
		}
	}
}
