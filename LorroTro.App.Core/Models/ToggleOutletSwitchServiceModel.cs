/*
 * Presents an outlet or switch service of a device as a toggle row. The constructor finds the
 * service's PowerState characteristic and its optional InUse characteristic and subscribes to
 * their changes. ToggleState mirrors PowerState and Description reports InUse. Title, ToggleState
 * and Description are re-announced when the device name, the service caption or a characteristic
 * value changes. ToggleAsync sends the inverted state through the device framework, then shows a
 * snackbar and logs an analytics event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;
using DFProperty = LorroTro.DeviceFramework.Characteristic;
using DFService = LorroTro.DeviceFramework.Service;

namespace LorroTro.App.Core.Models
{
   public class ToggleOutletSwitchServiceModel : ToggleDeviceServiceModel
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public override string Description => InUseCharacteristic == null ? null :
         string.Format(Resources.MessageInUse,
            (InUseCharacteristic.ValueAsBool() ? Resources.ActionYes : Resources.ActionNo).ToLower());

      /// <summary>
      /// Description above is null when this InUse characteristic is absent. Otherwise it formats
      /// Resources.MessageInUse with the lower-cased yes or no word given by ValueAsBool.
      /// </summary>
      public DeviceServiceCharacteristicEntity InUseCharacteristic { get; }
      public DeviceServiceCharacteristicEntity PowerStateCharacteristic { get; }

      public override string Title
      {
         get
         {
            // Counts the outlet and switch services across the whole device. If there are two or
            // more and this service has a non-blank caption, the caption names it; otherwise the
            // device name is used. For example, a two-outlet device shows each outlet's caption,
            // while a single-outlet device shows Device.Name.
            var serviceCount = Device.Services.Count(s => s.TypeUUID == DFService.Outlet ||
                                                          s.TypeUUID == DFService.Switch);
            return serviceCount > 1 && !string.IsNullOrWhiteSpace(Service.Caption) ? Service.Caption : Device.Name;
         }
      }

      /// <summary>
      /// Read live from PowerState on each get, so nothing is cached.
      /// </summary>
      public override bool ToggleState => PowerStateCharacteristic.ValueAsBool();
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Event Handlers
      //---------------------------------------------------------------------------------------------------
      private void InUseCharacteristic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(InUseCharacteristic.Value):
               OnPropertyChanged(nameof(Description));
               break;
         }
      }

      public override void OnDevicePropertyChanged(string propertyName)
      {
         // The base handling runs first; Name needs extra handling here because Title can depend
         // on it.
         base.OnDevicePropertyChanged(propertyName);

         switch (propertyName)
         {
            case nameof(Device.Name):
               OnPropertyChanged(nameof(Title));
               break;
         }
      }

      public override void OnServicePropertyChanged(string propertyName)
      {
         // Caption can feed Title, so a caption change re-announces Title after the base handling.
         base.OnServicePropertyChanged(propertyName);

         switch (propertyName)
         {
            case nameof(Service.Caption):
               OnPropertyChanged(nameof(Title));
               break;
         }
      }

      private void PowerStateCharacteristic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(PowerStateCharacteristic.Value):
               OnPropertyChanged(nameof(ToggleState));
               break;
         }
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      public override async Task ToggleAsync()
      {
         // Use the device framework to control the service
         await AppCore.AppClient.Devices.ControlDeviceAsync(Device.UUID, Service, !ToggleState).ConfigureAwait(false);

         // Provide the snackbar message and track the event
         MessagingService.Snackbar(string.Format(ToggleState ? Resources.MessageTurnedOn :
            Resources.MessageTurnedOff, Title));

         // The snackbar above and the state logged below both read ToggleState after
         // ControlDeviceAsync returns, so they report whatever PowerState holds at that moment.
         // The target label maps the service type to Outlet, Switch or Configuration, and falls
         // back to Device.
         var target = "Device";
         if (Service.TypeUUID == DFService.Outlet) { target = "Outlet"; }
         else if (Service.TypeUUID == DFService.Switch) { target = "Switch"; }
         else if (Service.TypeUUID == DFService.Configuration) { target = "Configuration"; }

         // Because of ConfigureAwait(false), the code after the await may run off the UI thread,
         // including the snackbar and this call.
         AnalyticsService.LogEvent("toggle",
            new System.Collections.Generic.KeyValuePair<string, string>("target", target),
            new System.Collections.Generic.KeyValuePair<string, string>("target_uuid", Service.UUID.ToString()),
            new System.Collections.Generic.KeyValuePair<string, string>("state", ToggleState ? "On" : "Off"));
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public ToggleOutletSwitchServiceModel(DeviceEntity device, DeviceServiceEntity service) : base(device, service)
      {
         // Setup some characteristic variables we're going to need
         InUseCharacteristic = Service.Characteristics.FirstOrDefault(c => c.TypeUUID == DFProperty.InUse);
         // The service must carry a PowerState characteristic, because its handler is attached
         // with no null check. InUse is optional and is subscribed only when found.
         PowerStateCharacteristic = Service.Characteristics.FirstOrDefault(c => c.TypeUUID == DFProperty.PowerState);

         // Hook into property changed events of characteristics
         PowerStateCharacteristic.PropertyChanged += PowerStateCharacteristic_PropertyChanged;
         if (InUseCharacteristic != null) { InUseCharacteristic.PropertyChanged += InUseCharacteristic_PropertyChanged; }
      }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
