using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Connectivity;
using LorroTro.DeviceSdk.Connectivity.Configurators;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Discovery
{
    /// <summary>
    /// Describes a Glass IoT device that is visible on the network
    /// </summary>
    public class ScannedGlassDevice : IScannedDevice
    {
        // Member variables
        private IPEndPoint _remoteEP;
        private PhysicalAddress _macAddr;
        private string _serverAddress;
        private int _serverPort;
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
        /// Gets the cloud host the device reports
        /// </summary>
        public string ServerAddress => _serverAddress;

        /// <summary>
        /// Gets the cloud port the device reports
        /// </summary>
        public int ServerPort => _serverPort;

        /// <summary>Always <see cref="DeviceType.Glass"/></summary>
        public DeviceType Type => DeviceType.Glass;

        /// <summary>Always <see cref="DeviceState.None"/>, so host/port and Wi-Fi can be set one after the other</summary>
        public DeviceState State => DeviceState.None;

        /// <summary>Always <see langword="true"/></summary>
        public bool CanConfigure => true;

        /// <summary>Always <see langword="false"/>: Glass devices are added to the cloud through its API</summary>
        public bool CanOnboard => false;

        /// <summary>Always <see langword="false"/></summary>
        public bool CanIdentify => false;

        /// <summary>Always <c>0</c> for Glass devices</summary>
        public int Variant => 0;

        /// <summary>Does nothing, as identification is not supported by Glass devices</summary>
        public Task IdentifyAsync(TimeSpan timeout = new TimeSpan()) => Task.CompletedTask;

        /// <summary>Gets the configurator to use in order to configure this device</summary>
        public IDeviceConfigurator GetConfigurator() => new GlassConfigurator(this);

        /// <summary>Not supported for Glass devices</summary>
        /// <exception cref="NotSupportedException">Always throws this exception</exception>
        public IDeviceOnboarder GetOnboarder() => throw new NotSupportedException("Glass devices do not support onboarding");

        /// <summary>
        /// Initialises a new instance of the <see cref="ScannedGlassDevice"/> class.
        /// </summary>
        /// <param name="frame">The information status frame</param>
        /// <param name="remoteEP">The end point of the device</param>
        internal ScannedGlassDevice(GlassStatusFrame frame, IPEndPoint remoteEP)
        {
            // Information payload: MAC (6 bytes), cloud port (little-endian), then the cloud host
            // and the firmware version as length-prefixed ASCII.
            _remoteEP = remoteEP;
            using (var reader = new BinaryReader(new MemoryStream(frame.Payload)))
            {
                _macAddr = new PhysicalAddress(reader.ReadBytes(6));
                _serverPort = reader.ReadUInt16();
                _serverAddress = reader.ReadString();
                _fwVersion = reader.ReadString();
            }
        }
    }
}
