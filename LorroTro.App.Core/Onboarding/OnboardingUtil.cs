/*
 * Holds the network constants used during onboarding and decides from an SSID whether an access
 * point belongs to a supported device. The address fields are mutable statics, while the cloud
 * endpoint, reboot time and SSID patterns are fixed.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace LorroTro.App.Core.Onboarding
{
	public static class OnboardingUtil
	{
		/// <summary>
		/// Device addresses the onboarding scans; settable so a host or test can point them at loopback.
		/// </summary>
		public static IPAddress IP_192_168_1_1 = IPAddress.Parse("192.168.1.1");
		public static IPAddress IP_192_168_1_100 = IPAddress.Parse("192.168.1.100");
		public static IPAddress IP_192_168_4_1 = IPAddress.Parse("192.168.4.1");
		public static IPAddress Broadcast = IPAddress.Broadcast;

		public const string GlassCloudIP = "203.0.113.2";
		public const int GlassCloudPort = 50001;
		public const int GlassRebootTime = 6;

		public static readonly Regex DORRAVELPoCSSID = new Regex("DORRAVEL-PoC-[0-9a-zA-Z]{4}");
		public static readonly Regex GlassSSID = new Regex("LORROTRO[0-9a-zA-Z]{6}");
		public static readonly Regex HomeSSID = new Regex("LORROTRO-HOME-[0-9a-zA-Z]{4}");
		public static readonly Regex LaundryLifeSSID = new Regex("LAUNDRY-LIFE-[0-9a-zA-Z]{4}");

		public const string LegacySSID = "PTS-WiFi";
		public const string LegacyFirstSSID = "wifino1";

		public static bool IsLorroTroDevice(string ssid)
		{
			if (string.IsNullOrWhiteSpace(ssid))
				return false;
			
			// Legacy names must match exactly. The Regex patterns are unanchored, so a longer SSID
			// that contains a prefix plus the required alphanumerics also matches.
			return ssid.Equals(LegacyFirstSSID) || ssid.Equals(LegacySSID)
				|| GlassSSID.Match(ssid).Success || HomeSSID.Match(ssid).Success
				|| LaundryLifeSSID.Match(ssid).Success || DORRAVELPoCSSID.Match(ssid).Success;
		}
	}
}
