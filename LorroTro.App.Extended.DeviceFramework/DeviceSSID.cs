using System.Text.RegularExpressions;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Extended.DeviceFramework
{    
    /// <summary>
    /// Recognises the SSIDs of each LorroTro hardware variant.
    /// </summary>
    public static class DeviceSSID
    {
        #region Static IPv4 Access Points
        public const string GlassIP = "192.168.1.1";
        public const string PhoenixIP = "192.168.1.1";
        public const string PhoenixV2IP = "192.168.4.1";
        public const string LegacyIP = "192.168.1.100";
        public const string LorroTroV1IP = "192.168.1.100";
        #endregion

        #region SSIDs
        public static readonly Regex DorravelPoc = new Regex("DORRAVEL-PoC-[0-9a-zA-Z]{4}");
        /// <summary>
        /// Unanchored, so the six characters may sit anywhere in a longer name; this also matches
        /// the prefix of "LORROTRO-HOME-xxxx" only if six alphanumerics follow directly.
        /// </summary>
        public static readonly Regex Glass = new Regex(@"LORROTRO[0-9a-zA-Z]{6}");
        public static readonly Regex Home = new Regex("LORROTRO-HOME-[0-9a-zA-Z]{4}");
        public static readonly Regex LaundryLife = new Regex("LAUNDRY-LIFE-[0-9a-zA-Z]{4}");
        public const string Legacy = "PTS-WiFi";
        public const string LorroTroV1 = "wifino1";
        #endregion

        public static bool IsLorroTroDevice(string ssid)
        {
            if (string.IsNullOrWhiteSpace(ssid))
                return false;

            // Exact, case-sensitive comparison; "WIFINO1" is not accepted.
            if (ssid.Equals(LorroTroV1))
                return true;

            if (ssid.Equals(Legacy))
                return true;

            if (DorravelPoc.Match(ssid).Success)
                return true;

            if (Glass.Match(ssid).Success)
                return true;

            if (Home.Match(ssid).Success)
                return true;

            if (LaundryLife.Match(ssid).Success)
                return true;
            return false;
        }

        public static bool IsLorroTroDevice(string ssid, string variantBlacklist)
        {
            // An empty or whitespace SSID is never a device, whatever the list says.
            if (string.IsNullOrWhiteSpace(ssid))
                return false;

            // With no list given, every variant is accepted, including LaundryLife and
            // DorravelPoc.
            if (string.IsNullOrWhiteSpace(variantBlacklist))
                return IsLorroTroDevice(ssid);

            if (ssid.Equals(LorroTroV1))
                return true;

            if (ssid.Equals(Legacy))
                return true;

            if (Glass.Match(ssid).Success)
                return true;

            if (Home.Match(ssid).Success)
                return true;

            // Lowercased so an uppercase list still matches the lowercase hex codes; the test is a
            // substring search, so codes need no separator.
            variantBlacklist = variantBlacklist.ToLower();

            // Accept a LAUNDRY LIFE SSID only if its variant is listed
            if (variantBlacklist.Contains(DeviceVariant.LaundryLife))
                if (LaundryLife.Match(ssid).Success)
                    return true;

            // Accept a DORRAVEL POC SSID only if its variant is listed
            if (variantBlacklist.Contains(DeviceVariant.DorravelPoc))
                if (DorravelPoc.Match(ssid).Success)
                    return true;


            return false;
        }
    }    
}
