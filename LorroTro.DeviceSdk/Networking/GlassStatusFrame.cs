namespace LorroTro.DeviceSdk.Networking
{
    /// <summary>
    /// A status reported by a Glass device; an acknowledgement carries the command code as status
    /// </summary>
    public class GlassStatusFrame : GlassFrame
    {
        /// <summary>
        /// Gets the status code
        /// </summary>
        public GlassStatus Status => (GlassStatus)Code;

        /// <summary>
        /// Gets the index of the status, for statuses reported in parts
        /// </summary>
        public int StatusIndex => Index;

        /// <summary>
        /// Initialises a new instance of the <see cref="GlassStatusFrame"/> class.
        /// </summary>
        /// <param name="status">The status code</param>
        /// <param name="statusIndex">The index of the status</param>
        /// <param name="payload">The status payload</param>
        public GlassStatusFrame(GlassStatus status, byte statusIndex, byte[] payload)
            : base(GlassFrameType.Status, (byte)status, statusIndex, payload) { }
    }
}
