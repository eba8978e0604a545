/*
 * Connects the phone to a chosen Wi-Fi network and then checks that the link works.
 * ConnectToWifiAsync picks a path by Android version: below Q it adds a WifiConfiguration and
 * retries joining it, from Q on it hands the work to NetworkConfig. VerifyConnectionAsync then
 * either pings the backend API or looks for a device on the local network, depending on whether
 * the target is a LorroTro device. RetryCount and RetryDelay, 5 and 5 seconds by default, pace
 * every retry loop here.
 */
using Android.App;
using Android.Net;
using Android.Net.Wifi;
using Android.Provider;
using Android.Telephony;
using Java.Net;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using LorroTro.Api;
using LorroTro.App.Core;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Services;
using LorroTro.App.Droid.Helper;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Discovery.Scanners;

namespace LorroTro.App.Droid.Services
{
    public class OnboardingService : IOnboardingService
    {
        #region - - - - - - Properties - - - - - -

        public string CurrentSSID
        {
            get
            {
                var connectionInfo = WifiManager.ConnectionInfo;
                var ssid = connectionInfo.SSID;
                // One double quote is stripped from each end, so a reported SSID of Home in quotes
                // becomes Home, matching the unquoted SSID held in WifiItem.
                if (ssid.StartsWith("\""))
                    ssid = ssid.Remove(0, 1);
                if (ssid.EndsWith("\""))
                    ssid = ssid.Remove(ssid.Length - 1, 1);

                return ssid;
            }
        }

        public bool IsMobileDataEnabled
        {
            get
            {
                // From Android O the telephony manager answers directly; older versions read the
                // global mobile_data setting, treating a missing value as enabled.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                    return TelephonyManager.DataEnabled;

                return Settings.Global.GetInt(Android.App.Application.Context.ContentResolver, "mobile_data", 1) == 1;
            }
        }

        public int RetryCount { get; set; } = 5;

        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(5);

        public TelephonyManager TelephonyManager => TelephonyManager.FromContext(Android.App.Application.Context);

        public WifiManager WifiManager => WifiManager.FromContext(Android.App.Application.Context);

        #endregion

        #region - - - - - - Methods - - - - - -

        public Task<bool> ConnectToWifiAsync(WifiItem wifiItem)
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q)
                return ConnectToWifiAsync28(wifiItem);

            return ConnectToWifiAsync29(wifiItem);
        }

        public Task<bool> VerifyConnectionAsync(bool isLorroTro)
        {
            if (isLorroTro)
                return VerifyConnectionToLorroTroAsync();
            else
                return VerifyConnectionToInternetAsync();
        }

        private async Task<bool> ConnectToWifiAsync28(WifiItem wifiItem)
        {
            // WifiConfiguration expects SSID and pre-shared key wrapped in double quotes; a blank
            // password configures an open network instead.
            var wifiConfig = new WifiConfiguration()
            {
                Ssid = $"\"{wifiItem.SSID}\""
            };

            if (string.IsNullOrWhiteSpace(wifiItem.Password))
                wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.None);
            else
                wifiConfig.PreSharedKey = $"\"{wifiItem.Password}\"";

            WifiManager.AddNetwork(wifiConfig);

            for (var i = 0; i < RetryCount; i++)
            {
                if (CurrentSSID.Equals(wifiItem.SSID))
                    break; // We are already connected

                // The lookup compares against the quoted SSID, as stored in the configuration
                // added above.
                var configuredNetwork = WifiManager.ConfiguredNetworks.FirstOrDefault(c => c.Ssid.Equals(wifiConfig.Ssid));
                if (configuredNetwork != null)
                {
                    WifiManager.Disconnect();
                    // Passing true to EnableNetwork disables the other configured networks so the
                    // system joins this one.
                    WifiManager.EnableNetwork(configuredNetwork.NetworkId, true);
                    WifiManager.Reconnect();
                }

                // The delay also follows the last attempt, so with the defaults an unsuccessful
                // run lasts about 25 seconds before the final check.
                await Task.Delay(RetryDelay).ConfigureAwait(false);
            }

            return CurrentSSID.Equals(wifiItem.SSID);
        }

        private async Task<bool> ConnectToWifiAsync29(WifiItem wifiItem)
        {
            try
            {
                var networkConfig = new NetworkConfig(this, wifiItem);
                return await networkConfig.ConnectAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                await Task.Delay(RetryDelay).ConfigureAwait(false);
                return false;
            }
        }

        private async Task<bool> VerifyConnectionToInternetAsync()
        {
            for (var i = 0; i < RetryCount; i++)
            {
                // We'll ping multiple times to verify the internet connection is fully established
                var successes = 0;
                // A round passes only with five successful pings in a row; one failure waits
                // RetryDelay and starts a new round from zero, up to RetryCount rounds. For
                // example, three successes then a failure leave successes at 3, so that round is
                // lost.
                while (successes < 5)
                {
                    try
                    {
                        var pong = await AppCore.ApiClient.PingAsync().ConfigureAwait(false);
                        // The blank check comes first so a null reply is rejected before Equals is
                        // called on it.
                        if (string.IsNullOrWhiteSpace(pong) || !pong.Equals("pong"))
                            throw new Exception();
                    }
                    catch (Exception)
                    {
                        await Task.Delay(RetryDelay).ConfigureAwait(false);
                        break;
                    }

                    successes++;
                }

                if (successes == 5)
                    return true;
            }

            return false;
        }

        private async Task<bool> VerifyConnectionToLorroTroAsync()
        {
            // The BSSID is normalised by removing quotes and colons and upper-casing, so 54:e4:...
            // becomes 54E4...; a null BSSID becomes empty and takes the scanner branch.
            var bssid = WifiManager.ConnectionInfo.BSSID?.Replace("\"", string.Empty).Replace(":", string.Empty).ToUpper() ?? string.Empty;
            if (bssid.StartsWith("0025") || bssid.StartsWith("54E4"))
            {
                for (var i = 0; i < RetryCount; i++)
                {
                    // Ping multiple times for an extra guarantee
                    var successes = 0;
                    while (successes < 5)
                    {
                        PingReply reply;
                        try
                        {
                            using var pinger = new Ping();
                            // The same five-in-a-row rule as the internet check applies, here with
                            // ICMP pings to a fixed local address.
                            reply = await pinger.SendPingAsync(OnboardingUtil.IP_192_168_1_100).ConfigureAwait(false);

                            if (reply.Status != IPStatus.Success)
                                throw new Exception();
                        }
                        catch (Exception)
                        {
                            await Task.Delay(RetryDelay).ConfigureAwait(false);
                            break;
                        }

                        successes++;
                    }

                    if (successes == 5)
                        return true;
                }

                return false;
            }
            else
            {
                var scannerConfiguration = new ScannerConfiguration();
                // The scanner probes three local addresses with three scanner types and waits up
                // to 20 seconds for a single device; any exception counts as not connected.
                scannerConfiguration.Addresses = new[] { OnboardingUtil.IP_192_168_1_1, OnboardingUtil.IP_192_168_1_100, OnboardingUtil.IP_192_168_4_1 };
                scannerConfiguration.Scanners = new IDeviceScanner[] { new LegacyScanner(), new GlassScanner(), new PhoenixScanner() };

                var scanner = new Scanner(scannerConfiguration);
                try
                {
                    var deviceInfo = await scanner.ScanSingleAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false);
                    return deviceInfo != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion
    }
}
