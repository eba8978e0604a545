using System.IO;
using System.Net.NetworkInformation;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// Asks the Phoenix device with the given MAC address to answer
    /// </summary>
    public class PhoenixQueryMacAddressPacket : PhoenixPacket
    {
        /// <summary>
        /// Gets the MAC address of the device that should answer
        /// </summary>
        public PhysicalAddress MacAddress { get; private set; }

        protected override byte Code => 0x02;

        protected override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(MacAddress.GetAddressBytes());
        }

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);
            MacAddress = new PhysicalAddress(reader.ReadBytes(6));
        }

        internal PhoenixQueryMacAddressPacket() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="PhoenixQueryMacAddressPacket"/> class.
        /// </summary>
        /// <param name="macAddress">The MAC address of the device that should answer</param>
        public PhoenixQueryMacAddressPacket(PhysicalAddress macAddress)
        {
            MacAddress = macAddress;
        }
    }
}
