using System;
using System.IO;
using System.Net.NetworkInformation;

namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A Phoenix device's answer to a query, describing the device
    /// </summary>
    public class PhoenixQueryResponsePacket : PhoenixPacket
    {
        /// <summary>
        /// Gets or sets the UUID of the device
        /// </summary>
        public Guid UUID { get; set; }

        /// <summary>
        /// Gets or sets the MAC address of the device
        /// </summary>
        public PhysicalAddress MacAddress { get; set; }

        /// <summary>
        /// Gets or sets the type of the device
        /// </summary>
        public DeviceType Type { get; set; }

        /// <summary>
        /// Gets or sets the variant of the device type
        /// </summary>
        public int Variant { get; set; }

        /// <summary>
        /// Gets or sets the setup flags of the device
        /// </summary>
        public PhoenixDeviceFlags DeviceFlags { get; set; }

        /// <summary>
        /// Gets or sets the firmware version of the device
        /// </summary>
        public string FirmwareVersion { get; set; }

        protected override byte Code => 0x81;

        protected override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(UUID.ToByteArray());
            writer.Write(MacAddress.GetAddressBytes());
            writer.Write((byte)Type);
            writer.Write(Variant);
            writer.Write((byte)DeviceFlags);
            writer.Write(FirmwareVersion);
        }

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);
            UUID = new Guid(reader.ReadBytes(16));
            MacAddress = new PhysicalAddress(reader.ReadBytes(6));
            Type = (DeviceType)reader.ReadByte();
            Variant = reader.ReadInt32();
            DeviceFlags = (PhoenixDeviceFlags)reader.ReadByte();
            FirmwareVersion = reader.ReadString();
        }
    }
}
