/*
 * Wraps a Scanner run with a state filter. Every overload funnels into the first, which scans for
 * the given duration and then keeps only results whose State is in the requested set. Overloads
 * without states default to None and Networked, which leaves out devices already in Cloud.
 * Overloads that take only a duration build a configuration from DefaultAddresses.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Discovery;

namespace LorroTro.DeviceSdk.Onboarding
{
    public class OnboardClient
    {
        /// <summary>
        /// Gets or sets the addresses that the scans given only a duration send to
        /// </summary>
        public System.Net.IPAddress[] DefaultAddresses { get; set; } = { System.Net.IPAddress.Parse("192.168.1.1"), System.Net.IPAddress.Broadcast };

        /// <summary>
        /// An empty states array matches nothing, so the result is empty, and results are read only
        /// after the scan has completed.
        /// </summary>
        public async Task<IScannedDevice[]> ScanAsync(Scanner scanner, TimeSpan duration, CancellationToken cancellationToken = default, params DeviceState[] states)
        {
            await scanner.ScanAsync(duration, cancellationToken);

            return scanner.Results.Where(d => states.Contains(d.State)).ToArray();
        }

        public Task<IScannedDevice[]> ScanAsync(ScannerConfiguration configuration, TimeSpan duration, CancellationToken cancellationToken = default, params DeviceState[] states)
        {
            return ScanAsync(new Scanner(configuration), duration, cancellationToken, states);
        }

        public Task<IScannedDevice[]> ScanAsync(Scanner scanner, TimeSpan duration, CancellationToken cancellationToken = default)
        {
            return ScanAsync(scanner, duration, cancellationToken, DeviceState.None, DeviceState.Networked);
        }

        public Task<IScannedDevice[]> ScanAsync(ScannerConfiguration configuration, TimeSpan duration, CancellationToken cancellationToken = default)
        {
            return ScanAsync(new Scanner(configuration), duration, cancellationToken, DeviceState.None, DeviceState.Networked);
        }

        /// <summary>
        /// A call with no states resolves to this overload rather than the params one below, so the
        /// default state filter applies.
        /// </summary>
        public Task<IScannedDevice[]> ScanAsync(TimeSpan duration, CancellationToken cancellationToken = default)
        {
            ScannerConfiguration config = new ScannerConfiguration();
            config.Addresses = DefaultAddresses;

            return ScanAsync(new Scanner(config), duration, cancellationToken);
        }

        /// <summary>
        /// Passing states explicitly selects this overload, which uses DefaultAddresses with the
        /// given filter.
        /// </summary>
        public Task<IScannedDevice[]> ScanAsync(TimeSpan duration, CancellationToken cancellationToken = default, params DeviceState[] states)
        {
            ScannerConfiguration config = new ScannerConfiguration();
            config.Addresses = DefaultAddresses;

            return ScanAsync(new Scanner(config), duration, cancellationToken, states);
        }


    }
}
