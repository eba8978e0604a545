/*
 * Request data for joining a Wi-Fi network: the SSID and password, a flag marking the network as a
 * LorroTro device, and a callback that takes a Boolean result.
 */
using System;

namespace LorroTro.App.Core.Interactions
{
   public class ConnectToWifiInteraction
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public Action<Boolean> ConnectedCallback { get; set; }
      public Boolean IsLorroTroDevice { get; set; }
      public String Password { get; set; }
      public String SSID { get; set; }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
