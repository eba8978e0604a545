using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Connectivity;
using LorroTro.DeviceSdk.Connectivity.Configurators;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Discovery
{
    /// <summary>
    /// Describes a Phoenix IoT device that is visible on the network
    /// </summary>
    public class ScannedPhoenixDevice : IScannedDevice
    {
        // Member variables
        private IPEndPoint _remoteEP;
        private Guid _uuid;
        private PhysicalAddress _macAddr;
        private DeviceType _type;
        private int _variant;
        private PhoenixDeviceFlags _flags;
        private string _fwVersion;

        /// <summary>
        /// Gets the firmware version of the device
        /// </summary>
        public string FirmwareVersion => _fwVersion;
        
        /// <summary>
        /// Gets the IP address and port number of the device
        /// </summary>
        public IPEndPoint RemoteEndPoint => _remoteEP;
        
        /// <summary>
        /// Gets the MAC address of the device
        /// </summary>
        public PhysicalAddress MacAddress => _macAddr;
        
        /// <summary>
        /// Gets the type of the device
        /// </summary>
        public DeviceType Type => _type;
        
        /// <summary>
        /// Gets the flags with which the device replied
        /// </summary>
        public PhoenixDeviceFlags Flags => _flags;

        /// <summary>
        /// Gets the state of the device
        /// </summary>
        public DeviceState State
        {
            get
            {
                // Cloud is checked before WifiSetup so a device with both flags reports Cloud, the
                // more advanced state.
                if (Flags.HasFlag(PhoenixDeviceFlags.CloudOnboarded))
                    return DeviceState.Cloud;
                else if (Flags.HasFlag(PhoenixDeviceFlags.WifiSetup))
                    return DeviceState.Networked;
                // With neither flag set the device counts as unconfigured, which is the only state
                // Configurator.ConfigureAsync accepts.
                return DeviceState.None;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device is configurable
        /// </summary>
        public bool CanConfigure => true;

        /// <summary>
        /// Gets a value indicating whether the device is waiting to be added to the cloud
        /// </summary>
        public bool CanOnboard => true;

        /// <summary>
        /// Always <see langword="true"/>
        /// </summary>
        public bool CanIdentify => true;

        /// <summary>
        /// Gets the variant of the device type
        /// </summary>
        public int Variant => _variant;
        
        /// <summary>
        /// Identifies the device, by causing it to flash
        /// </summary>
        /// <param name="timeout">The timeout to use when identifying the device</param>
        /// <returns>A <c>Task</c> tracking the asynchronous operation</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the response packet type was unexpected
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Thrown if the device does not reply within the timeout
        /// </exception>
        public async Task IdentifyAsync(TimeSpan timeout = new TimeSpan())
        {
            byte[] data = new PhoenixIdentifyPacket().Encode();
            using UdpClient client = new UdpClient();
            // A zero timeout, which is also the parameter default, becomes 5000 ms; any other
            // value is truncated to whole milliseconds.
            client.Client.ReceiveTimeout = timeout.TotalMilliseconds == 0 ? 5000 : (int)timeout.TotalMilliseconds;
            client.Client.SendTimeout = timeout.TotalMilliseconds == 0 ? 5000 : (int)timeout.TotalMilliseconds;
            // The request goes straight to the endpoint that answered the scan, not to a broadcast
            // address.
            await client.SendAsync(data, data.Length, RemoteEndPoint).ConfigureAwait(false);
            // Only the first datagram received is examined, so a stray packet arriving first makes
            // the call throw.
            using var cts = new CancellationTokenSource(client.Client.ReceiveTimeout);
            UdpReceiveResult result = await client.ReceiveAsync(cts.Token).ConfigureAwait(false);
            PhoenixPacket packet = PhoenixPacket.Decode(result.Buffer);
            // Any reply that does not decode to an identify response is treated as a failure.
            if (packet == null || !(packet is PhoenixIdentifyResponsePacket))
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Gets the configurator to use in order to configure this device
        /// </summary>
        /// <returns>The configurator for this device</returns>
        public IDeviceConfigurator GetConfigurator()
        {
            return new PhoenixConfigurator(this);
        }

        /// <summary>
        /// Gets the onboarder to use in order to add this device to ther cloud
        /// </summary>
        /// <returns>The onboarder for this device</returns>
        public IDeviceOnboarder GetOnboarder()
        {
            // Onboarding is always available for this type, unlike legacy devices.
            return new Cloud.Onboarders.PhoenixOnboarder(this);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ScannedPhoenixDevice"/> class.
        /// </summary>
        /// <param name="packet">The query response packet</param>
        /// <param name="remoteEP">The endpoint of the device</param>
        internal ScannedPhoenixDevice(PhoenixQueryResponsePacket packet, IPEndPoint remoteEP)
        {
            // The flags are a snapshot from the query response, so State does not change after
            // onboarding until the device is scanned again.
            _remoteEP = remoteEP;
            _uuid = packet.UUID;
            _macAddr = packet.MacAddress;
            _type = packet.Type;
            _variant = packet.Variant;
            _flags = packet.DeviceFlags;
            _fwVersion = packet.FirmwareVersion;
        }
    }
}
