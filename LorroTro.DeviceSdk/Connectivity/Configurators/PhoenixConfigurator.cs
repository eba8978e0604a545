/*
 * Sends Wi-Fi credentials to a Phoenix device over UDP and counts it as success when the device
 * stops answering at its current address. It first confirms by rescan that the same MAC still
 * answers. Then each of up to three attempts sends a setup packet, waits for a WiFiSetupResponse
 * with the same serial, pauses five seconds and rescans. A rescan that fails returns successfully.
 * A device that still answers, or any send, receive or decode failure, uses up the attempt.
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
    public class PhoenixConfigurator : IDeviceConfigurator
    {
        private ScannedPhoenixDevice _phoenixDevice;

        public string Name => "Phoenix";

        public PhoenixConfigurator(ScannedPhoenixDevice device)
        {
            _phoenixDevice = device;
        }

        public async Task ConfigureAsync(ConfiguratorContext ctx, CancellationToken cancellationToken = default)
        {
            // Both SSID and password are required, while the encryption mode is not checked on
            // this path.
            if ( ctx.Configuration.WiFi == null ||
                 ctx.Configuration.WiFi.SSID == null ||
                 ctx.Configuration.WiFi.Password == null)
                throw new InvalidOperationException("Invalid configuration, requires WiFi information");

            if(_phoenixDevice.Flags.HasFlag(PhoenixDeviceFlags.LocalProtocol))
                throw new NotSupportedException("Newer device SDK required to configure");

            // Ensure our device is still present
            var scannerConfig = new ScannerConfiguration();
            scannerConfig.Addresses = new[] { _phoenixDevice.RemoteEndPoint.Address };
            scannerConfig.Scanners = new IDeviceScanner[] { new PhoenixScanner() };
            // This scanner, bound to the device's address, is used again later to detect that the
            // device has left that address.
            Scanner scanner = new Scanner(scannerConfig);

            try
            {
                var resultDevice = await scanner.ScanSingleAsync(TimeSpan.FromSeconds(10));

                if (resultDevice.MacAddress.ToString() != _phoenixDevice.MacAddress.ToString())
                    throw new Exception("Device MAC mismatch");
            }
            catch (Exception x)
            {
                throw new Exception("Failed to reach device to begin configuration", x);
            }

            UdpClient client = new UdpClient();
            client.Client.ReceiveTimeout = 5000;
            client.Client.SendTimeout = 5000;

            var packet = new PhoenixWiFiSetupPacket(ctx.Configuration.WiFi.SSID, ctx.Configuration.WiFi.Password)
            {
                Serial = (ushort)ctx.Serial,
            };

            byte[] packetBytes = packet.Encode();
            
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    await client.SendAsync(packetBytes, packetBytes.Length, _phoenixDevice.RemoteEndPoint);
                }
                catch (Exception)
                {
                    // A failed send moves straight to the next attempt with no delay.
                    continue;
                }

                PhoenixPacket decodedPacket = null;

                try
                {
                    using var cts = new CancellationTokenSource(client.Client.ReceiveTimeout);
                    var message = await client.ReceiveAsync(cts.Token);

                    decodedPacket = PhoenixPacket.Decode(message.Buffer);

                    if (decodedPacket.Serial != packet.Serial)
                        continue;
                }
                catch (Exception)
                {
                    continue;
                }

                if (!(decodedPacket is PhoenixWiFiSetupResponsePacket))
                    continue;

                try
                {
                    await Task.Delay(5000);
                    // Only a rescan that throws ends in success. If the device is still found,
                    // control falls through to another attempt.
                    await scanner.ScanSingleAsync(TimeSpan.FromSeconds(5));
                }
                catch(Exception)
                {
                    // The client is not declared with using, so it is disposed by hand on both
                    // exits.
                    client.Dispose();
                    return;
                }
            }

            client.Dispose();
            throw new TimeoutException("Failed to configure the device, exhausted retries");
        }
    }
}
