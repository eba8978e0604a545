using System.IO;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A Phoenix datagram: the type code, the serial, the flags, then the fields of the packet type
    /// </summary>
    public abstract class PhoenixPacket : BinaryPacket
    {
        /// <summary>
        /// Gets or sets the packet flags
        /// </summary>
        public PhoenixFlags Flags { get; set; }

        protected override void Write(BinaryWriter writer)
        {
            writer.Write((byte)Flags);
        }

        protected override void Read(BinaryReader reader)
        {
            Flags = (PhoenixFlags)reader.ReadByte();
        }

        /// <summary>
        /// Decodes a datagram into the packet of its type
        /// </summary>
        /// <param name="data">The datagram bytes</param>
        /// <returns>The packet, or <see langword="null"/> if the datagram is not a whole Phoenix packet</returns>
        public static PhoenixPacket Decode(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            PhoenixPacket packet = null;
            switch (data[0])
            {
                case 0x01: packet = new PhoenixQueryAllPacket(); break;
                case 0x02: packet = new PhoenixQueryMacAddressPacket(); break;
                case 0x03: packet = new PhoenixQueryUUIDPacket(); break;
                case 0x81: packet = new PhoenixQueryResponsePacket(); break;
                case 0x04: packet = new PhoenixIdentifyPacket(); break;
                case 0x84: packet = new PhoenixIdentifyResponsePacket(); break;
                case 0x05: packet = new PhoenixWiFiSetupPacket(); break;
                case 0x85: packet = new PhoenixWiFiSetupResponsePacket(); break;
                case 0x06: packet = new PhoenixCloudOnboardPacket(); break;
                case 0x86: packet = new PhoenixCloudOnboardResponsePacket(); break;
            }
            return Decode(packet, data);
        }
    }
}
