/*
 * Holds the device network name for an iOS onboarding step, along with its hint text.
 * ConnectToDeviceHint formats HintConnectToDevice with NextButtonText from the base model. The
 * DeviceSSID setter turns null into an empty string and skips a value equal to the current one.
 */
using System;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Models.iOSOnboarding
{
   public class DeviceInformationModel : PendingCriteriaModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private String _deviceSsid = String.Empty;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public String ConnectToDeviceHint => string.Format(Resources.HintConnectToDevice, NextButtonText);

      /// <summary>
      /// Starts as an empty string and is never null.
      /// </summary>
      public String DeviceSSID
      {
         get { return _deviceSsid; }
         set
         {
            // Ensure the value is not null
            value = value ?? String.Empty;

            // Update only if it has changed
            if (_deviceSsid.Equals(value)) { return; }
            // Nothing in this class sets CriteriaMet, so setting DeviceSSID only raises the change
            // notification.
            _deviceSsid = value;
            OnPropertyChanged(nameof(DeviceSSID));
         }
      }
      public String DeviceSSIDHint => Resources.HintDevice;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public DeviceInformationModel(String nextButtonText) : base(nextButtonText) { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
