// Stand-in for smart-plug hardware: a Phoenix plug answering on UDP 8780.
using System;
using System.Net;
using LorroTro.Api.Cloud;
using LorroTro.DeviceSdk;
using LorroTro.DeviceSdk.Networking;

namespace PlugSimulator
{
    /// <summary>
    /// A simulated Phoenix plug: it answers queries, identify, Wi-Fi setup and cloud onboarding
    /// </summary>
    public class PhoenixPlug : SimulatedPlug
    {
        private DateTime _quietUntil;

        /// <summary>
        /// Gets the UUID of the plug
        /// </summary>
        public Guid UUID { get; } = Guid.NewGuid();

        /// <summary>
        /// Gets the cloud setup token the plug was given
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Initialises a new Phoenix plug (type Mini) answering on the given address
        /// </summary>
        public PhoenixPlug(IPAddress address) : base(address, 8780, DeviceType.Mini) { }

        protected override byte[] Answer(byte[] request)
        {
            PhoenixPacket packet = PhoenixPacket.Decode(request);
            // After a Wi-Fi setup the plug leaves the access point to join the network, so the
            // SDK's rescan (5 s later, for 5 s) finds it gone.
            if (packet == null || DateTime.UtcNow < _quietUntil)
                return null;
            PhoenixPacket reply;
            if (packet is PhoenixQueryAllPacket
                || packet is PhoenixQueryMacAddressPacket byMac && byMac.MacAddress.Equals(MacAddress)
                || packet is PhoenixQueryUUIDPacket byUuid && byUuid.UUID == UUID)
                reply = new PhoenixQueryResponsePacket
                {
                    UUID = UUID,
                    MacAddress = MacAddress,
                    Type = Type,
                    Variant = Variant,
                    FirmwareVersion = FirmwareVersion,
                    DeviceFlags = State == DeviceState.None ? 0
                        : State == DeviceState.Networked ? PhoenixDeviceFlags.WifiSetup
                        : PhoenixDeviceFlags.WifiSetup | PhoenixDeviceFlags.CloudOnboarded
                };
            else if (packet is PhoenixIdentifyPacket)
                reply = new PhoenixIdentifyResponsePacket();
            else if (packet is PhoenixWiFiSetupPacket wifi)
            {
                SSID = wifi.SSID;
                State = DeviceState.Networked;
                _quietUntil = DateTime.UtcNow.AddSeconds(12);
                reply = new PhoenixWiFiSetupResponsePacket();
            }
            else if (packet is PhoenixCloudOnboardPacket onboard)
            {
                Token = onboard.Token;
                State = DeviceState.Cloud;
                // The plug connects to the cloud with its token and becomes that account's device.
                LorroTroCloud.Current.ClaimSetupToken(Token, MacAddress.ToString(), FirmwareVersion, Variant);
                reply = new PhoenixCloudOnboardResponsePacket();
            }
            else
                return null;
            reply.Serial = packet.Serial;
            return reply.Encode();
        }
    }
}
