/*
 * Status codes with explicit values that are not contiguous.
 */
namespace LorroTro.DeviceSdk.Networking
{
    public enum GlassStatus
    {
        Device = 0x01,
        DeviceSettings = 0x03,
        Timer = 0x12,
        AllTimers = 0x13,
        SystemTime = 0x51,
        Information = 0x72
    }
}
