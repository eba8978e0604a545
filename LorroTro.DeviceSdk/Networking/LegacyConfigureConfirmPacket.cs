namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Confirms a configure exchange with a Legacy device
    /// </summary>
    public class LegacyConfigureConfirmPacket : LegacyPacket
    {
        protected override byte Code => 0x12;
    }
}
