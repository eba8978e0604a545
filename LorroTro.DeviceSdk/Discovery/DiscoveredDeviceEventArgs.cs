using System;
using System.Net;

namespace LorroTro.DeviceSdk.Discovery
{
    /// <summary>
    /// Carries a device found by a scan
    /// </summary>
    public class DiscoveredDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the device that was found
        /// </summary>
        public IScannedDevice Device { get; }

        /// <summary>
        /// Gets the end point the device answered from
        /// </summary>
        public IPEndPoint EndPoint { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="DiscoveredDeviceEventArgs"/> class.
        /// </summary>
        /// <param name="device">The device found</param>
        /// <param name="endPoint">The end point of the device</param>
        public DiscoveredDeviceEventArgs(IScannedDevice device, IPEndPoint endPoint)
        {
            Device = device;
            EndPoint = endPoint;
        }
    }
}
