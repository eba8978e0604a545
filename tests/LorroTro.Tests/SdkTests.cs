/*
 * Runs the device SDK's scan, onboard, configure and decode jobs directly against simulated plugs,
 * with no app around them. Each plug listens on its own 127.0.8.n address, and the `Scanner`
 * helper probes only the addresses of the plugs it is given, so plugs in other tests are not
 * found. Each test disposes its plugs through `using`. The silent plug subclasses answer only the
 * requests a scan needs and drop the rest, so configure and onboard calls can be checked to time
 * out instead of hanging.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using LorroTro.DeviceSdk;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Connectivity;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Discovery.Scanners;
using LorroTro.DeviceSdk.Networking;
using LorroTro.DeviceSdk.Onboarding;
using PlugSimulator;
using Xunit;

namespace LorroTro.Tests
{
    /// <summary>
    /// The device SDK's jobs against simulated plugs, each test on its own loopback addresses.
    /// </summary>
    public class SdkTests
    {
        internal static IPAddress Loopback(int n) => IPAddress.Parse("127.0.8." + n);

        /// <summary>
        /// The scanner uses all three protocol scanners. A null filter keeps every plug found,
        /// while a MAC address keeps only that plug.
        /// </summary>
        internal static Scanner Scanner(PhysicalAddress filter, params SimulatedPlug[] plugs) =>
            new Scanner(new ScannerConfiguration
            {
                Addresses = plugs.Select(p => p.Address).ToArray(),
                Scanners = new IDeviceScanner[] { new PhoenixScanner(), new LegacyScanner(), new GlassScanner() },
                FilterMacAddress = filter
            });

        [Fact(Timeout = 30000)]
        public async Task ScanFindsAPlugOfEachGeneration()
        {
            using var phoenix = new PhoenixPlug(Loopback(1));
            using var legacy = new LegacyPlug(Loopback(2));
            using var glass = new GlassPlug(Loopback(3));
            var scanner = Scanner(null, phoenix, legacy, glass);
            // Results are read after the scan period ends.
            await scanner.ScanAsync(TimeSpan.FromMilliseconds(2500));
            // Both sides are "type mac" strings sorted, so the order in which the plugs answer
            // does not matter.
            Assert.Equal(new SimulatedPlug[] { phoenix, legacy, glass }.Select(p => p.Type + " " + p.MacAddress).OrderBy(s => s),
                scanner.Results.Select(d => d.Type + " " + d.MacAddress).OrderBy(s => s));
        }

        [Fact(Timeout = 30000)]
        public async Task MacFilterFindsOnlyThePlugAskedFor()
        {
            using var phoenix1 = new PhoenixPlug(Loopback(11));
            using var phoenix2 = new PhoenixPlug(Loopback(12));
            using var glass1 = new GlassPlug(Loopback(13));
            using var glass2 = new GlassPlug(Loopback(14));
            var wanted = new SimulatedPlug[] { phoenix2, glass1 };
            // One scanner per wanted plug, each seeing all four plugs but filtered to one MAC.
            // They run concurrently, so the filters must not leak into each other.
            var scanners = wanted.Select(w => Scanner(w.MacAddress, phoenix1, phoenix2, glass1, glass2)).ToArray();
            await Task.WhenAll(scanners.Select(s => s.ScanAsync(TimeSpan.FromMilliseconds(2500))));
            for (int i = 0; i < wanted.Length; i++)
                Assert.Equal(wanted[i].MacAddress, Assert.Single(scanners[i].Results).MacAddress);
        }

        [Fact(Timeout = 30000)]
        public async Task OnboardingANetworkedPhoenixPlugBringsItToCloud()
        {
            using var plug = new PhoenixPlug(Loopback(21)) { State = DeviceState.Networked };
            var device = await Scanner(null, plug).ScanSingleAsync(TimeSpan.FromSeconds(5));
            // A token of 48 characters is accepted; the next test shows that 47 is refused.
            await new Onboarder(new OnboarderConfiguration { Token = new string('t', 48) }).OnboardAsync(device);
            // A fresh scan reads the plug's state after onboarding.
            Assert.Equal(DeviceState.Cloud, (await Scanner(null, plug).ScanSingleAsync(TimeSpan.FromSeconds(5))).State);
        }

        [Fact(Timeout = 30000)]
        public async Task OnboardingRefusesATokenOfTheWrongLength()
        {
            using var plug = new PhoenixPlug(Loopback(22)) { State = DeviceState.Networked };
            var device = await Scanner(null, plug).ScanSingleAsync(TimeSpan.FromSeconds(5));
            await Assert.ThrowsAsync<ArgumentException>(() =>
                new Onboarder(new OnboarderConfiguration { Token = new string('t', 47) }).OnboardAsync(device));
            // After the refused token, the plug is still only networked.
            Assert.Equal(DeviceState.Networked, plug.State);
        }

        [Fact(Timeout = 30000)]
        public async Task OnboardClientLeavesOutPlugsAlreadyInTheCloud()
        {
            using var fresh = new PhoenixPlug(Loopback(31));
            using var onboarded = new PhoenixPlug(Loopback(32)) { State = DeviceState.Cloud };
            // The client probes only these two addresses and leaves out the plug already in the
            // cloud.
            var client = new OnboardClient { DefaultAddresses = new[] { fresh.Address, onboarded.Address } };
            var found = await client.ScanAsync(TimeSpan.FromMilliseconds(2500));
            Assert.Equal(fresh.MacAddress, Assert.Single(found).MacAddress);
        }

        [Fact]
        public void DecodeDropsDatagramsOfAnotherProtocolOrCutShort()
        {
            // Legacy and Glass share port 50000, so each must refuse the other's datagrams.
            Assert.Null(LegacyPacket.Decode(new GlassCommandFrame(GlassCommand.BroadcastWLAN, new byte[0], 1).Encode()));
            // The Legacy configure packet also must not decode as a Glass frame.
            Assert.Null(GlassFrame.Decode(new LegacyConfigurePacket("", "", "cloud", 1681).Encode()));
            byte[] response = new PhoenixQueryResponsePacket { MacAddress = PhysicalAddress.None, FirmwareVersion = "1" }.Encode();
            // A Phoenix response one byte short must decode to null rather than to a partial
            // packet.
            Assert.Null(PhoenixPacket.Decode(response.Take(response.Length - 1).ToArray()));
        }
    }

    /// <summary>
    /// Configuring takes the SDK's fixed pauses (about 17 s for Glass), so it runs beside the others.
    /// </summary>
    public class SdkConfigureTests
    {
        [Fact(Timeout = 60000)]
        public async Task ConfiguringSetsTheWiFiOfEachGeneration()
        {
            // Addresses 41 to 43 keep these plugs apart from the other class's plugs while both
            // classes run.
            using var phoenix = new PhoenixPlug(SdkTests.Loopback(41));
            using var legacy = new LegacyPlug(SdkTests.Loopback(42));
            using var glass = new GlassPlug(SdkTests.Loopback(43));
            var plugs = new SimulatedPlug[] { phoenix, legacy, glass };
            var scanner = SdkTests.Scanner(null, plugs);
            await scanner.ScanAsync(TimeSpan.FromMilliseconds(2500));
            var configurator = new Configurator(new ConfiguratorConfiguration
            {
                WiFi = new WiFiConfiguration { SSID = "home", Password = "secret", EncryptionMode = WifiEncryptionMode.WPA },
                CloudHost = "127.0.0.1",
                CloudPort = 50001
            });
            // All three plugs are configured at once, so the Glass pauses set the time the test
            // takes.
            await Task.WhenAll(scanner.Results.Select(d => configurator.ConfigureAsync(d)));
            // Only a Glass device reports its server address and port, hence the rescan filtered
            // to it.
            var rescanned = (ScannedGlassDevice)await SdkTests.Scanner(glass.MacAddress, glass).ScanSingleAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("127.0.0.1:50001", rescanned.ServerAddress + ":" + rescanned.ServerPort);
            // Every plug must end on the "home" network and in the networked state.
            Assert.All(plugs, p => Assert.Equal("home " + DeviceState.Networked, p.SSID + " " + p.State));
        }

        // Plugs that answer a scan and nothing else, as a plug does when it stops replying.
        class SilentPhoenixPlug(IPAddress address) : PhoenixPlug(address)
        {
            /// <summary>
            /// Answers only the query-all packet, so the plug is found by a scan but ignores
            /// everything else.
            /// </summary>
            protected override byte[] Answer(byte[] r) => PhoenixPacket.Decode(r) is PhoenixQueryAllPacket ? base.Answer(r) : null;
        }

        class SilentLegacyPlug(IPAddress address) : LegacyPlug(address)
        {
            /// <summary>
            /// Answers only a configure packet with an empty SSID. The scan must use that packet,
            /// because this plug is still found, while a real Wi-Fi configure goes unanswered.
            /// </summary>
            protected override byte[] Answer(byte[] r) => LegacyPacket.Decode(r) is LegacyConfigurePacket { SSID: "" } ? base.Answer(r) : null;
        }

        class SilentGlassPlug(IPAddress address) : GlassPlug(address)
        {
            /// <summary>
            /// Answers only the Wi-Fi broadcast command; every other Glass command goes unanswered.
            /// </summary>
            protected override byte[] Answer(byte[] r) => GlassFrame.Decode(r) is GlassCommandFrame { Command: GlassCommand.BroadcastWLAN } ? base.Answer(r) : null;
        }

        [Fact(Timeout = 60000)]
        public async Task SetupOfAPlugThatStopsAnsweringFailsInsteadOfHanging()
        {
            using var phoenix = new SilentPhoenixPlug(SdkTests.Loopback(51));
            using var networked = new SilentPhoenixPlug(SdkTests.Loopback(52)) { State = DeviceState.Networked };
            using var legacy = new SilentLegacyPlug(SdkTests.Loopback(53));
            using var glass = new SilentGlassPlug(SdkTests.Loopback(54));
            var scanner = SdkTests.Scanner(null, phoenix, networked, legacy, glass);
            await scanner.ScanAsync(TimeSpan.FromMilliseconds(2500));
            // Finds a plug's scan result by its remote address; `Single` fails if the scan missed
            // the plug.
            IScannedDevice Device(SimulatedPlug p) => scanner.Results.Single(d => d.RemoteEndPoint.Address.Equals(p.Address));
            var configurator = new Configurator(new ConfiguratorConfiguration
            {
                WiFi = new WiFiConfiguration { SSID = "home", Password = "secret", EncryptionMode = WifiEncryptionMode.WPA },
                CloudHost = "127.0.0.1",
                CloudPort = 50001
            });
            // Each job must fail within the test's timeout. `ThrowsAnyAsync` also accepts
            // exceptions derived from `OperationCanceledException`, while `ThrowsAsync` needs the
            // exact type, so Glass must throw a plain `Exception` and the others
            // `TimeoutException`.
            await Task.WhenAll(
                Assert.ThrowsAnyAsync<OperationCanceledException>(() => Device(phoenix).IdentifyAsync(TimeSpan.FromSeconds(1))),
                Assert.ThrowsAsync<TimeoutException>(() => new Onboarder(new OnboarderConfiguration { Token = new string('t', 48) }).OnboardAsync(Device(networked))),
                Assert.ThrowsAsync<TimeoutException>(() => configurator.ConfigureAsync(Device(phoenix))),
                Assert.ThrowsAsync<TimeoutException>(() => configurator.ConfigureAsync(Device(legacy))),
                Assert.ThrowsAsync<Exception>(() => configurator.ConfigureAsync(Device(glass))));
        }
    }
}
