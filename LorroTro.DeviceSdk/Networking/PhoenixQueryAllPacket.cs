namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Asks every Phoenix device that receives it to answer
    /// </summary>
    public class PhoenixQueryAllPacket : PhoenixPacket
    {
        protected override byte Code => 0x01;
    }
}
