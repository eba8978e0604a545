namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Acknowledges a <see cref="PhoenixIdentifyPacket"/>
    /// </summary>
    public class PhoenixIdentifyResponsePacket : PhoenixPacket
    {
        protected override byte Code => 0x84;
    }
}
