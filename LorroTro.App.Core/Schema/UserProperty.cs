/*
 * String keys for user properties: dark mode, decimal places, energy tariff, default date range
 * and time format, all lowercase with underscores.
 */
namespace LorroTro.App.Core.Schema
{
    public static class UserProperty
    {
        public const string DarkModeUserProperty = "dark_mode";
        public const string DecimalPlacesUserProperty = "decimal_places";
        public const string EnergyTariffUserProperty = "energy_tariff";
        public const string DefaultDateRangeUserProperty = "default_date_range";
        public const string TimeFormatUserProperty = "time_format";
    }
}
