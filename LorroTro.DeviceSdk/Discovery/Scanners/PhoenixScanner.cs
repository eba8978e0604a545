/*
 * Discovers Phoenix devices for one scan round. The public ScanAsync picks a query packet from the
 * configuration's filters and passes it to the private overload. That overload sends the packet to
 * every configured address on UDP port 8780. It then reports each query response whose serial
 * matches the scan's, until the timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Discovery.Scanners
{
    public class PhoenixScanner : IDeviceScanner
    {
        /// <summary>
        /// Gets the readable name of the scanner
        /// </summary>
        public string Name => "Phoenix";

        private async Task ScanAsync(PhoenixPacket packet, ScannerContext ctx, TimeSpan timeout, ScannerDeviceCallback deviceCallback)
        {
            using UdpClient scanClient = new UdpClient();
            scanClient.EnableBroadcast = true;
            scanClient.Client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
            // The deadline starts before sending, so the send time counts against the round.
            var timeoutWait = Task.Delay(timeout);
            var tasks = new List<Task>(ctx.Configuration.Addresses.Length);
            foreach (IPAddress ip in ctx.Configuration.Addresses)
            {
                byte[] data = packet.Encode();
                tasks.Add(scanClient.SendAsync(data, data.Length, new IPEndPoint(ip, 8780)));
            }
            await Task.WhenAll(tasks);

            Task<UdpReceiveResult> receiveTask = scanClient.ReceiveAsync();
            Task firstTask = null;
            while ((firstTask = await Task.WhenAny(timeoutWait, receiveTask)) != timeoutWait)
            {
                UdpReceiveResult result;
                PhoenixPacket responsePacket = null;
                try
                {
                    result = ((Task<UdpReceiveResult>)firstTask).Result;
                    responsePacket = PhoenixPacket.Decode(result.Buffer);
                    // Replies must echo the scan's serial; ctx.Serial comes from a ushort, so the
                    // cast loses nothing. A null from Decode makes the Serial read throw, and the
                    // catch then skips that datagram.
                    if (responsePacket.Serial != (ushort)ctx.Serial)
                    {
                        receiveTask = scanClient.ReceiveAsync();
                        continue;
                    }
                    // Only query responses become devices; the device's state is later derived
                    // from the flags carried in this packet.
                    if (!(responsePacket is PhoenixQueryResponsePacket))
                        throw new System.IO.InvalidDataException("Expected response packet but got " + responsePacket.GetType().Name + " instead");
                }
                catch (Exception)
                {
                    receiveTask = scanClient.ReceiveAsync();
                    continue;
                }
                ScannedPhoenixDevice device = new ScannedPhoenixDevice(
                       (PhoenixQueryResponsePacket)responsePacket,
                       result.RemoteEndPoint);
                // This may run at the same time as callbacks from other scanners in the same
                // round, because Scanner runs all of them together.
                deviceCallback.Invoke(this, device);
                receiveTask = scanClient.ReceiveAsync();
            }
        }

        public Task ScanAsync(ScannerContext ctx, TimeSpan timeout, ScannerDeviceCallback deviceCallback)
        {
            // The MAC filter is checked first. The configuration setters refuse to set one filter
            // while the other is active, so at most one applies; with neither set, the query-all
            // packet is sent.
            if (ctx.Configuration.FilterMacAddress != null)
                return ScanAsync(
                    new PhoenixQueryMacAddressPacket(ctx.Configuration.FilterMacAddress)
                    {
                        Flags = PhoenixFlags.Unobfuscated,
                        Serial = (ushort)ctx.Serial
                    }, ctx, timeout, deviceCallback);
            if (ctx.Configuration.FilterUUID.HasValue)
                return ScanAsync(new PhoenixQueryUUIDPacket(ctx.Configuration.FilterUUID.Value)
                {
                    Flags = PhoenixFlags.Unobfuscated,
                    Serial = (ushort)ctx.Serial
                }, ctx, timeout, deviceCallback);
            return ScanAsync(new PhoenixQueryAllPacket
            {
                Flags = PhoenixFlags.Unobfuscated,
                Serial = (ushort)ctx.Serial
            }, ctx, timeout, deviceCallback);
        }
    }
}
