/*
 * Fixed variant codes; DeviceSSID lowercases a caller's list before searching it for these, so
 * codes must stay lowercase to match.
 */
namespace LorroTro.App.Extended.DeviceFramework
{
    public static class DeviceVariant
    {
        public const string Default = "00000000";
        public const string GlassTwoGang = "00000001";
        public const string GlassThreeGang = "00000002";
        public const string LaundryLife = "000f4240";
        public const string DorravelPoc = "000f42a4";
    }
}
