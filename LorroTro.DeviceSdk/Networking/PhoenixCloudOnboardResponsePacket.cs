namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Acknowledges a <see cref="PhoenixCloudOnboardPacket"/>
    /// </summary>
    public class PhoenixCloudOnboardResponsePacket : PhoenixPacket
    {
        protected override byte Code => 0x86;
    }
}
