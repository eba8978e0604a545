/*
 * Turns each received push message into a system notification that opens the splash screen when
 * tapped. Title and body come from the notification part, or from the data part when the message
 * has no notification part.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Firebase.Messaging;
using LorroTro.App.Droid.Activities;
using Color = Android.Graphics.Color;

namespace LorroTro.App.Droid.Firebase
{
    [Service]
    [IntentFilter(new[]
    {
        "com.google.firebase.MESSAGING_EVENT",
    })]
    public class FirebaseMessaging : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // Call the base because we may not handle this message
            base.OnMessageReceived(message);

            SendNotification(notification: message.GetNotification(), data: message.Data);
        }

        private void SendNotification(RemoteMessage.Notification notification, IDictionary<string, string> data)
        {
            // A data-only message has no notification part; its title and body come from the data.
            string title = notification?.Title, body = notification?.Body;
            if (notification == null)
            {
                data?.TryGetValue("title", out title);
                data?.TryGetValue("body", out body);
            }

            // ClearTop on this intent clears any activities above an existing splash screen
            // instead of stacking another one on top.
            var navigationIntent = new Intent(this, typeof(SplashScreenActivity));
            navigationIntent.AddFlags(ActivityFlags.ClearTop);

            // On newer Android versions, a notification is only shown if a channel with this ID
            // already exists.
            var notificationBuilder = new NotificationCompat.Builder(this, "general_messaging");
            // A blank title falls back to the generic message string.
            notificationBuilder.SetContentTitle(string.IsNullOrWhiteSpace(title) ? GetString(Resource.String.message) : title);
            notificationBuilder.SetContentText(body);
            notificationBuilder.SetColor(new Color(ContextCompat.GetColor(this, Resource.Color.light_primary)));
            notificationBuilder.SetSmallIcon(Resource.Drawable.ic_notification);
            notificationBuilder.SetAutoCancel(true);
            notificationBuilder.SetPriority(NotificationCompat.PriorityHigh);
            // Request code 0 with OneShot lets the pending intent fire only once.
            notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, 0, navigationIntent, PendingIntentFlags.OneShot));
            notificationBuilder.SetStyle(new NotificationCompat.BigTextStyle());

            // The fixed ID 0 means each new notification replaces the one shown before it instead
            // of adding another.
            NotificationManager.FromContext(this).Notify(0, notificationBuilder.Build());
        }
    }
}
