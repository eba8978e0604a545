/*
 * Entry point for cloud onboarding. It checks the scanned device's state, picks a random serial,
 * then passes the stored configuration and that serial to the device's own onboarder. Exceptions
 * from that onboarder reach the caller unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.DeviceSdk.Discovery;

namespace LorroTro.DeviceSdk.Cloud
{
    public class Onboarder
    {
        private OnboarderConfiguration _config;

        public async Task OnboardAsync(IScannedDevice device, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A device whose state is None or Cloud is refused here, before any onboarder is
            // created.
            if(device.State == DeviceState.None)
                throw new InvalidOperationException("The device is not configured for connectivity");

            if(device.State == DeviceState.Cloud)
                throw new InvalidOperationException("The device is already onboarded");

            // Next's upper bound is exclusive, so the serial lies between 0 and 65534.
            ushort serial = (ushort)new Random().Next(0, ushort.MaxValue);

            var onboarder = device.GetOnboarder();
            try
            {
                await onboarder.OnboardAsync(new OnboarderContext
                {
                    Configuration = _config,
                    Serial        = serial
                });
            }
            catch(Exception)
            {
                throw;
            }
        }

        public Onboarder(OnboarderConfiguration config)
        {
            _config = config;
        }
    }
}
