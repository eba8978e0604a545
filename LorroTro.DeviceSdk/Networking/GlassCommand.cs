/*
 * Command codes: GlassConfigurator sends SetNetwork and ConfigureHostPort, and expects
 * ConfigureHostPort to be echoed in the reply.
 */
namespace LorroTro.DeviceSdk.Networking
{
    public enum GlassCommand
    {
        SetSystemTime       = 0x50,
        SetNetwork          = 0x70,
        BroadcastWLAN       = 0x75,
        RequireDevice       = 0x76,
        ConfigureHostPort   = 0xC1
    }
}
