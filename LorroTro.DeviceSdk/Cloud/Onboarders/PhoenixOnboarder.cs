/*
 * Onboards a Phoenix device by sending it a cloud-onboard packet over UDP and waiting for a reply
 * that carries the same serial. The packet is built from the token. Up to three attempts are made.
 * A failed send waits three seconds first, while a receive that times out, fails to decode or has
 * another serial just uses up the attempt. The first reply with a matching serial decides the
 * outcome.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Cloud.Onboarders
{
    public class PhoenixOnboarder : IDeviceOnboarder
    {
        ScannedPhoenixDevice _phoenixDevice;

        public string Name => "Phoenix";

        public PhoenixOnboarder(ScannedPhoenixDevice device)
        {
            _phoenixDevice = device;
        }

        public async Task OnboardAsync(OnboarderContext ctx)
        {
            // The token must encode to exactly 48 ASCII bytes, and a null token makes GetByteCount
            // throw.
            if (Encoding.ASCII.GetByteCount(ctx.Configuration.Token) != 48)
                throw new ArgumentException("The token length is invalid", nameof(OnboarderConfiguration.Token));

            // Devices flagged LocalProtocol are refused before any packet is sent.
            if (_phoenixDevice.Flags.HasFlag(PhoenixDeviceFlags.LocalProtocol))
                throw new NotSupportedException("Newer device SDK required to configure");

            var packet = new PhoenixCloudOnboardPacket(ctx.Configuration.Token);

            byte[] packetBytes = packet.Encode();

            using UdpClient client = new UdpClient();
            client.Client.ReceiveTimeout = 5000;
            client.Client.SendTimeout    = 5000;

            for (int i = 0; i < 3; i++)
            {
                try
                {
                    await client.SendAsync(packetBytes, packetBytes.Length, _phoenixDevice.RemoteEndPoint);
                }
                catch(Exception)
                {
                    await Task.Delay(TimeSpan.FromSeconds(3));
                    continue;
                }

                PhoenixPacket decodedPacket = null;

                try
                {
                    // The socket's 5000 ms receive timeout is reused as the cancellation delay, so
                    // each wait for a reply lasts at most five seconds.
                    using var cts = new CancellationTokenSource(client.Client.ReceiveTimeout);
                    var message = await client.ReceiveAsync(cts.Token);

                    decodedPacket = PhoenixPacket.Decode(message.Buffer);

                    if (decodedPacket.Serial != packet.Serial)
                        continue;
                }
                catch(Exception)
                {
                    continue;
                }

                // A reply with the right serial but the wrong packet type ends onboarding with an
                // error instead of another attempt.
                if (!(decodedPacket is PhoenixCloudOnboardResponsePacket))
                    throw new System.IO.InvalidDataException("Invalid response from device");

                return;
            }

            // Reached after three attempts without a matching reply.
            throw new TimeoutException("Failed to onboard the device, exhausted retries");
        }
    }
}
