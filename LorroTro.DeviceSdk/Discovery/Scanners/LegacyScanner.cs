/*
 * Discovers legacy devices for one scan round. It sends a configure packet to each configured
 * address on UDP port 50000. It then collects configure response packets until the timeout and
 * reports each one through the callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Discovery.Scanners
{
    public class LegacyScanner : IDeviceScanner
    {
        /// <summary>
        /// Gets the readable name of the scanner
        /// </summary>
        public string Name => "Legacy";

        public async Task ScanAsync(ScannerContext ctx, TimeSpan timeout, ScannerDeviceCallback deviceCallback)
        {
            using UdpClient scanClient = new UdpClient();
            scanClient.EnableBroadcast = true;
            scanClient.Client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
            var timeoutWait = Task.Delay(timeout);
            // ctx is a struct passed by value, so this sets only the local copy; this scanner
            // ignores the scan's random serial and accepts only replies carrying serial 0.
            ctx.Serial = 0;
            var tasks = new List<Task>(ctx.Configuration.Addresses.Length);
            // The probe is a configure packet with two empty fields, a host and port 1681; the one
            // packet is encoded again for each address.
            LegacyPacket packet = new LegacyConfigurePacket("", "", "cloud-api.example", 1681);
            foreach (IPAddress ip in ctx.Configuration.Addresses)
            {
                byte[] data = packet.Encode();
                tasks.Add(scanClient.SendAsync(data, data.Length, new IPEndPoint(ip, 50000)));
            }
            // Unlike the glass scanner, listening starts right after the sends complete.
            await Task.WhenAll(tasks);

            Task<UdpReceiveResult> receiveTask = scanClient.ReceiveAsync();
            Task firstTask = null;
            while ((firstTask = await Task.WhenAny(timeoutWait, receiveTask)) != timeoutWait)
            {
                UdpReceiveResult result;
                LegacyPacket responsePacket = null;
                try
                {
                    result = ((Task<UdpReceiveResult>)firstTask).Result;
                    responsePacket = LegacyPacket.Decode(result.Buffer);
                    // Replies with any other serial are skipped without raising an error.
                    if (responsePacket.Serial != (ushort)ctx.Serial)
                    {
                        receiveTask = scanClient.ReceiveAsync();
                        continue;
                    }
                    if (!(responsePacket is LegacyConfigureResponsePacket))
                        throw new System.IO.InvalidDataException("Expected response packet but got " + responsePacket.GetType().Name + " instead");
                }
                catch (Exception)
                {
                    // Decode failures and unexpected packet types are skipped, and a fresh receive
                    // keeps the loop going until timeoutWait wins.
                    receiveTask = scanClient.ReceiveAsync();
                    continue;
                }
                ScannedLegacyDevice device = new ScannedLegacyDevice(
                       (LegacyConfigureResponsePacket)responsePacket,
                       result.RemoteEndPoint);
                deviceCallback.Invoke(this, device);
                receiveTask = scanClient.ReceiveAsync();
            }
        }
    }
}
