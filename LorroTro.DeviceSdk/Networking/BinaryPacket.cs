using System;
using System.IO;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Base of the Phoenix and Legacy packets: a type code, the serial (16-bit little-endian), then
    /// the fields of the packet, strings being length-prefixed.
    /// </summary>
    public abstract class BinaryPacket
    {
        /// <summary>
        /// Gets or sets the serial that pairs a request with its response
        /// </summary>
        public ushort Serial { get; set; }

        /// <summary>
        /// Gets the type code, the first byte of the datagram
        /// </summary>
        protected abstract byte Code { get; }

        /// <summary>
        /// Writes the fields that follow the serial
        /// </summary>
        protected virtual void Write(BinaryWriter writer) { }

        /// <summary>
        /// Reads the fields that follow the serial
        /// </summary>
        protected virtual void Read(BinaryReader reader) { }

        /// <summary>
        /// Encodes the packet into a datagram
        /// </summary>
        /// <returns>The datagram bytes</returns>
        public byte[] Encode()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Code);
                writer.Write(Serial);
                Write(writer);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Reads a datagram into the packet its type code chose
        /// </summary>
        /// <param name="packet">The empty packet, or <see langword="null"/> for an unknown type code</param>
        /// <param name="data">The datagram bytes</param>
        /// <returns>The packet, or <see langword="null"/> if the datagram does not hold it whole</returns>
        protected static T Decode<T>(T packet, byte[] data) where T : BinaryPacket
        {
            if (packet == null)
                return null;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data, 1, data.Length - 1)))
                {
                    packet.Serial = reader.ReadUInt16();
                    packet.Read(reader);
                }
            }
            catch (Exception)
            {
                // A truncated or malformed datagram
                return null;
            }
            return packet;
        }
    }
}
