/*
 * Plain data holder for one scanned Wi-Fi network and the password to use for it.
 */
namespace LorroTro.App.Core.Onboarding
{
	public class WifiItem
	{
		public string BSSID { get; set; }
		public int Frequency { get; set; }
		public string Password { get; set; }
		public int RSSI { get; set; }
		public string SSID { get; set; }
	}
}
