namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A Legacy datagram: the type code, the serial, then the fields of the packet type. The type
    /// codes start at 0x10 so they differ from the Glass frame types that share port 50000.
    /// </summary>
    public abstract class LegacyPacket : BinaryPacket
    {
        /// <summary>
        /// Decodes a datagram into the packet of its type
        /// </summary>
        /// <param name="data">The datagram bytes</param>
        /// <returns>The packet, or <see langword="null"/> if the datagram is not a whole Legacy packet</returns>
        public static LegacyPacket Decode(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            LegacyPacket packet = null;
            switch (data[0])
            {
                case 0x10: packet = new LegacyConfigurePacket(); break;
                case 0x11: packet = new LegacyConfigureResponsePacket(); break;
                case 0x12: packet = new LegacyConfigureConfirmPacket(); break;
            }
            return Decode(packet, data);
        }
    }
}
