/*
 * Holds a MAC address typed during iOS onboarding and decides whether the user may go on. The
 * setter turns null into an empty string and skips unchanged values. Otherwise it announces the
 * change and calls Recalculate to update CriteriaMet.
 */
using System;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Models.iOSOnboarding
{
   public class MacAddressModel : PendingCriteriaModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private String _macAddress = String.Empty;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public String EnterMacAddressHint => Resources.HintEnterMacAddress;
      /// <summary>
      /// Recalculate accepts the value when exactly 12 characters remain after trimming and
      /// removing colons. "AA:BB:CC:DD:EE:FF" and "AABBCCDDEEFF" both pass, while
      /// "AA-BB-CC-DD-EE-FF" leaves 17 characters and fails. Only the length is checked, not which
      /// characters are used.
      /// </summary>
      public String MacAddress
      {
         get { return _macAddress; }
         set
         {
            // Ensure the value is not null
            value = value ?? String.Empty;

            // Update only if it has changed
            if (_macAddress.Equals(value)) { return; }
            // The comparison is ordinal, so a change in letter case alone still counts as a new
            // value.
            _macAddress = value;
            OnPropertyChanged(nameof(MacAddress));

            // Recalculate results
            Recalculate();
         }
      }
      public String MacAddressHint => Resources.HintMacAddress;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      private void Recalculate()
      {
         // Figure out if we can proceed
         CriteriaMet = !string.IsNullOrWhiteSpace(MacAddress) && MacAddress.Trim().Replace(":", string.Empty).Length == 12;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public MacAddressModel(String nextButtonText) : base(nextButtonText) { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
