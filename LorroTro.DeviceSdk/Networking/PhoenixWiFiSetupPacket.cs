using System.IO;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Gives a Phoenix device the Wi-Fi network to join
    /// </summary>
    public class PhoenixWiFiSetupPacket : PhoenixPacket
    {
        /// <summary>
        /// Gets the SSID of the network
        /// </summary>
        public string SSID { get; private set; }

        /// <summary>
        /// Gets the password of the network
        /// </summary>
        public string Password { get; private set; }

        protected override byte Code => 0x05;

        protected override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(SSID);
            writer.Write(Password);
        }

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);
            SSID = reader.ReadString();
            Password = reader.ReadString();
        }

        internal PhoenixWiFiSetupPacket() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="PhoenixWiFiSetupPacket"/> class.
        /// </summary>
        /// <param name="ssid">The SSID of the network</param>
        /// <param name="password">The password of the network</param>
        public PhoenixWiFiSetupPacket(string ssid, string password)
        {
            SSID = ssid;
            Password = password;
        }
    }
}
