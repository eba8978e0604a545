// Stand-in for the world around the Android phone: its Wi-Fi (LorroTro.App.Droid's NetworkService and OnboardingService), the simulated plugs and the cloud's mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using LorroTro.Api.Cloud;
using LorroTro.App.Core;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Services;
using LorroTro.DeviceSdk;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Discovery.Scanners;
using PlugSimulator;

namespace LorroTro.ConsoleHost
{
    /// <summary>
    /// The home Wi-Fi, the plugs (each on its own loopback address) and the cloud. A plug in
    /// pairing mode opens an access point named as OnboardingUtil recognises; joining it points
    /// the onboarding addresses at that plug, joining the home network points them at the plugs
    /// that have joined it.
    /// </summary>
    public class World : IDisposable
    {
        /// <summary>The home network the phone is on at start.</summary>
        public const string HomeSSID = "Home-WiFi";

        private readonly List<SimulatedPlug> _plugs = new List<SimulatedPlug>();

        /// <summary>Uses a cloud keeping its state in <paramref name="folder"/>, or a fresh in-memory one when null.</summary>
        public World(string folder)
        {
            LorroTroCloud.Current = new LorroTroCloud(folder == null ? null : Path.Combine(folder, "cloud.json"));
            Network = new WifiService(this);
            Onboarding = Network;
            Join(HomeSSID);
        }

        /// <summary>The Wi-Fi scan the app asks for.</summary>
        public WifiService Network { get; }

        /// <summary>The Wi-Fi connection the app asks for.</summary>
        public WifiService Onboarding { get; }

        /// <summary>The SSID the phone is connected to.</summary>
        public string CurrentSSID { get; private set; }

        /// <summary>The simulated plugs.</summary>
        public IReadOnlyList<SimulatedPlug> Plugs { get { lock (_plugs) return _plugs.ToArray(); } }

        /// <summary>Adds a plug of <paramref name="generation"/> (phoenix, legacy, glass) in pairing mode.</summary>
        public SimulatedPlug AddPlug(string generation)
        {
            lock (_plugs)
            {
                SimulatedPlug plug = null;
                var address = IPAddress.Loopback;
                // Another phone on this machine may hold an address already: the next free one is taken.
                for (var n = 10 + _plugs.Count; plug == null; n++)
                {
                    // A plug's MAC follows its address: one the cloud has registered belongs to an onboarded plug.
                    if (LorroTroCloud.Current.HasDevice($"02007F0000{n:X2}"))
                        continue;
                    address = new IPAddress(new byte[] { 127, 0, 0, (byte)n });
                    try
                    {
                        // An address is taken while a plug of either port answers there: both are tried first.
                        foreach (var port in new[] { 8780, 50000 })
                            new System.Net.Sockets.UdpClient(new IPEndPoint(address, port)).Dispose();
                        plug = generation?.ToLowerInvariant() switch
                        {
                            "phoenix" => new PhoenixPlug(address),
                            "legacy" => new LegacyPlug(address),
                            "glass" => new GlassPlug(address),
                            _ => throw new ArgumentException("plug phoenix|legacy|glass"),
                        };
                    }
                    catch (System.Net.Sockets.SocketException) when (n < 250)
                    {
                    }
                }
                _plugs.Add(plug);
                Phone.Print($"(plug {plug.GetType().Name} {plug.MacAddress} at {address}, access point {AccessPoint(plug).SSID})");
                return plug;
            }
        }

        /// <summary>The access point a plug in pairing mode opens: its SSID by generation, its MAC as BSSID.</summary>
        public static WifiItem AccessPoint(SimulatedPlug plug)
        {
            var mac = plug.MacAddress.ToString();
            return new WifiItem
            {
                SSID = plug switch
                {
                    PhoenixPlug _ => "LORROTRO-HOME-" + mac.Substring(8),
                    GlassPlug _ => "LORROTRO" + mac.Substring(6),
                    _ => OnboardingUtil.LegacySSID,
                },
                BSSID = string.Join(":", Enumerable.Range(0, 6).Select(i => mac.Substring(i * 2, 2))),
                Frequency = 24,
                RSSI = -60,
            };
        }

        /// <summary>The networks a scan finds now: home and the access point of each plug in pairing mode.</summary>
        public WifiItem[] Networks()
            => new[] { new WifiItem { SSID = HomeSSID, BSSID = "02:48:4f:4d:45:01", Frequency = 24, RSSI = -45 } }
                .Concat(Plugs.Where(p => p.State == DeviceState.None).Select(AccessPoint)).ToArray();

