/*
 * Callers outside the assembly can only read this context, because its serial and configuration
 * are set through internal setters or the internal constructor.
 */
namespace LorroTro.DeviceSdk.Cloud
{
    public struct OnboarderContext
    {
        public long Serial { get; internal set; }
        public OnboarderConfiguration Configuration { get; internal set; }

        internal OnboarderContext(long serial, OnboarderConfiguration config)
        {
            Serial = serial;
            Configuration = config;
        }
    }
}
