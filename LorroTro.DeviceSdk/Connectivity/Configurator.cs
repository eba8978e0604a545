using System;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Networking;

namespace LorroTro.DeviceSdk.Connectivity
{
    /// <summary>
    /// Configures the connectivity options of IoT devices
    /// </summary>
    public class Configurator
    {
        private ConfiguratorConfiguration _config;

        /// <summary>
        /// Performs an asynchronous device configuration
        /// </summary>
        /// <param name="device">The device to configure</param>
        /// <param name="cancellationToken">
        /// A task cancellation token for this operation
        /// </param>
        /// <returns>A task tracking the asynchronous operation</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the device is already configured
        /// </exception>
        public async Task ConfigureAsync(IScannedDevice device, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only devices in the None state may be configured; a networked or cloud device is
            // rejected before any traffic.
            if (device.State != DeviceState.None)
                throw new InvalidOperationException("The device is already configured for connectivity");
            // A fresh random serial for each call identifies this configuration exchange with the
            // device.
            ushort serial = (ushort)new Random().Next(0, ushort.MaxValue);
            IDeviceConfigurator configurator = device.GetConfigurator();
            try
            {
                // The device type chooses the protocol-specific configurator that does the actual
                // work.
                await configurator.ConfigureAsync(new ConfiguratorContext
                {
                    Configuration = _config,
                    Serial = serial
                }, cancellationToken);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Configurator"/> class.
        /// </summary>
        /// <param name="config">The configuration to use</param>
        public Configurator(ConfiguratorConfiguration config)
        {
            _config = config;
        }
    }
}