        /// <summary>Joins <paramref name="ssid"/> if a scan finds it; the onboarding addresses follow.</summary>
        public bool Join(string ssid)
        {
            var plug = Plugs.FirstOrDefault(p => p.State == DeviceState.None && AccessPoint(p).SSID == ssid);
            if (ssid != HomeSSID && plug == null)
                return false;
            CurrentSSID = ssid;
            // On a plug's access point its fixed addresses reach that plug; at home the broadcast
            // reaches the plug that joined the network last.
            var device = plug?.Address ?? Plugs.LastOrDefault(p => p.State != DeviceState.None)?.Address ?? IPAddress.Loopback;
            OnboardingUtil.IP_192_168_1_1 = OnboardingUtil.IP_192_168_1_100 = OnboardingUtil.IP_192_168_4_1 = device;
            OnboardingUtil.Broadcast = device;
            Phone.Print($"[wifi] connected to {ssid}");
            return true;
        }

        /// <summary>Prints the cloud's mail, numbered.</summary>
        public void PrintOutbox()
        {
            var mails = LorroTroCloud.Current.Outbox;
            for (var i = 0; i < mails.Count; i++)
                Phone.Print($"  {i + 1}. {mails[i].Sent:HH:mm:ss} to {mails[i].To}: {mails[i].Subject} {mails[i].Code}{mails[i].Link}");
            if (mails.Count == 0)
                Phone.Print("  (no mail)");
        }

        /// <summary>The code in the latest mail that has one, or an empty string.</summary>
        public string LastCode() => LorroTroCloud.Current.Outbox.LastOrDefault(m => m.Code != null)?.Code ?? string.Empty;

        /// <summary>Opens magic link number <paramref name="number"/> of the outbox (default the last), as the mail app would.</summary>
        public void OpenLink(string number)
        {
            var links = LorroTroCloud.Current.Outbox.Where(m => m.Link != null).ToList();
            var mail = number == null ? links.LastOrDefault() : LorroTroCloud.Current.Outbox[int.Parse(number) - 1];
            Phone.Print(mail?.Link != null && LorroTroCloud.Current.OpenMagicLink(mail.Link) ? $"(opened {mail.Link})" : "(no such link, or it has expired)");
        }

        /// <summary>Switches the plugs off.</summary>
        public void Dispose()
        {
            foreach (var plug in Plugs)
                plug.Dispose();
        }

        /// <summary>The phone's Wi-Fi as INetworkService and IOnboardingService see it.</summary>
        public class WifiService : INetworkService, IOnboardingService
        {
            private readonly World _world;

            /// <summary>Serves <paramref name="world"/>.</summary>
            public WifiService(World world) => _world = world;

            /// <summary>10 s, as Droid's NetworkService below Android O; tests may shorten it.</summary>
            public TimeSpan ScanInterval { get; set; } = TimeSpan.FromSeconds(10);

            /// <summary>The connected network.</summary>
            public string CurrentSSID => _world.CurrentSSID;

            /// <summary>Mobile data is off.</summary>
            public bool IsMobileDataEnabled => false;

            /// <summary>As Droid's OnboardingService.</summary>
            public int RetryCount { get; set; } = 5;

            /// <summary>As Droid's OnboardingService.</summary>
            public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(5);

            /// <summary>A scan takes a second and finds <see cref="World.Networks"/>.</summary>
            public async Task<WifiItem[]> ScanForNetworksAsync()
            {
                await Task.Delay(1000).ConfigureAwait(false);
                return _world.Networks();
            }

            /// <summary>Joins the network if it is in range.</summary>
            public async Task<bool> ConnectToWifiAsync(WifiItem wifiItem)
            {
                await Task.Delay(500).ConfigureAwait(false);
                return _world.Join(wifiItem.SSID);
            }

            /// <summary>
            /// On a plug's network: a plug answers a scan of its addresses, as Droid's check does;
            /// otherwise: the cloud answers a ping.
            /// </summary>
            public async Task<bool> VerifyConnectionAsync(bool isLorroTro)
            {
                if (!isLorroTro)
                    return CurrentSSID == HomeSSID && await AppCore.ApiClient.PingAsync().ConfigureAwait(false) == "pong";
                var scanner = new Scanner(new ScannerConfiguration
                {
                    Addresses = new[] { OnboardingUtil.IP_192_168_1_1, OnboardingUtil.IP_192_168_1_100, OnboardingUtil.IP_192_168_4_1 },
                    Scanners = new IDeviceScanner[] { new LegacyScanner(), new GlassScanner(), new PhoenixScanner() },
                });
                try
                {
                    return await scanner.ScanSingleAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false) != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
