// Stand-in for smart-plug hardware: a Legacy plug answering on UDP 50000.
using System.Net;
using LorroTro.DeviceSdk;
using LorroTro.DeviceSdk.Networking;

namespace PlugSimulator
{
    /// <summary>
    /// A simulated Legacy plug: it answers every configure packet, and one with an SSID sets it up
    /// </summary>
    public class LegacyPlug : SimulatedPlug
    {
        /// <summary>
        /// Initialises a new Legacy plug (type Power) answering on the given address
        /// </summary>
        public LegacyPlug(IPAddress address) : base(address, 50000, DeviceType.Power) { }

        protected override byte[] Answer(byte[] request)
        {
            // The confirm packet needs no answer.
            if (!(LegacyPacket.Decode(request) is LegacyConfigurePacket packet))
                return null;
            // An empty SSID is the SDK's discovery query.
            if (packet.SSID != "")
            {
                SSID = packet.SSID;
                ServerAddress = packet.Host;
                ServerPort = packet.Port;
                State = DeviceState.Networked;
            }
            return new LegacyConfigureResponsePacket
            {
                Serial = packet.Serial,
                MacAddress = MacAddress,
                Type = Type,
                FirmwareVersion = FirmwareVersion
            }.Encode();
        }
    }
}
