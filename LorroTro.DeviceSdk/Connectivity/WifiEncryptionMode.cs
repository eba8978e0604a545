/*
 * Auto is zero and the default, and Glass maps Open, WEP and WPA to 0, 1 and 2.
 */
namespace LorroTro.DeviceSdk.Connectivity
{
    public enum WifiEncryptionMode
    {
        Auto,
        Open,
        WEP,
        WPA
    }
}
