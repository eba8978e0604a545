// Stand-in for smart-plug hardware: what every simulated plug holds, and its UDP socket.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk;

namespace PlugSimulator
{
    /// <summary>
    /// A simulated plug answering the device SDK's datagrams on one (loopback) address and the
    /// port of its generation. It starts listening when built and stops when disposed.
    /// </summary>
    public abstract class SimulatedPlug : IDisposable
    {
        private readonly UdpClient _client;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Gets the address the plug answers on
        /// </summary>
        public IPAddress Address { get; }

        /// <summary>
        /// Gets the MAC address, 02-00 followed by the four bytes of the address
        /// </summary>
        public PhysicalAddress MacAddress { get; }

        /// <summary>
        /// Gets or sets the device type the plug reports
        /// </summary>
        public DeviceType Type { get; set; }

        /// <summary>
        /// Gets or sets the variant the plug reports
        /// </summary>
        public int Variant { get; set; }

        /// <summary>
        /// Gets or sets the firmware version the plug reports
        /// </summary>
        public string FirmwareVersion { get; set; } = "1.0.0";

        /// <summary>
        /// Gets or sets the setup state: None, Networked once its Wi-Fi is set, Cloud once onboarded
        /// </summary>
        public DeviceState State { get; set; }

        /// <summary>
        /// Gets the SSID of the Wi-Fi network the plug was given
        /// </summary>
        public string SSID { get; protected set; }

        /// <summary>
        /// Gets the cloud host the plug was given (Legacy and Glass)
        /// </summary>
        public string ServerAddress { get; protected set; } = "";

        /// <summary>
        /// Gets the cloud port the plug was given (Legacy and Glass)
        /// </summary>
        public int ServerPort { get; protected set; }

        protected SimulatedPlug(IPAddress address, int port, DeviceType type)
        {
            byte[] ip = address.GetAddressBytes();
            Address = address;
            MacAddress = new PhysicalAddress(new byte[] { 0x02, 0x00, ip[0], ip[1], ip[2], ip[3] });
            Type = type;
            _client = new UdpClient(new IPEndPoint(address, port));
            _ = RunAsync();
        }

        /// <summary>
        /// Handles one datagram and gives the reply to send back, or <see langword="null"/> for none
        /// </summary>
        protected abstract byte[] Answer(byte[] request);

        private async Task RunAsync()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult request = await _client.ReceiveAsync(_cts.Token).ConfigureAwait(false);
                    byte[] reply = Answer(request.Buffer);
                    if (reply != null)
                        await _client.SendAsync(reply, request.RemoteEndPoint, _cts.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A datagram the plug cannot read is dropped; after Dispose the loop ends.
                }
            }
        }

        /// <summary>
        /// Stops the plug and frees its address
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _client.Dispose();
        }
    }
}
