using System.ComponentModel;
using System.Timers;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Models
{
   /// <summary>
   /// Text input row that edits the active user's variant blacklist setting and saves it after a
   /// short delay.
   /// </summary>
   public class VariantBlacklistModel : TextInputModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private readonly Timer _saveUserTimer = new Timer(2000);
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Event Handlers
      //---------------------------------------------------------------------------------------------------
      private void VariantBlacklistModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            // The setting is updated on every change, but saving waits for the timer. Values typed
            // during the 2000 ms window are picked up by the single save.
            case nameof(Result):
               // Update the result
               AppCore.ActiveUser.Settings.VariantBlacklist = Result;

               // Start timer to save the new value
               if (!_saveUserTimer.Enabled) { _saveUserTimer.Enabled = true; }
                  // A running timer is not restarted, so the save happens 2 s after the first
                  // change in a burst, not after the last one.
                  break;
         }
      }

      private void SaveUserTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         // Elapsed runs on a thread-pool thread, not the UI thread.
         // The timer auto-resets by default. Disabling it here makes it fire once per burst of
         // edits; it is disabled before the save, so an edit made during the save starts it again.
         _saveUserTimer.Enabled = false;
         AppCore.SaveUserSettings();
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public VariantBlacklistModel()
      {
         // Setup model variables
         EnterTextHint = Resources.HintEnterVariantBlacklist;
         Hint = Resources.HintVariantBlacklist;
         // Seeds the field from the stored setting before the handler is attached, so loading does
         // not trigger a save.
         Result = AppCore.ActiveUser.Settings.VariantBlacklist;
         InputType = InputType.Default;
         Icon = Schema.Icon.PowerOff;

         // Hook into events
         PropertyChanged += VariantBlacklistModel_PropertyChanged;
         _saveUserTimer.Elapsed += SaveUserTimer_Elapsed;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
