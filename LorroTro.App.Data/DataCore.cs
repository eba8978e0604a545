using LorroTro.App.Data.Schema;

namespace LorroTro.App.Data
{
    /// <summary>
    /// Static holder for process-wide configuration the data layer reads.
    /// </summary>
    public class DataCore
    {
        /// <summary>
        /// Must be set before the first MainContext is configured; otherwise OnConfiguring throws.
        /// </summary>
        public static RuntimePlatform RuntimePlatform { get; set; }

        /// <summary>
        /// Folder of the database file; null keeps the platform's folder. Set by tests and hosts.
        /// </summary>
        public static string DatabaseFolder { get; set; }
    }
}
