/*
 * Onboarding rejects None and Cloud, and scans keep None and Networked by default.
 */
namespace LorroTro.DeviceSdk
{
    public enum DeviceState
    {
        None,
        Networked,
        Cloud
    }
}
