namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A command sent to a Glass device
    /// </summary>
    public class GlassCommandFrame : GlassFrame
    {
        /// <summary>
        /// Gets the command
        /// </summary>
        public GlassCommand Command => (GlassCommand)Code;

        /// <summary>
        /// Gets the serial of the command
        /// </summary>
        public byte Serial => Index;

        /// <summary>
        /// Initialises a new instance of the <see cref="GlassCommandFrame"/> class.
        /// </summary>
        /// <param name="command">The command</param>
        /// <param name="payload">The command payload</param>
        /// <param name="serial">The serial of the command</param>
        public GlassCommandFrame(GlassCommand command, byte[] payload, byte serial)
            : base(GlassFrameType.Command, (byte)command, serial, payload) { }
    }
}
