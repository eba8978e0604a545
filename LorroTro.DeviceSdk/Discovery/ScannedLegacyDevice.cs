using System;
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
    /// Describes a legacy IoT device that is visible on the network
    /// </summary>
    public class ScannedLegacyDevice : IScannedDevice
    {
        // Member variables
        private IPEndPoint _remoteEP;
        private PhysicalAddress _macAddr;
        private DeviceType _type;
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
        /// Always <see cref="DeviceState.None"/> for legacy devices
        /// </summary>
        public DeviceState State => DeviceState.None;

        /// <summary>
        /// Always <see langword="true"/>
        /// </summary>
        public bool CanConfigure => true;

        /// <summary>
        /// Always <see langword="false"/>
        /// </summary>
        public bool CanOnboard => false;

        /// <summary>
        /// Always <see langword="false"/>
        /// </summary>
        public bool CanIdentify => false;

        /// <summary>
        /// Always <c>0</c> for legacy devices
        /// </summary>
        public int Variant => 0;

        /// <summary>
        /// Does nothing, as identification is not supported by legacy devices
        /// </summary>
        /// <param name="timeout">The timeout to use when identifying the device</param>
        /// <returns>A completed <c>Task</c></returns>
        public Task IdentifyAsync(TimeSpan timeout = new TimeSpan())
        {
            // Returns at once without any network traffic, matching CanIdentify being false.
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Gets the configurator to use in order to configure this device
        /// </summary>
        /// <returns>The configurator for this device</returns>
        public IDeviceConfigurator GetConfigurator()
        {
            // Legacy devices are configured but never onboarded, so this is the only setup path
            // they offer.
            return new LegacyConfigurator(this);
        }

        /// <summary>
        /// Gets the onboarder to use in order to add this device to ther cloud.
        /// Not supported for legacy devices.
        /// </summary>
        /// <returns>The onboarder for the given device</returns>
        /// <exception cref="NotSupportedException">Always throws this exception</exception>
        public IDeviceOnboarder GetOnboarder()
        {
            // Callers should check CanOnboard first; this method throws for every legacy instance.
            throw new NotSupportedException("Legacy devices do not support onboarding");
        }

        /// <summary>
        /// Creates a fake scanned device from the given configuration parameters.
        /// No network communication is performed to verify the device is actually there.
        /// </summary>
        /// <param name="typeCode">The type of the device</param>
        /// <param name="macAddress">The MAC address of the device</param>
        /// <param name="endpoint">The endpoint of the device</param>
        /// <returns>The virtual device</returns>
        public static ScannedLegacyDevice CreateVirtualDevice(DeviceType typeCode, PhysicalAddress macAddress, IPEndPoint endpoint)
        {
            // The default type value is accepted alongside the three legacy types, so a virtual
            // device can be created without a known type code.
            if (typeCode != default(DeviceType) &&
                typeCode != DeviceType.Power &&
                    typeCode != DeviceType.Legacy1 &&
                    typeCode != DeviceType.Legacy2)
                throw new ArgumentException("The type must represent a legacy device", nameof(typeCode));
            // Object initializer sets the private fields directly, which is why the parameterless
            // constructor exists. The firmware version is fixed because nothing is read from a
            // device.
            return new ScannedLegacyDevice
            {
                _macAddr = macAddress,
                _remoteEP = endpoint,
                _fwVersion = "1.0.0",
                _type = typeCode
            };
        }

        /// <summary>
        /// Only reachable through CreateVirtualDevice, so every instance is built either from a
        /// configure response or from that factory.
        /// </summary>
        private ScannedLegacyDevice() { } // empty constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="ScannedLegacyDevice"/> class.
        /// </summary>
        /// <param name="packet">The configure response packet</param>
        /// <param name="remoteEP">The end point of the device</param>
        internal ScannedLegacyDevice(LegacyConfigureResponsePacket packet, IPEndPoint remoteEP)
        {
            // All fields are copied from the configure response once; the instance never refreshes
            // them afterwards, so a rescan is needed to see changes.
            _remoteEP = remoteEP;
            _macAddr = packet.MacAddress;
            _type = packet.Type;
            _fwVersion = packet.FirmwareVersion;
        }
    }
}
