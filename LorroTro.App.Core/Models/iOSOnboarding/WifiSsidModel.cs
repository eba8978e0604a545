/*
 * Holds the Wi-Fi network name typed in an iOS onboarding step, plus its hint text.
 * ConnectToWifiSsidHint formats HintConnectToWifiSsid with the base model's NextButtonText. The
 * setter turns null into an empty string and ignores an unchanged value.
 */
using System;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Models.iOSOnboarding
{
   public class WifiSsidModel : PendingCriteriaModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private String _wifiSsid= String.Empty;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public String ConnectToWifiSsidHint => string.Format(Resources.HintConnectToWifiSsid, NextButtonText);

      /// <summary>
      /// Starts as an empty string, so reads never return null.
      /// </summary>
      public String WifiSsid
      {
         get { return _wifiSsid; }
         set
         {
            // Ensure the value is not null
            value = value ?? String.Empty;

            // Update only if it has changed
            if (_wifiSsid.Equals(value)) { return; }
            // Only WifiSsid is announced; this class never sets CriteriaMet.
            _wifiSsid = value;
            OnPropertyChanged(nameof(WifiSsid));
         }
      }
      public String WifiSsidHint => Resources.HintWifiNetwork;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public WifiSsidModel(String nextButtonText) : base(nextButtonText) { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
