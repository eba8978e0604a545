/*
 * Contract for a device-specific worker that performs cloud onboarding from a given context.
 */
using System.Threading.Tasks;

namespace LorroTro.DeviceSdk.Cloud
{
    public interface IDeviceOnboarder
    {
        string Name { get; }

        Task OnboardAsync(OnboarderContext ctx);
    }
}
