using System;
using System.IO;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Asks the Phoenix device with the given UUID to answer
    /// </summary>
    public class PhoenixQueryUUIDPacket : PhoenixPacket
    {
        /// <summary>
        /// Gets the UUID of the device that should answer
        /// </summary>
        public Guid UUID { get; private set; }

        protected override byte Code => 0x03;

        protected override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(UUID.ToByteArray());
        }

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);
            UUID = new Guid(reader.ReadBytes(16));
        }

        internal PhoenixQueryUUIDPacket() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="PhoenixQueryUUIDPacket"/> class.
        /// </summary>
        /// <param name="uuid">The UUID of the device that should answer</param>
        public PhoenixQueryUUIDPacket(Guid uuid)
        {
            UUID = uuid;
        }
    }
}
