namespace LorroTro.DeviceSdk.Discovery
{
    /// <summary>
    /// Represents contextual data required by enumeration utilities
    /// </summary>
    public struct ScannerContext
    {
        /// <summary>
        /// Gets or sets the serial number to use during enumeration
        /// </summary>
        public long Serial { get; internal set; }

        /// <summary>
        /// Gets or sets the scanner configuration
        /// </summary>
        public ScannerConfiguration Configuration { get; internal set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="ScannerContext"/> struct.
        /// </summary>
        /// <param name="serial">The serial number</param>
        /// <param name="config">The scanner configuration</param>
        internal ScannerContext(long serial, ScannerConfiguration config)
        {
            // Both properties are set, so the struct is fully initialised before use.
            Serial = serial;
            Configuration = config;
        }
    }
}
