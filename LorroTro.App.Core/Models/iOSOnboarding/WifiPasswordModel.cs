/*
 * Edits the Wi-Fi password in iOS onboarding and keeps it in AppCore.ActiveUser.Settings rather
 * than in a field. Each set writes the setting, raises a change, and recomputes CriteriaMet, which
 * requires a non-blank password of at least 8 characters. Each set also turns on a two-second
 * timer whose Elapsed handler saves the settings and then turns the timer off. The constructor
 * runs Recalculate once, so a password already stored in settings lets the user proceed right
 * away.
 */
using System;
using System.Timers;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Models.iOSOnboarding
{
   public class WifiPasswordModel : PendingCriteriaModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private readonly Timer _saveUserTimer = new Timer(TimeSpan.FromSeconds(2).TotalMilliseconds);
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public String EnterWifiPasswordHint => Resources.HintEnterWifiPassword;
      /// <summary>
      /// There is no null or equality check, so every assignment notifies, recalculates and turns
      /// on the timer if it is idle. For example, "abcdefg" (7 characters) fails and "abcdefgh" (8
      /// characters) passes. A timer that is already running is not restarted, so the save comes
      /// two seconds after the first edit of a burst.
      /// </summary>
      public String WifiPassword
      {
         get { return AppCore.ActiveUser.Settings.WifiPassword; }
         set
         {
            // Update the active users Wifi Password to the value provided
            AppCore.ActiveUser.Settings.WifiPassword = value;
            OnPropertyChanged(nameof(WifiPassword));

            // Recalculate results
            Recalculate();

            // Start timer to save user (no point in saving user every time a character changes)
            if (!_saveUserTimer.Enabled) { _saveUserTimer.Enabled = true; }
         }
      }
      public String WifiPasswordHint => Resources.HintWifiPassword;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Event Handlers
      //---------------------------------------------------------------------------------------------------
      private void SaveUserTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         // Simply save user settings and stop timer
         AppCore.SaveUserSettings();
         // The timer is turned off after saving because it auto-resets; the next edit turns it on
         // again. Elapsed runs on a thread-pool thread.
         _saveUserTimer.Enabled = false;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      private void Recalculate()
      {
         // Figure out if we can proceed
         CriteriaMet = !string.IsNullOrWhiteSpace(WifiPassword) && WifiPassword.Length >= 8;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public WifiPasswordModel(String nextButtonText) : base(nextButtonText)
      {
         // Hook into events we're interested in
         _saveUserTimer.Elapsed += SaveUserTimer_Elapsed;

         // Set defaults
         Recalculate();
      }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
