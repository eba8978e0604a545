/*
 * Two filter choices, Devices and Wifi, for Wi‑Fi selection in Android onboarding.
 */
namespace LorroTro.App.Core.Schema.AndroidOnboarding
{
    public enum SelectWifiFilter
    {
        Devices,
        Wifi
    }
}
