// Stand-in for smart-plug hardware: a Glass plug answering on UDP 50000.
using System.IO;
using System.Net;
using System.Text;
using LorroTro.DeviceSdk;
using LorroTro.DeviceSdk.Networking;

namespace PlugSimulator
{
    /// <summary>
    /// A simulated Glass plug: it reports its information, takes a cloud host/port and a Wi-Fi
    /// network
    /// </summary>
    public class GlassPlug : SimulatedPlug
    {
        /// <summary>
        /// Initialises a new Glass plug answering on the given address
        /// </summary>
        public GlassPlug(IPAddress address) : base(address, 50000, DeviceType.Glass) { }

        protected override byte[] Answer(byte[] request)
        {
            if (!(GlassFrame.Decode(request) is GlassCommandFrame frame))
                return null;
            byte[] p = frame.Payload;
            switch (frame.Command)
            {
                case GlassCommand.RequireDevice:
                    if (Encoding.ASCII.GetString(p) != MacAddress.ToString().ToLower())
                        return null;
                    goto case GlassCommand.BroadcastWLAN;
                case GlassCommand.BroadcastWLAN:
                    // Information: MAC, cloud port, cloud host, firmware version
                    var stream = new MemoryStream();
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(MacAddress.GetAddressBytes());
                        writer.Write((ushort)ServerPort);
                        writer.Write(ServerAddress);
                        writer.Write(FirmwareVersion);
                    }
                    return new GlassStatusFrame(GlassStatus.Information, 0, stream.ToArray()).Encode();
                case GlassCommand.ConfigureHostPort:
                    // Port (little-endian), host length, zero-padded host
                    ServerPort = p[0] | p[1] << 8;
                    ServerAddress = Encoding.ASCII.GetString(p, 3, p[2]).TrimEnd('\0');
                    return new GlassStatusFrame((GlassStatus)GlassCommand.ConfigureHostPort, 0, new byte[0]).Encode();
                case GlassCommand.SetNetwork:
                    // 1, encryption mode, SSID length, SSID, password length, password; no answer
                    SSID = Encoding.ASCII.GetString(p, 3, p[2]);
                    State = DeviceState.Networked;
                    break;
            }
            return null;
        }
    }
}
