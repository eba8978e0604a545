/*
 * Contract for a device-specific worker that pushes network settings to a scanned device, with
 * optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorroTro.DeviceSdk.Connectivity
{
    public interface IDeviceConfigurator
    {
        Task ConfigureAsync(ConfiguratorContext ctx, CancellationToken cancellationToken = default);

        string Name { get; }
    }
}
