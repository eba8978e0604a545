/*
 * Walks the user through a chain of setup steps. It starts at the MAC address step when requested
 * and otherwise at pairing mode, then goes to Wi-Fi SSID, Wi-Fi password and device information.
 * Each Next handler marks its step complete, appends the following step to Steps if it is not
 * already there, makes that step current and marks it incomplete. The device step sets CurrentStep
 * to null, and the next Next click then shows an alert. Dismissing that alert navigates to
 * ConfiguringDeviceViewModel with the collected MAC, SSIDs and password. The SSID steps read the
 * phone's current SSID: the home network must not be a device network, and the device network must
 * be one.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Models.iOSOnboarding;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Properties;
using LorroTro.App.Extended.DeviceFramework;

namespace LorroTro.App.Core.ViewModels.iOSOnboarding
{
    public class NewDeviceViewModel : PendingCriteriaViewModel<NewDeviceViewModel.NavigationParams>, ICloseViewModel
    {
        public bool CloseViewModel { get; set; }

        public class NavigationParams : PendingCriteriaViewModel<NewDeviceViewModel.NavigationParams>.NavigationParams
        {
            public WifiItem DeviceWifi { get; set; }
            public bool ShowMacAddressStep { get; set; }
        }

        /// <summary>
        /// The step models are created once and compared by reference in OnNextClick and in
        /// CurrentStep.
        /// </summary>
        public DeviceInformationModel DeviceInformationStep { get; } = new DeviceInformationModel(Resources.ActionImConnected);

        public EnablePairingModeModel EnablePairingModeStep { get; } = new EnablePairingModeModel(Resources.ActionNext);

        public MacAddressModel MacAddressStep { get; } = new MacAddressModel(Resources.ActionNext);

        public WifiPasswordModel WifiPasswordStep { get; } = new WifiPasswordModel(Resources.ActionNext);

        public WifiSsidModel WifiSsidStep { get; } = new WifiSsidModel(Resources.ActionImConnected);

        /// <summary>
        /// After a real change, the two SSID steps recompute CriteriaMet: it is true when the step
        /// is current or already holds a non-blank SSID. For example, leaving WifiSsid with the
        /// SSID "Home" keeps its CriteriaMet true, while DeviceInformationStep stays false until it
        /// becomes current.
        /// </summary>
        public override PendingCriteriaModel CurrentStep
        {
            get => base.CurrentStep;
            set
            {
                if (CurrentStep == value)
                    return;

                base.CurrentStep = value;

                DeviceInformationStep.CriteriaMet = CurrentStep == DeviceInformationStep || !string.IsNullOrWhiteSpace(DeviceInformationStep.DeviceSSID);
                WifiSsidStep.CriteriaMet = CurrentStep == WifiSsidStep || !string.IsNullOrWhiteSpace(WifiSsidStep.WifiSsid);
            }
        }

        /// <summary>
        /// A null step (before a step is chosen, or after all steps are done) shows the begin-setup
        /// label.
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                if (CurrentStep == null)
                    return Resources.ActionBeginSetup;

                return base.NextButtonText;
            }
        }

        public bool ShowMacAddressStep
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays on this step with an alert unless the phone is joined to a device network. On
        /// success, the SSID is stored and the current step is set to null, which ends the step
        /// chain.
        /// </summary>
        private void DeviceInformationStepNext_Click()
        {
            var currentSSID = OnboardingService.CurrentSSID;
            if (string.IsNullOrWhiteSpace(currentSSID) || !IsLorroTroDevice(currentSSID))
            {
                var alertConfig = new AlertConfig
                {
                    Title = Resources.TitleNotConnected,
                    Message = Resources.ErrorNotConnectedDevice,
                    OkButtonText = Resources.ActionClose
                };
                MessagingService.Alert(alertConfig);
                return;
            }

            DeviceInformationStep.DeviceSSID = currentSSID;
            DeviceInformationStep.IsStepComplete = true;

            CurrentStep = null;
        }

        private void EnablePairingModeStepNext_Click()
        {
            EnablePairingModeStep.IsStepComplete = true;

            // The Contains check keeps each step in Steps at most once, even if this handler runs
            // again.
            if (!Steps.Contains(WifiSsidStep))
            {
                Steps.Add(WifiSsidStep);
            }

            CurrentStep = WifiSsidStep;
            WifiSsidStep.IsStepComplete = false;
        }

        private void MacAddressStepNext_Click()
        {
            MacAddressStep.IsStepComplete = true;

            if (!Steps.Contains(EnablePairingModeStep))
            {
                Steps.Add(EnablePairingModeStep);
            }

            CurrentStep = EnablePairingModeStep;
            EnablePairingModeStep.IsStepComplete = false;
        }

        /// <summary>
        /// The base handler runs first. Dispatch then uses the reference of the current step, and
        /// at most one branch runs.
        /// </summary>
        public override void OnNextClick()
        {
            base.OnNextClick();

            if (CurrentStep == EnablePairingModeStep)
            {
                EnablePairingModeStepNext_Click();
                return;
            }

            if (CurrentStep == WifiSsidStep)
            {
                WifiSsidStepNext_Click();
                return;
            }

            if (CurrentStep == WifiPasswordStep)
            {
                WifiPasswordStepNext_Click();
                return;
            }

            if (CurrentStep == DeviceInformationStep)
            {
                DeviceInformationStepNext_Click();
                return;
            }

            if (CurrentStep == MacAddressStep)
            {
                MacAddressStepNext_Click();
                return;
            }

            if (CurrentStep == null)
            {
                //Can get here when all the config steps are complete
                var alertConfig = new AlertConfig
                {
                    Title = Resources.TitleJustASec,
                    Message = Resources.MessageWifiPrompts,
                    OkButtonText = Resources.ActionOk,
                    DismissedAction = () =>
                    {
                        // Built only when the alert is dismissed, so it reads the step values as
                        // they are at that moment. BSSID comes from MacAddressStep even when that
                        // step was not shown.
                        var programmaticStartArgs = new ConfiguringDeviceViewModel.NavigationParams
                        {
                            DeviceWifi = new WifiItem
                            {
                                BSSID = MacAddressStep.MacAddress,
                                SSID = DeviceInformationStep.DeviceSSID
                            },
                            StartImmediately = true,
                            UserWifi = new WifiItem
                            {
                                Password = WifiPasswordStep.WifiPassword,
                                SSID = WifiSsidStep.WifiSsid
                            }
                        };
                        NavigationService.Navigate<ConfiguringDeviceViewModel, ConfiguringDeviceViewModel.NavigationParams>(programmaticStartArgs);
                    }
                };
                MessagingService.Alert(alertConfig);
                return;
            }
        }

        private void WifiPasswordStepNext_Click()
        {
            WifiPasswordStep.IsStepComplete = true;

            if (!Steps.Contains(DeviceInformationStep))
            {
                Steps.Add(DeviceInformationStep);
            }

            CurrentStep = DeviceInformationStep;
            DeviceInformationStep.IsStepComplete = false;
        }

        /// <summary>
        /// A blank SSID and a device-network SSID are rejected with separate alerts. Only a
        /// non-device network is stored and moves the flow to the password step.
        /// </summary>
        private void WifiSsidStepNext_Click()
        {
            var currentSSID = OnboardingService.CurrentSSID;
            if (string.IsNullOrWhiteSpace(currentSSID))
            {
                var alertConfig = new AlertConfig
                {
                    Title = Resources.TitleNotConnected,
                    Message = Resources.ErrorNotConnected,
                    OkButtonText = Resources.ActionClose
                };
                MessagingService.Alert(alertConfig);
                return;
            }

            if (IsLorroTroDevice(currentSSID))
            {
                var alertConfig = new AlertConfig
                {
                    Title = Resources.TitleNotConnected,
                    Message = Resources.ErrorDontConnectToLorroTro,
                    OkButtonText = Resources.ActionClose
                };
                MessagingService.Alert(alertConfig);
                return;
            }

            WifiSsidStep.WifiSsid = currentSSID;
            WifiSsidStep.IsStepComplete = true;

            if (!Steps.Contains(WifiPasswordStep))
            {
                Steps.Add(WifiPasswordStep);
            }

            CurrentStep = WifiPasswordStep;
            WifiPasswordStep.IsStepComplete = false;
        }

        public override void Prepare()
        {
            base.Prepare();

            Title = Resources.TitleAddDevice;
        }

        /// <summary>
        /// A null parameter leaves ShowMacAddressStep false, so the flow starts at pairing mode.
        /// Exactly one step is added here, and the others are appended as the user advances.
        /// </summary>
        public override void Prepare(NavigationParams parameter)
        {
            if (parameter != null) { ShowMacAddressStep = parameter.ShowMacAddressStep; }

            if (ShowMacAddressStep)
            {
                Steps.Add(MacAddressStep);

                CurrentStep = MacAddressStep;

                return;
            }

            Steps.Add(EnablePairingModeStep);

            CurrentStep = EnablePairingModeStep;
        }

        /// <summary>
        /// Blank SSIDs are never device networks. Otherwise the SSID matches if it equals either
        /// legacy SSID exactly or matches any of the three DeviceSSID patterns.
        /// </summary>
        private bool IsLorroTroDevice(string ssid)
        {
            return !string.IsNullOrWhiteSpace(ssid) && (ssid.Equals(OnboardingUtil.LegacyFirstSSID) || ssid.Equals(OnboardingUtil.LegacySSID) || DeviceSSID.Home.Match(ssid).Success || DeviceSSID.LaundryLife.Match(ssid).Success || DeviceSSID.Glass.Match(ssid).Success);
        }
    }
}
