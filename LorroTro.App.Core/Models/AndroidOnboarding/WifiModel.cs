/*
 * Turns a scanned WifiItem into a list row. Setting WifiInformation calls Recalculate, which fills
 * Title, Description and Icon from the item. Title is the SSID. For networks that
 * OnboardingUtil.IsLorroTroDevice recognizes, Description is the upper-cased BSSID; for all other
 * networks it is a compatible or incompatible message, chosen by whether Frequency equals 24.
 */
using MvvmCross.Commands;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Models.AndroidOnboarding
{
   public class WifiModel : GenericListModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private WifiItem _wifiInformation = null;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public WifiItem WifiInformation
      {
         get { return _wifiInformation; }
         set
         {
            _wifiInformation = value;
            // WifiInformation must be non-null when it is set, because Recalculate reads its SSID,
            // BSSID, Frequency and RSSI right away.
            Recalculate();
         }
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      private void Recalculate()
      {
         Title = WifiInformation.SSID;

         if (OnboardingUtil.IsLorroTroDevice(WifiInformation.SSID))
         {
            Description = WifiInformation.BSSID.ToUpper();
         }
         else
         {
            Description = WifiInformation.Frequency == 24 ? Properties.Resources.MessageWifiCompatible : Properties.Resources.MessageWifiIncompatible;
         }

         // RSSI is sorted into bands of 10: -50 or more gives WifiSignal4, from -60 up to but not
         // including -50 gives WifiSignal3, from -70 up to -60 gives WifiSignal2, and below -70
         // gives WifiSignal1. For example, -65 fails the first two tests and gets WifiSignal2.
         if (WifiInformation.RSSI >= -50)
            {
               Icon = Icon.WifiSignal4;
         }
         else if (WifiInformation.RSSI >= -60 && WifiInformation.RSSI < -50)
                {
            Icon = Icon.WifiSignal3;
         }
         else if (WifiInformation.RSSI >= -70 && WifiInformation.RSSI < -60)
                   {
            Icon = Icon.WifiSignal2;
         }
         else if (WifiInformation.RSSI < -70)
            {
            Icon = Icon.WifiSignal1;
         }
         else
         {
            Icon = Icon.WifiSignal0;
         }
         }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public WifiModel() { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
