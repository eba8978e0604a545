/*
 * Subscribes to "device:*.*" through the base client's SubscribeAsync, retrying every five seconds
 * after any exception until one call completes.
 */
using System;
using System.Threading.Tasks;
using LorroTro.Api;

namespace LorroTro.App.Extended.EventClient
{
    public interface IExtendedEventClient
    {
        void Subscribe();
    }

    public class ExtendedEventClient : LorroTro.Api.EventClient, IExtendedEventClient
    {
        public ExtendedEventClient(string apiKey, string apiSecret)
            : base(apiKey, apiSecret)
        {
        }

        /// <summary>
        /// Control returns to the caller at the first await, and callers get no task to await for
        /// completion.
        /// </summary>
        public async void Subscribe()
        {
            while (true)
            {
                try
                {
                    await SubscribeAsync("device:*.*").ConfigureAwait(false);
                    break;
                }
                catch (Exception)
                {
                    // Every exception type leads to another attempt, with no limit on attempts.
                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                }
            }
        }
    }
}
