namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Acknowledges a <see cref="PhoenixWiFiSetupPacket"/>
    /// </summary>
    public class PhoenixWiFiSetupResponsePacket : PhoenixPacket
    {
        protected override byte Code => 0x85;
    }
}
