using System.IO;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Gives a Legacy device its Wi-Fi network and cloud host; with an empty SSID it serves as the
    /// discovery query
    /// </summary>
    public class LegacyConfigurePacket : LegacyPacket
    {
        /// <summary>
        /// Gets the SSID of the network
        /// </summary>
        public string SSID { get; private set; }

        /// <summary>
        /// Gets the password of the network
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the cloud host
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// Gets the cloud port
        /// </summary>
        public int Port { get; private set; }

        protected override byte Code => 0x10;

        protected override void Write(BinaryWriter writer)
        {
            writer.Write(SSID);
            writer.Write(Password);
            writer.Write(Host);
            writer.Write(Port);
        }

        protected override void Read(BinaryReader reader)
        {
            SSID = reader.ReadString();
            Password = reader.ReadString();
            Host = reader.ReadString();
            Port = reader.ReadInt32();
        }

        internal LegacyConfigurePacket() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="LegacyConfigurePacket"/> class.
        /// </summary>
        /// <param name="ssid">The SSID of the network</param>
        /// <param name="password">The password of the network</param>
        /// <param name="host">The cloud host</param>
        /// <param name="port">The cloud port</param>
        public LegacyConfigurePacket(string ssid, string password, string host, int port)
        {
            SSID = ssid;
            Password = password;
            Host = host;
            Port = port;
        }
    }
}
