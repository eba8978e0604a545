namespace LorroTro.DeviceSdk.Connectivity
{
    /// <summary>
    /// Represents contextual data required by configuration utilities
    /// </summary>
    public struct ConfiguratorContext
    {
        /// <summary>
        /// Gets or sets the serial number to use during configuration
        /// </summary>
        public long Serial { get; internal set; }

        /// <summary>
        /// Gets or sets the configurator configuration
        /// </summary>
        public ConfiguratorConfiguration Configuration { get; internal set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="ConfiguratorContext"/> struct.
        /// </summary>
        /// <param name="serial">The serial number</param>
        /// <param name="config">The configurator configuration</param>
        internal ConfiguratorContext(long serial, ConfiguratorConfiguration config)
        {
            // Both fields are assigned, as a struct constructor requires, so the context is
            // complete from construction.
            Serial = serial;
            Configuration = config;
        }
    }
}
