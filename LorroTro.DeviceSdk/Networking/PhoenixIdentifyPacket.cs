namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Asks a Phoenix device to identify itself by flashing
    /// </summary>
    public class PhoenixIdentifyPacket : PhoenixPacket
    {
        protected override byte Code => 0x04;
    }
}
