using System;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A Glass frame: byte 0 the frame type, byte 1 the command or status code, byte 2 the serial
    /// of a command or the index of a status, then the payload.
    /// </summary>
    public abstract class GlassFrame
    {
        private byte _type;
        private byte _code;
        private byte _index;

        /// <summary>
        /// Gets the payload of the frame
        /// </summary>
        public byte[] Payload { get; }

        /// <summary>
        /// Gets the command or status code
        /// </summary>
        protected byte Code => _code;

        /// <summary>
        /// Gets the serial or status index
        /// </summary>
        protected byte Index => _index;

        protected GlassFrame(GlassFrameType type, byte code, byte index, byte[] payload)
        {
            _type = (byte)type;
            _code = code;
            _index = index;
            Payload = payload;
        }

        /// <summary>
        /// Encodes the frame into a datagram
        /// </summary>
        /// <returns>The datagram bytes</returns>
        public byte[] Encode()
        {
            byte[] data = new byte[3 + Payload.Length];
            data[0] = _type;
            data[1] = _code;
            data[2] = _index;
            Buffer.BlockCopy(Payload, 0, data, 3, Payload.Length);
            return data;
        }

        /// <summary>
        /// Decodes a datagram into the frame of its type
        /// </summary>
        /// <param name="data">The datagram bytes</param>
        /// <returns>The frame, or <see langword="null"/> if the datagram is not a Glass frame</returns>
        public static GlassFrame Decode(byte[] data)
        {
            if (data == null || data.Length < 3)
                return null;
            byte[] payload = new byte[data.Length - 3];
            Buffer.BlockCopy(data, 3, payload, 0, payload.Length);
            switch ((GlassFrameType)data[0])
            {
                case GlassFrameType.Command:
                    return new GlassCommandFrame((GlassCommand)data[1], payload, data[2]);
                case GlassFrameType.Status:
                    return new GlassStatusFrame((GlassStatus)data[1], data[2], payload);
            }
            return null;
        }
    }
}
