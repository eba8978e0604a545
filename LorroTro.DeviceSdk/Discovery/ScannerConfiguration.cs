using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using LorroTro.DeviceSdk.Discovery.Scanners;

namespace LorroTro.DeviceSdk.Discovery
{
    /// <summary>
    /// Configures the behaviour of device scanning operations
    /// </summary>
    public class ScannerConfiguration
    {
        // Member variables
        private IPAddress[] _addresses = new IPAddress[0];
        private IScannerCoder[] _coders = new IScannerCoder[0];
        private IDeviceScanner[] _scanners = new IDeviceScanner[] { new PhoenixScanner() };
        private PhysicalAddress _macAddr;
        private Guid? _uuid;

        /// <summary>
        /// Gets or sets the UUID to filter Phoenix devices with
        /// </summary>
        public Guid? FilterUUID
        {
            get { return _uuid; }
            set
            {
                // Only one filter may be set; PhoenixScanner also gives the MAC filter priority if
                // both reach it.
                if (_macAddr != null)
                    throw new InvalidOperationException("Only one filter can be active at one time");
                _uuid = value;
            }
        }

        /// <summary>
        /// Gets or sets the MAC address to filter devices with
        /// </summary>
        public PhysicalAddress FilterMacAddress
        {
            get { return _macAddr; }
            set
            {
                // Set this before FilterUUID is assigned, or assignment fails because a UUID is
                // already present.
                if (_uuid.HasValue)
                    throw new InvalidOperationException("Only one filter can be active at one time");
                _macAddr = value;
            }
        }

        /// <summary>
        /// Gets or sets the scanners to use
        /// </summary>
        public IDeviceScanner[] Scanners {
            get { return _scanners; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("The scanners array cannot be null");
                _scanners = value;
            } }

        /// <summary>
        /// Gets or sets the IP addresses to scan
        /// </summary>
        public IPAddress[] Addresses
        {
            get { return _addresses; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("The addresses array cannot be null");
                _addresses = value;
            }
        }

        /// <summary>
        /// Gets or sets the coders to use when encoding or decoding multiple protocols
        /// </summary>
        public IScannerCoder[] Coders
        {
            get { return _coders; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("The coders array cannot be null");
                _coders = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include verbose logging messages
        /// </summary>
        public bool VerboseLogging { get; set; }

        /// <summary>
        /// Adds the default gateway to the list of IP addresses to scan for devices.
        /// Internally throws an exception if no default gateway was detected.
        /// </summary>
        /// <returns>The configuration with the default gateway added</returns>
        /// <exception cref="Exception">Thrown if a default gateway was not detected</exception>
        public ScannerConfiguration WithDefaultGateway()
        {
            // Uses the first gateway of any interface that is up and not loopback; the order
            // depends on the interface listing.
            var ip =
                NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties()?.GatewayAddresses)
                .Select(g => g?.Address)
                .Where(a => a != null)
                .FirstOrDefault();
            if (ip == null)
                throw new Exception("Failed to detect the default gateway");
            // Addresses are appended, so calling this twice adds the gateway twice.
            _addresses = _addresses.Concat(new[] { ip }).ToArray();
            return this;
        }

        /// <summary>
        /// Attempts to find the default gateway to add to the list of IP addresses to scan,
        /// but will add the specified default address if detection fails.
        /// </summary>
        /// <param name="defaultAddr">The default address to add in case of detection failure</param>
        /// <returns>The configuration with the default gateway added</returns>
        public ScannerConfiguration WithDefaultGatewayOr(IPAddress defaultAddr)
        {
            var ip =
                NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties()?.GatewayAddresses)
                .Select(g => g?.Address)
                .Where(a => a != null)
                .FirstOrDefault();
            if (ip == null)
            {
                // The fallback address is added unchecked, so a null argument becomes a null entry
                // in the list.
                _addresses = _addresses.Concat(new[] { defaultAddr }).ToArray();
                return this;
            }
            // The detected gateway is used in place of the fallback, never added alongside it.
            _addresses = _addresses.Concat(new[] { ip }).ToArray();
            return this;
        }
    }
}
