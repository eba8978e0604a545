using System.IO;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Gives a Phoenix device the cloud setup token that adds it to an account
    /// </summary>
    public class PhoenixCloudOnboardPacket : PhoenixPacket
    {
        /// <summary>
        /// Gets the setup token
        /// </summary>
        public string Token { get; private set; }

        protected override byte Code => 0x06;

        protected override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Token);
        }

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Token = reader.ReadString();
        }

        internal PhoenixCloudOnboardPacket() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="PhoenixCloudOnboardPacket"/> class.
        /// </summary>
        /// <param name="token">The setup token</param>
        public PhoenixCloudOnboardPacket(string token)
        {
            Token = token;
        }
    }
}
