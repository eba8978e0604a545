/*
 * Holds a single code, 0x01, and unlike PhoenixDeviceFlags it is not marked with [Flags].
 */
namespace LorroTro.DeviceSdk.Networking
{
    public enum PhoenixFlags
    {
        Unobfuscated = 0x01
    }
}
