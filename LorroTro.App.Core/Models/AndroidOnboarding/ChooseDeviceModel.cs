/*
 * Holds the device-choice step of Android onboarding. Tapping the field runs Field_Click, which
 * opens ChooseWifiViewModel filtered to devices and passes it a callback. When a device is picked,
 * the callback sets Device; that raises a change for DeviceSsid and recomputes CriteriaMet. The
 * user may proceed once the chosen device has a non-blank Title.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Schema.AndroidOnboarding;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;

namespace LorroTro.App.Core.Models.AndroidOnboarding
{
   public class ChooseDeviceModel : PendingCriteriaModel
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
      public string ChooseDeviceHint => Properties.Resources.HintChooseDevice;

      private WifiModel _device;
      public WifiModel Device
      {
         get { return _device; }
         set
         {
            _device = value;
            // Only DeviceSsid is announced, not Device itself. DeviceSsid is derived from
            // Device.Title, so a null device gives a null SSID and CriteriaMet becomes false.
            OnPropertyChanged(nameof(DeviceSsid));
            Recalculate();
         }
      }
      public string DeviceSsid => Device?.Title;

      /// <summary>
      /// Each read builds a new MvxCommand that wraps Field_Click.
      /// </summary>
      public IMvxCommand FieldClickCommand => new MvxCommand(Field_Click);
      public String Hint => Properties.Resources.HintDevice;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      private void Field_Click()
      {
         var initParams = new ChooseWifiViewModel.NavigationParams()
         {
            Filter = SelectWifiFilter.Devices,
            WifiSelectedCallback = new Action<WifiModel>(device => { Device = device; })
         };

         // Navigate to view
         NavigationService.Navigate<ChooseWifiViewModel, ChooseWifiViewModel.NavigationParams>(initParams);
      }

      private void Recalculate()
      {
         // Figure out if we can proceed
         CriteriaMet = !String.IsNullOrWhiteSpace(DeviceSsid);
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public ChooseDeviceModel(String nextButtonText) : base(nextButtonText) { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
