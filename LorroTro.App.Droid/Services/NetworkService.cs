/*
 * Runs Wi-Fi scans and turns their results into WifiItem arrays. ScanForNetworksAsync starts a
 * scan and returns a pending task, which is completed either by the scan-results broadcast through
 * WifiBroadcastReceiver_Received or with an empty array by a 15-second timer, whichever comes
 * first. Only one scan is pending at a time, held in a shared completion source that each path
 * clears after settling it.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using System;
using System.Timers;
using System.Threading.Tasks;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Services;
using LorroTro.App.Droid.Services;

namespace LorroTro.App.Droid.Services
{
    public class NetworkService : INetworkService
    {
        #region - - - - - - Fields - - - - - -

        private TaskCompletionSource<WifiItem[]> _scanForNetworksTaskCompletionSource;
        private readonly Timer _scanForNetworksCountDownTimer = new Timer(TimeSpan.FromSeconds(15).TotalMilliseconds);

        #endregion

        #region - - - - - - Constructors - - - - - -

        public NetworkService()
        {
            Android.App.Application.Context.RegisterReceiver(WifiBroadcastReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
            _scanForNetworksCountDownTimer.Elapsed += ScanForNetworksCountDownTimer_Elapsed;
            WifiBroadcastReceiver.Received += WifiBroadcastReceiver_Received;
        }

        #endregion

        #region - - - - - - Methods - - - - - -

        #region - - Static - -

        #endregion

        #region - - Instance - -

        private void ScanForNetworksCountDownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Both completion paths use TrySetResult because the timer runs on a pool thread and
            // may race the broadcast; whichever comes second does nothing.
            _scanForNetworksTaskCompletionSource?.TrySetResult(Array.Empty<WifiItem>());
            _scanForNetworksTaskCompletionSource = null;
            _scanForNetworksCountDownTimer.Enabled = false;
        }

        private void WifiBroadcastReceiver_Received(object sender, EventArgs e)
        {
            var results = new System.Collections.Generic.List<WifiItem>();
            // Without fine-location permission the scan results are not read, so the task gets an
            // empty array.
            if (PermissionsService.AccessFineLocationGranted)
            {
                foreach (var hotspot in WifiManager.ScanResults)
                {
                    // Frequency in MHz is reduced to a band: 2437 gives the text 2437, which
                    // starts with 24, so 24; 5180 gives 5, as does any value not starting with 24.
                    results.Add(new WifiItem
                    {
                        BSSID = hotspot.Bssid,
                        Frequency = hotspot.Frequency.ToString().StartsWith("24") ? 24 : 5,
                        RSSI = hotspot.Level,
                        SSID = hotspot.Ssid,
                    });
                }
            }

            _scanForNetworksTaskCompletionSource?.TrySetResult(results.ToArray());
            _scanForNetworksTaskCompletionSource = null;
            _scanForNetworksCountDownTimer.Enabled = false;
        }

        public Task<WifiItem[]> ScanForNetworksAsync()
        {
            // A scan still pending is settled with an empty array so its caller does not wait
            // forever.
            if (_scanForNetworksTaskCompletionSource != null)
                _scanForNetworksTaskCompletionSource.TrySetResult(Array.Empty<WifiItem>());

            if (PermissionsService.AccessFineLocationGranted)
                WifiManager.StartScan();

            _scanForNetworksTaskCompletionSource = new TaskCompletionSource<WifiItem[]>();
            // Switched off first so a timer still running for the previous scan restarts its full 15 s.
            _scanForNetworksCountDownTimer.Enabled = false;
            _scanForNetworksCountDownTimer.Enabled = true;

            return _scanForNetworksTaskCompletionSource.Task;
        }

        #endregion

        #endregion

        #region - - - - - - Properties & Indexers - - - - - -

        #region - - Static - -

        #endregion

        #region - - Instance - -

        /// <summary>
        /// Resolved from the MvvmCross container on every access.
        /// </summary>
        public IPermissionsService PermissionsService => MvvmCross.Mvx.IoCProvider.Resolve<IPermissionsService>();

        /// <summary>
        /// SdkInt must be above O, not equal: API 28 gives 30 seconds, API 26 gives 10.
        /// </summary>
        public TimeSpan ScanInterval => TimeSpan.FromSeconds(Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.O ? 30 : 10);

        public WifiBroadcastReceiver WifiBroadcastReceiver { get; } = new WifiBroadcastReceiver();

        public WifiManager WifiManager => WifiManager.FromContext(Android.App.Application.Context);

        #endregion

        #endregion
    }
}
