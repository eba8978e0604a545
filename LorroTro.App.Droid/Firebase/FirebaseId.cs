/*
 * Registers a service for the instance-ID event. Its token-refresh override only calls the base.
 */
using Android.App;
using Firebase.Iid;

namespace LorroTro.App.Droid.Firebase
{
    [Service]
    [IntentFilter(new[]
    {
        "com.google.firebase.INSTANCE_ID_EVENT",
    })]
    public class FirebaseId : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            base.OnTokenRefresh();
        }
    }
}
