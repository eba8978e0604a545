/*
 * Discovers glass-type devices for one scan round. It sends one command frame to each configured
 * address on UDP port 50000, waits 1500 ms, then reads replies until the round's timeout. Each
 * information status frame it receives is reported through the callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Discovery.Scanners
{
    public class GlassScanner : IDeviceScanner
    {
        /// <summary>
        /// Gets the readable name of the scanner
        /// </summary>
        public string Name => "Legacy Glass";

        public async Task ScanAsync(ScannerContext ctx, TimeSpan timeout, ScannerDeviceCallback deviceCallback)
        {
            using UdpClient scanClient = new UdpClient();
            scanClient.EnableBroadcast = true;
            scanClient.Client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
            // The timeout clock starts before sending, so the send time and the 1500 ms wait below
            // come out of the listening window; a 2500 ms round listens for about 1000 ms at most.
            var timeoutWait = Task.Delay(timeout);
            // Only the low 8 bits of the serial go into the frame, so a serial of 0x1234 becomes
            // 0x34; replies are not checked against it.
            byte serial = (byte)ctx.Serial;
            var tasks = new List<Task>(ctx.Configuration.Addresses.Length);
            GlassCommandFrame packet = null;
            // Without a MAC filter the frame carries an empty payload; with one, it carries the
            // MAC as lowercase ASCII text. A UUID filter is not used here.
            if (ctx.Configuration.FilterMacAddress == null)
                packet = new GlassCommandFrame(GlassCommand.BroadcastWLAN, new byte[0], serial);
            else packet = new GlassCommandFrame(GlassCommand.RequireDevice,
                    Encoding.ASCII.GetBytes(ctx.Configuration.FilterMacAddress.ToString().ToLower()),
                    serial);
            foreach (IPAddress ip in ctx.Configuration.Addresses)
            {
                byte[] data = packet.Encode();
                tasks.Add(scanClient.SendAsync(data, data.Length, new IPEndPoint(ip, 50000)));
            }
            await Task.WhenAll(tasks);

            // give the devices a little extra time before listening for replies
            await Task.Delay(1500).ConfigureAwait(false);

            Task<UdpReceiveResult> receiveTask = scanClient.ReceiveAsync();
            Task firstTask = null;
            while ((firstTask = await Task.WhenAny(timeoutWait, receiveTask)) != timeoutWait)
            {
                UdpReceiveResult result;
                GlassFrame frame = null;
                try
                {
                    result = ((Task<UdpReceiveResult>)firstTask).Result;
                    frame = GlassFrame.Decode(result.Buffer);
                    // Only information status frames become devices. Anything else, including
                    // frames that fail to decode, lands in the catch and is skipped.
                    if (!(frame is GlassStatusFrame) || ((GlassStatusFrame)frame).Status != GlassStatus.Information)
                        throw new System.IO.InvalidDataException("Expected information status frame but got " + frame.GetType().Name + " instead");
                }
                catch (Exception)
                {
                    // A new receive is started on every path; otherwise the next WhenAny would see
                    // the same completed task again.
                    receiveTask = scanClient.ReceiveAsync();
                    continue;
                }
                ScannedGlassDevice device = new ScannedGlassDevice(
                       (GlassStatusFrame)frame,
                       result.RemoteEndPoint);
                deviceCallback.Invoke(this, device);
                receiveTask = scanClient.ReceiveAsync();
            }
        }
    }
}
