using System.IO;
using System.Net.NetworkInformation;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A Legacy device's answer to a configure packet, describing the device
    /// </summary>
    public class LegacyConfigureResponsePacket : LegacyPacket
    {
        /// <summary>
        /// Gets or sets the MAC address of the device
        /// </summary>
        public PhysicalAddress MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the type of the device
        /// </summary>
        public DeviceType Type { get; set; }

        /// <summary>
        /// Gets or sets the firmware version of the device
        /// </summary>
        public string FirmwareVersion { get; set; }

        protected override byte Code => 0x11;

        protected override void Write(BinaryWriter writer)
        {
            writer.Write(MacAddress.GetAddressBytes());
            writer.Write((byte)Type);
            writer.Write(FirmwareVersion);
        }

        protected override void Read(BinaryReader reader)
        {
            MacAddress = new PhysicalAddress(reader.ReadBytes(6));
            Type = (DeviceType)reader.ReadByte();
            FirmwareVersion = reader.ReadString();
        }
    }
}
