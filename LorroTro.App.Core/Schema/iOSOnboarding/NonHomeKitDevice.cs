/*
 * Three device kinds for iOS onboarding that are handled without HomeKit.
 */
namespace LorroTro.App.Core.Schema.iOSOnboarding
{
    public enum NonHomeKitDevice
    {
        MiniPower,
        Glass,
        LorroTro2
    }
}
