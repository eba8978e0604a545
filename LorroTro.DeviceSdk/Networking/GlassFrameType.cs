/*
 * Values for the first byte of a Glass frame, and replies are checked for Status.
 */
namespace LorroTro.DeviceSdk.Networking
{
    public enum GlassFrameType
    {
        Command = 0x01,
        Status  = 0x06
    }
}
