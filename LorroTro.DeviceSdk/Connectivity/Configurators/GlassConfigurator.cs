/*
 * Configures a Glass device over UDP after a rescan of its address confirms that the same MAC
 * still answers. If cloud host and port are both set, it sends a ConfigureHostPort frame, waits
 * for a matching Status reply, then pauses ten seconds. If an SSID and password are set, it pauses
 * five seconds and sends a SetNetwork frame without waiting for a reply. Each step gets three
 * attempts on one shared UdpClient, and every frame uses serial 0.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Discovery.Scanners;
using LorroTro.DeviceSdk.Networking;
using System.Text;

namespace LorroTro.DeviceSdk.Connectivity.Configurators
{
    public class GlassConfigurator : IDeviceConfigurator
    {
        private ScannedGlassDevice _glassDevice;

        public string Name => "Glass";

        public GlassConfigurator(ScannedGlassDevice device)
        {
            _glassDevice = device;
        }

        public async Task ConfigureAsync(ConfiguratorContext ctx, CancellationToken cancellationToken = default)
        {
            Exception exception = null;

            // Ensure our device is still present
            var scannerConfig = new ScannerConfiguration();
            scannerConfig.Addresses = new[] { _glassDevice.RemoteEndPoint.Address };
            scannerConfig.Scanners = new IDeviceScanner[] { new GlassScanner() };
            // The rescan is limited to this device's address and the Glass scanner, so a device
            // answering at another address cannot satisfy it.
            Scanner rescanner = new Scanner(scannerConfig);

            try
            {
                var resultDevice = await rescanner.ScanSingleAsync(TimeSpan.FromSeconds(10)).ConfigureAwait(false);

                if (resultDevice.MacAddress.ToString() != _glassDevice.MacAddress.ToString())
                    throw new Exception("Device MAC mismatch");
            }
            catch (Exception x)
            {
                // Any failure here, including a scan timeout or the MAC mismatch above, is raised
                // as one wrapped exception with the cause as its inner exception.
                throw new Exception("Failed to reach device to begin configuration", x);
            }

            byte serial = 0;
            using UdpClient client = new UdpClient();
            client.Client.ReceiveTimeout = 5000;
            client.Client.SendTimeout = 5000;

            if (ctx.Configuration.CloudHost != null && ctx.Configuration.CloudPort != null)
            {
                // Configure host / port
                byte[] hostBytes = Encoding.ASCII.GetBytes(ctx.Configuration.CloudHost);
                // Payload layout: port low byte, port high byte, the fixed length byte 15, then
                // the host bytes. A shorter host leaves zero padding. A host longer than 15 bytes
                // overruns the 18-byte buffer, so BlockCopy throws.
                byte[] updateIpPortBytes = new byte[18];
                // For example, port 8080 (0x1F90) gives byte 0 = 0x90 and byte 1 = 0x1F.
                updateIpPortBytes[0] = (byte)(ctx.Configuration.CloudPort & 0xFF);
                updateIpPortBytes[1] = (byte)((ctx.Configuration.CloudPort >> 8) & 0xFF);
                updateIpPortBytes[2] = 15; // host length
                Buffer.BlockCopy(hostBytes, 0, updateIpPortBytes, 3, hostBytes.Length);

                var updateIpPortPacket = new GlassCommandFrame(GlassCommand.ConfigureHostPort, updateIpPortBytes, serial);
                updateIpPortBytes = updateIpPortPacket.Encode();

                // The counter lives outside the loop so the check after the loop can tell a break
                // from three used-up attempts.
                int updateAttempts = 0;
                for (updateAttempts = 0; updateAttempts < 3; updateAttempts++)
                {
                    try
                    {
                        await client.SendAsync(updateIpPortBytes, updateIpPortBytes.Length, _glassDevice.RemoteEndPoint).ConfigureAwait(false);
                    }
                    catch (Exception x)
                    {
                        exception = x;
                        // A failed send records the error, waits 1.5 s and uses up the attempt
                        // without listening for a reply.
                        await Task.Delay(1500, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    exception = null;

                    // The exception filter treats timeouts and receive errors as a used attempt,
                    // but lets the exception through once the caller has cancelled.
                    try
                    {
                        // Linking to the caller's token lets cancellation end the wait early, and
                        // CancelAfter caps the wait at the 5000 ms receive timeout.
                        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                        cts.CancelAfter(client.Client.ReceiveTimeout);
                        var response = await client.ReceiveAsync(cts.Token).ConfigureAwait(false);

                        // Success needs a Status frame (first byte 0x06) whose second byte echoes
                        // ConfigureHostPort (0xC1). Any other reply starts the next attempt.
                        if (response.Buffer.Length > 0 && response.Buffer[0] == (byte)GlassFrameType.Status
                            && response.Buffer[1] == (byte)GlassCommand.ConfigureHostPort)
                            break;
                    }
                    catch (Exception) when (!cancellationToken.IsCancellationRequested) { }
                }

                if (updateAttempts >= 3)
                    throw new Exception("Failed to update the server configuration");

                // delay an inconvenient amount of time or the device-reboot will corrupt the next packet
                await Task.Delay(10000, cancellationToken).ConfigureAwait(false);
            }

            if (ctx.Configuration.WiFi != null &&
                ctx.Configuration.WiFi.SSID != null &&
                ctx.Configuration.WiFi.Password != null)
            {
                // The switch below has no code for Auto, so an explicit mode is required.
                if (ctx.Configuration.WiFi.EncryptionMode == WifiEncryptionMode.Auto)
                    throw new InvalidOperationException("Invalid configuration, requires WiFi information and encryption mode");
                
                // delay an inconvenient amount of time or the device-reboot will corrupt the next packet
                await Task.Delay(5000, cancellationToken).ConfigureAwait(false);

                byte[] ssid     = Encoding.ASCII.GetBytes(ctx.Configuration.WiFi.SSID);
                byte[] password = Encoding.ASCII.GetBytes(ctx.Configuration.WiFi.Password);

                // Payload: 1, mode code, SSID length, SSID bytes, password length, password bytes.
                // For SSID "home" and password "secret12" that is 4 + 4 + 8 = 16 bytes.
                byte[] setNetwork = new byte[4 + ssid.Length + password.Length];
                setNetwork[0] = 1;

                switch (ctx.Configuration.WiFi.EncryptionMode)
                {
                    case WifiEncryptionMode.Open:
                        setNetwork[1] = 0;
                        break;

                    case WifiEncryptionMode.WEP:
                        setNetwork[1] = 1;
                        break;

                    case WifiEncryptionMode.WPA:
                        setNetwork[1] = 2;
                        break;
                }

                // Each length fits in one byte because of the 255-character limit in
                // WiFiConfiguration.
                setNetwork[2] = (byte)ssid.Length;
                Buffer.BlockCopy(ssid, 0, setNetwork, 3, ssid.Length);

                setNetwork[3 + ssid.Length] = (byte)password.Length;
                Buffer.BlockCopy(password, 0, setNetwork, 4 + ssid.Length, password.Length);

                var setNetworkPacket = new GlassCommandFrame(GlassCommand.SetNetwork, setNetwork, serial);
                var setNetworkBytes = setNetworkPacket.Encode();

                // No reply is awaited here. The first send that succeeds ends the loop, and three
                // failed sends fail the configuration.
                int updateAttempts = 0;
                for (updateAttempts = 0; updateAttempts < 3; updateAttempts++)
                {
                    try
                    {
                        await client.SendAsync(setNetworkBytes, setNetworkBytes.Length, _glassDevice.RemoteEndPoint).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // A failed send waits ten seconds before the next attempt, and this wait
                        // honours cancellation.
                        await Task.Delay(10000, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    break;
                }

                if (updateAttempts >= 3)
                    throw new Exception("Failed to set the Wi-Fi network");
            }
        }
    }
}
