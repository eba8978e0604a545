/*
 * Collects the home Wi-Fi network and its password during Android onboarding. The network is
 * picked through ChooseWifiViewModel, whose callback sets Wifi. The password is read from and
 * written directly to AppCore.ActiveUser.Settings, and a two-second timer batches saves of those
 * settings. Both setters refresh the combined WifiInformation text and call Recalculate, which
 * sets CriteriaMet when an SSID is present and the password has at least 8 characters. The
 * constructor does not run Recalculate, so CriteriaMet is first computed when Wifi or WifiPassword
 * is set.
 */
using System;
using System.Timers;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema.AndroidOnboarding;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;

namespace LorroTro.App.Core.Models.AndroidOnboarding
{
   public class WifiInformationModel : PendingCriteriaModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private readonly Timer _saveUserTimer = new Timer(TimeSpan.FromSeconds(2).TotalMilliseconds);

      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

      public String EnterWifiInformationHint => Resources.HintEnterWifiInformation;

      private WifiModel _wifi;
      public WifiModel Wifi
      {
         get { return _wifi; }
         set
         {
            _wifi = value;
            OnPropertyChanged(nameof(WifiSsid));
            OnPropertyChanged(nameof(WifiInformation));
            Recalculate();
         }

      }

      public string WifiSsid => Wifi?.Title;

      public IMvxCommand WifiFieldClickCommand => new MvxCommand(Field_Click);
      /// <summary>
      /// Joins the SSID and password into one display line. When both are non-blank, a Wifi titled
      /// "Home" with password "abcdefgh" gives "Home, abcdefgh". When either is blank, the two are
      /// joined with no separator: only "Home" gives "Home", and two nulls give an empty string.
      /// </summary>
      public string WifiInformation
      {
         get
         {
            var isWifiSsidEmpty = String.IsNullOrWhiteSpace(WifiSsid);
            var isWifiPasswordEmpty = String.IsNullOrWhiteSpace(WifiPassword);

            if (isWifiSsidEmpty || isWifiPasswordEmpty)
            {
               return WifiSsid + WifiPassword;
            }
            else
            {
               return WifiSsid + ", " + WifiPassword;
            }

         }

      }
      /// <summary>
      /// Writes straight through to the active user's settings with no null or equality check.
      /// Every assignment therefore notifies, recalculates, and turns on the save timer if it is
      /// idle. A timer that is already running is left alone, so the save happens two seconds after
      /// the first edit of a burst, not the last.
      /// </summary>
      public String WifiPassword
      {
         get { return AppCore.ActiveUser.Settings.WifiPassword; }
         set
         {
            // Update the active users Wifi Password to the value provided
            AppCore.ActiveUser.Settings.WifiPassword = value;
            OnPropertyChanged(nameof(WifiPassword));
            OnPropertyChanged(nameof(WifiInformation));

            // Recalculate results
            Recalculate();

            // Start timer to save user (no point in saving user every time a character changes)
            if (!_saveUserTimer.Enabled) { _saveUserTimer.Enabled = true; }
         }
      }
      public String WifiPasswordHint => Resources.HintWifiPassword;
      public String WifiSsidHint => Resources.HintWifiNetwork;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      private void Field_Click()
      {
         var initParams = new ChooseWifiViewModel.NavigationParams()
         {
            Filter = SelectWifiFilter.Wifi,
            WifiSelectedCallback = new Action<WifiModel>(wifi => { Wifi = wifi; })
         };

         // Navigate to view
         NavigationService.Navigate<ChooseWifiViewModel, ChooseWifiViewModel.NavigationParams>(initParams);
      }

      private void SaveUserTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         // Simply save user settings and stop timer
         AppCore.SaveUserSettings();
         // Turning the timer off after the save stops it from auto-resetting, so it fires once per
         // burst. The next password edit turns it on again.
         _saveUserTimer.Enabled = false;
      }

      private void Recalculate()
      {
         // Figure out if we can proceed
         CriteriaMet = !String.IsNullOrWhiteSpace(WifiSsid) && !String.IsNullOrWhiteSpace(WifiPassword) && WifiPassword.Length >= 8;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public WifiInformationModel(String nextButtonText) : base(nextButtonText)
      {
         // Hook into events we're interested in
         _saveUserTimer.Elapsed += SaveUserTimer_Elapsed;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
