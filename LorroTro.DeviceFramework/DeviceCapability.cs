namespace LorroTro.DeviceFramework
{
    /// <summary>
    /// Contains the names of well-known device capabilities.
    /// </summary>
    public static class DeviceCapability
    {
        /// <summary>
        /// The device supports the remote identify/blink command.
        /// </summary>
        public const string RemoteIdentify = "RemoteIdentify";

        /// <summary>
        /// The device supports remote firmware upgrades.
        /// </summary>
        public const string RemoteUpgrade = "RemoteUpgrade";

        /// <summary>
        /// The device supports remote reset operations.
        /// </summary>
        public const string RemoteReset = "RemoteReset";

        /// <summary>
        /// The device supports remote reboot operations.
        /// </summary>
        public const string RemoteReboot = "RemoteReboot";

        /// <summary>
        /// The device supports remote debug commands.
        /// </summary>
        public const string RemoteDebug = "RemoteDebug";
    }
}
