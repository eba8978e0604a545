/*
 * A device found by a scan. Configurators use its endpoint and MAC to rescan and verify it, and
 * Onboarder uses State to decide whether to accept it. GetConfigurator and GetOnboarder return the
 * device-specific workers for network setup and cloud onboarding.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Connectivity;

namespace LorroTro.DeviceSdk.Discovery
{
    public interface IScannedDevice
    {
        IPEndPoint             RemoteEndPoint { get; }
        PhysicalAddress        MacAddress     { get; }
        DeviceType             Type           { get; }
        DeviceState            State          { get; }
        string                 FirmwareVersion { get; }
        int                    Variant        { get; }

        bool CanConfigure { get; }
        bool CanOnboard   { get; }
        bool CanIdentify  { get; }

        IDeviceConfigurator GetConfigurator();

        IDeviceOnboarder GetOnboarder();

        Task IdentifyAsync(System.TimeSpan timeout = default);
    }
}
