/*
 * Polls for nearby Wi-Fi on a one-second timer and keeps two live lists: devices recognized by
 * OnboardingUtil, and all other networks. Each tick counts CurrentSecond down. At zero the timer
 * stops, ScanBegun fires, the scan runs, the lists update in place, the countdown resets to
 * ScanInterval and ScanComplete fires. After each update, the first recognized device the user has
 * not declined gets a setup alert, which leads to the onboarding screen for the platform. Without
 * a registered INetworkService the timer never starts.
 */
using MvvmCross;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;
using LorroTro.App.Core.ViewModels.iOSOnboarding;
using LorroTro.App.Data;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Services
{
    public class NetworkServiceWrapper
    {
        /// <summary>
        /// Holds declined devices, matched by SSID and BSSID. It is locked because the alert's
        /// cancel action and the scan update may run on different threads.
        /// </summary>
        private readonly List<WifiItem> _lorroTroNetworkBlacklist = new List<WifiItem>();

        public event EventHandler ScanBegun;
        public event EventHandler ScanComplete;

        public int CurrentSecond { get; private set; }
        /// <summary>
        /// Resolved on every access, so it is null whenever no INetworkService is registered.
        /// </summary>
        public INetworkService NetworkService { get { Mvx.IoCProvider.TryResolve(out INetworkService networkService); return networkService; } }
        public IMessagingService MessagingService { get; } = Mvx.IoCProvider.Resolve<IMessagingService>();
        public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        public bool NotifyUserForDeviceFound { get; set; } = true;
        /// <summary>
        /// The scan interval is counted in these one-second ticks; it is not set on the timer
        /// itself.
        /// </summary>
        public Timer ScanCountdownTimer { get; } = new Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);
        public IList<WifiItem> WifiNetworks { get; } = new List<WifiItem>();
        public IList<WifiItem> LorroTroNetworks { get; } = new List<WifiItem>();

        public NetworkServiceWrapper()
        {
            if (NetworkService == null)
                return;

            ScanCountdownTimer.Elapsed += ScanTimer_Elapsed;
            ScanCountdownTimer.Enabled = true;
        }

        private async void ScanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (NetworkService == null)
                return;

            // CurrentSecond starts at 0, so the first tick makes it -1 and scans at once. With a
            // 10-second ScanInterval it resets to 10: ticks leaving 9 down to 1 return here, and
            // the tenth tick scans.
            if (--CurrentSecond > 0)
                return;

            // Stopping the timer keeps ticks from starting a second scan while this one is
            // awaited.
            ScanCountdownTimer.Enabled = false;
            ScanBegun?.Invoke(this, new EventArgs());

            try
            {
                var wifiItems = await NetworkService.ScanForNetworksAsync().ConfigureAwait(false);

                UpdateWifiItems(wifiItems);
            }
            catch (Exception)
            {
                // A failed scan, for example with Wi-Fi off or permission missing, keeps the last
                // results; the countdown below still restarts, so scanning goes on.
            }

            // The countdown restarts only after the scan, so the gap between scans is the interval
            // plus the scan time.
            CurrentSecond = (int)NetworkService.ScanInterval.TotalSeconds;
            
            ScanCountdownTimer.Enabled = true;
            ScanComplete?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Does nothing when NotifyUserForDeviceFound is false. "Not yet" blacklists the device so
        /// later scans skip it. "Setup" does not blacklist it, so the next scan can alert for it
        /// again.
        /// </summary>
        public void NotifyUserForFoundDevice(WifiItem wifiItem)
        {
            if (!NotifyUserForDeviceFound)
                return;

            var alertConfig = new AlertConfig
            {
                Title = string.Format(Resources.TitleDeviceFoundName, wifiItem.SSID),
                Message = string.Format(Resources.MessageDeviceFoundWifi, wifiItem.SSID),
                OkButtonText = Resources.ActionSetup,
                CancelButtonText = Resources.ActionNotYet,
                CancelButtonClickAction = () =>
                {
                    lock (_lorroTroNetworkBlacklist)
                        _lorroTroNetworkBlacklist.Add(wifiItem);
                }
            };

            alertConfig.OkButtonClickAction = () =>
            {
                // Any other platform leaves the OK action doing nothing.
                switch (DataCore.RuntimePlatform)
                {
                    case RuntimePlatform.Android:
                        NavigationService.Navigate<ViewModels.AndroidOnboarding.NewDeviceViewModel, ViewModels.AndroidOnboarding.NewDeviceViewModel.NavigationParams>(new ViewModels.AndroidOnboarding.NewDeviceViewModel.NavigationParams
                        {
                            DeviceWifi = wifiItem
                        });
                        break;
                    case RuntimePlatform.iOS:
                        NavigationService.Navigate<ViewModels.iOSOnboarding.NewDeviceViewModel, ViewModels.iOSOnboarding.NewDeviceViewModel.NavigationParams>(new ViewModels.iOSOnboarding.NewDeviceViewModel.NavigationParams
                        {
                            DeviceWifi = wifiItem
                        });
                        break;
                }
            };

            MessagingService.Alert(alertConfig);
        }

        /// <summary>
        /// Entries whose SSID is missing from the scan are removed first. Each scanned item then
        /// goes by SSID to the device list or the network list and is merged there.
        /// </summary>
        private void UpdateWifiItems(WifiItem[] wifiItems)
        {
            // ToArray copies the matches first, so removing items does not change the list being
            // enumerated.
            foreach (var wifiNetwork in WifiNetworks.Where(w => !wifiItems.Any(wi => wi.SSID.Equals(w.SSID))).ToArray()) WifiNetworks.Remove(wifiNetwork);
            foreach (var lorroTroNetwork in LorroTroNetworks.Where(w => !wifiItems.Any(wi => wi.SSID.Equals(w.SSID))).ToArray()) LorroTroNetworks.Remove(lorroTroNetwork);

            foreach (var wifiItem in wifiItems)
            {
                if (OnboardingUtil.IsLorroTroDevice(wifiItem.SSID))
                {
                    UpdateLorroTroDevice(wifiItem);
                }
                else
                {
                    UpdateWifiNetwork(wifiItem);
                }
            }

            // At most one alert per scan: the first listed device not declined under the same SSID
            // and BSSID.
            WifiItem notifyUserDevice;
            lock (_lorroTroNetworkBlacklist)
                notifyUserDevice = LorroTroNetworks.FirstOrDefault(w => !_lorroTroNetworkBlacklist.Any(wi => wi.SSID.Equals(w.SSID) && wi.BSSID.Equals(w.BSSID)));

            if (notifyUserDevice != null)
                NotifyUserForFoundDevice(notifyUserDevice);
        }

        /// <summary>
        /// Merges by SSID into the existing entry, so objects callers already hold keep updating.
        /// Example: two access points both named Home leave one entry, with the BSSID and RSSI of
        /// the later one in the scan.
        /// </summary>
        private void UpdateWifiNetwork(WifiItem wifiItem)
        {
            var updateWifiNetwork = WifiNetworks.FirstOrDefault(w => w.SSID.Equals(wifiItem.SSID));

            if (updateWifiNetwork == null)
            {
                updateWifiNetwork = new WifiItem();

                WifiNetworks.Add(updateWifiNetwork);
            }

            updateWifiNetwork.BSSID = wifiItem.BSSID;
            updateWifiNetwork.Frequency = wifiItem.Frequency;
            updateWifiNetwork.RSSI = wifiItem.RSSI;
            updateWifiNetwork.SSID = wifiItem.SSID;
        }

        /// <summary>
        /// Same merge for recognized devices. Because the blacklist also checks BSSID, a declined
        /// SSID that reappears with a new BSSID alerts again.
        /// </summary>
        private void UpdateLorroTroDevice(WifiItem wifiItem)
        {
            var updateLorroTroNetwork = LorroTroNetworks.FirstOrDefault(w => w.SSID.Equals(wifiItem.SSID));

            if (updateLorroTroNetwork == null)
            {
                updateLorroTroNetwork = new WifiItem();

                LorroTroNetworks.Add(updateLorroTroNetwork);
            }

            updateLorroTroNetwork.BSSID = wifiItem.BSSID;
            updateLorroTroNetwork.Frequency = wifiItem.Frequency;
            updateLorroTroNetwork.RSSI = wifiItem.RSSI;
            updateLorroTroNetwork.SSID = wifiItem.SSID;
        }
    }
}
