namespace LorroTro.DeviceSdk.Connectivity
{
    /// <summary>
    /// Configures the behaviour of device connectivity operations
    /// </summary>
    public class ConfiguratorConfiguration
    {
        /// <summary>
        /// Gets or sets the WiFi configuration
        /// </summary>
        public WiFiConfiguration WiFi { get; set; }
        /// <summary>
        /// Gets or sets the cloud host to set
        /// </summary>
        public string CloudHost { get; set; }
        /// <summary>
        /// Gets or sets the cloud port to set
        /// </summary>
        public int? CloudPort { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to include verbose logging messages
        /// </summary>
        public bool VerboseLogging { get; set; }
    }
}
