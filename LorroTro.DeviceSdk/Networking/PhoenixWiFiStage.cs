/*
 * Connected takes the value 1 implicitly, so the four codes run from 0 to 3.
 */
namespace LorroTro.DeviceSdk.Networking
{
    public enum PhoenixWiFiStage
    {
        Connecting = 0x0,
        Connected,

        InvalidSSID = 0x2,
        InvalidPassword = 0x3
    }
}
