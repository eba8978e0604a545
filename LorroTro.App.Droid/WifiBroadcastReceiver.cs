/*
 * Raises the Received event for every broadcast, passing neither the context nor the intent to
 * handlers.
 */
using Android.Content;
using System;
using LorroTro.App.Droid.Services;

namespace LorroTro.App.Droid
{

    public class WifiBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler Received;

        public override void OnReceive(Context context, Intent intent)
        {
            Received?.Invoke(this, EventArgs.Empty);
           
        }
    } 
}
