/*
 * Checks that the Wi-Fi SSID and password are set, confirms with a rescan that the device still
 * answers at its last address, then sends one configure packet over UDP in up to three attempts.
 * For types other than Legacy1 and Legacy2, each attempt waits for a reply carrying the packet's
 * serial and then sends a confirmation. The first attempt that completes returns. Three failed
 * attempts end in a TimeoutException.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Discovery.Scanners;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Connectivity.Configurators
{
    /// <summary>
    /// Configures Legacy devices with one packet that carries Wi-Fi and cloud settings. Legacy1 and
    /// Legacy2 skip the presence check and the reply handshake.
    /// </summary>
    public class LegacyConfigurator : IDeviceConfigurator
    {
        private ScannedLegacyDevice _legacyDevice;

        public string Name => "Legacy";

        public LegacyConfigurator(ScannedLegacyDevice device)
        {
            _legacyDevice = device;
        }

        public async Task ConfigureAsync(ConfiguratorContext ctx, CancellationToken cancellationToken = default)
        {
            // Only the SSID and password are checked, because the cloud host and port get defaults
            // when the packet is built.
            if (ctx.Configuration.WiFi == null ||
                ctx.Configuration.WiFi.SSID == null ||
                ctx.Configuration.WiFi.Password == null)
                throw new InvalidOperationException("Invalid configuration, requires WiFi information");

            if (_legacyDevice.Type != DeviceType.Legacy1 && _legacyDevice.Type != DeviceType.Legacy2)
            {
                // Ensure our device is still present
                var scannerConfig = new ScannerConfiguration();
                // The rescan probes only the last known address. The MAC is compared by its string
                // form, so a different device now holding that address fails the check.
                scannerConfig.Addresses = new[] { _legacyDevice.RemoteEndPoint.Address };
                scannerConfig.Scanners = new IDeviceScanner[] { new LegacyScanner() };
                Scanner rescanner = new Scanner(scannerConfig);

                try
                {
                    var resultDevice = await rescanner.ScanSingleAsync(TimeSpan.FromSeconds(10));

                    if (resultDevice.MacAddress.ToString() != _legacyDevice.MacAddress.ToString())
                        throw new Exception("Device MAC mismatch");
                }
                catch (Exception x)
                {
                    // A scan failure and a MAC mismatch both surface as this one wrapped error.
                    throw new Exception("Failed to reach device to begin configuration", x);
                }
            }

            // The client is disposed explicitly on both the success path and the exhausted-retry
            // path.
            UdpClient client = new UdpClient();
            client.Client.ReceiveTimeout = 5000;
            client.Client.SendTimeout = 5000;

            // A null host or port falls back to legacy-cloud.example and 1681, so the packet
            // always carries both values.
            var packet = new LegacyConfigurePacket(
                ctx.Configuration.WiFi.SSID,
                ctx.Configuration.WiFi.Password,
                ctx.Configuration.CloudHost ?? "legacy-cloud.example",
                ctx.Configuration.CloudPort ?? 1681
            );

            byte[] packetBytes = packet.Encode();

            // A failed send spends an attempt at once, with no delay before the next one.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    await client.SendAsync(packetBytes, packetBytes.Length, _legacyDevice.RemoteEndPoint);
                }
                catch (Exception)
                {
                    continue;
                }

                // Only types other than Legacy1 and Legacy2 expect a response matching the serial
                // and a confirmation.
                if (_legacyDevice.Type != DeviceType.Legacy1 && _legacyDevice.Type != DeviceType.Legacy2)
                {
                    LegacyPacket decodedPacket = null;

                    try
                    {
                        // The token limits each wait to the 5000 ms set as ReceiveTimeout.
                        using var cts = new CancellationTokenSource(client.Client.ReceiveTimeout);
                        var message = await client.ReceiveAsync(cts.Token);

                        decodedPacket = LegacyPacket.Decode(message.Buffer);

                        // A reply with another serial spends the attempt. The packet is sent again
                        // rather than the client listening a second time.
                        if (decodedPacket.Serial != packet.Serial)
                            continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // A reply with a matching serial but the wrong type also spends the attempt,
                    // and the loop retries.
                    if (!(decodedPacket is LegacyConfigureResponsePacket))
                        continue;

                    try
                    {
                        // Send confirmation
                        var confirm = new LegacyConfigureConfirmPacket();
                        var confirmBytes = confirm.Encode();
                        // If the confirmation fails to send, the whole configure packet is resent
                        // on the next attempt.
                        await client.SendAsync(confirmBytes, confirmBytes.Length, _legacyDevice.RemoteEndPoint);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                // Reached once the send (and for other types the handshake) has succeeded.
                client.Dispose();
                return;
            }

            client.Dispose();
            throw new TimeoutException("Failed to configure the device, exhausted retries");
        }
    }
}
