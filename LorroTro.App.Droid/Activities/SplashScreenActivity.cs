/*
 * Launcher activity that prepares app-wide services before MvvmCross starts. It sets up Sentry
 * crash reporting tagged with the installed version name. It hooks a handler that reports
 * unhandled Android exceptions as fatal, with the active user's details. It then registers the
 * Syncfusion license and sets up Firebase, and NoHistory keeps it off the back stack once it moves
 * on.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Firebase.Iid;
using MvvmCross.Droid.Support.V7.AppCompat;
using Sentry;
using Sentry.Protocol;
using Syncfusion.Licensing;
using LorroTro.App.Core;
using Debug = System.Diagnostics.Debug;

namespace LorroTro.App.Droid.Activities
{
    [Activity(
        MainLauncher = true,
        NoHistory = true,
        Theme = "@style/AppTheme.Splash")]
    public class SplashScreenActivity : MvxSplashScreenAppCompatActivity
    {
        /// <summary>
        /// Stops the crash handler being subscribed again when the process creates another splash
        /// instance.
        /// </summary>
        private static bool _hasAddedExceptionHandler;

        public SplashScreenActivity() : base(0)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Configure Sentry
            SentrySdk.Init(o =>
            {
                o.Dsn = new Dsn("https://SENTRY_PUBLIC_KEY@sentry.io/SENTRY_PROJECT_ID");
                o.Release = ApplicationContext.PackageManager
                    .GetPackageInfo(ApplicationContext.PackageName, 0)
                    .VersionName;
            });

            // Listen for critical exceptions
            if (!_hasAddedExceptionHandler)
            {
                // Hooked before base.OnCreate so it is already in place while the base activity
                // starts up. The static flag stops a later splash instance in the same process
                // from adding a second subscriber that would report each crash twice.
                AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
                _hasAddedExceptionHandler = true;
            }

            base.OnCreate(bundle);

            // Register the license
            SyncfusionLicenseProvider.RegisterLicense(
                "SYNCFUSION_LICENSE_KEY");

            // Configure Firebase
            ConfigureFirebase();
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                // Null-conditional access leaves Id, Username and Email null when no user is
                // active.
                scope.User = new User
                {
                    Id = AppCore.ActiveUser?.UUID.ToString(),
                    Username = AppCore.ActiveUser?.Username,
                    Email = AppCore.ActiveUser?.EmailAddress
                };
                scope.Level = SentryLevel.Fatal;
            });
            SentrySdk.CaptureException(e.Exception);
        }

        private void ConfigureFirebase()
        {
            if (!GetString(Resource.String.google_app_id).Equals("GOOGLE_APP_ID"))
            {
                throw new Exception("Invalid google-services.json provided.");
            }

            // GetToken blocks until the token is fetched, so it runs off the UI thread; the log
            // records only whether a token came back, not its value.
            Task.Run(() =>
            {
                var instance = FirebaseInstanceId.Instance;
                var token = instance.GetToken(GetString(Resource.String.gcm_defaultSenderId), "FCM");
                Android.Util.Log.Debug("TAG", $"Firebase token retrieved: {!string.IsNullOrEmpty(token)}");
            });

            // Notification channels exist only from Android 8.0 (API 26), so older versions stop
            // here.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            // Notifications posted with the id "general_messaging" appear under this
            // high-importance channel.
            var channel = new NotificationChannel("general_messaging",
                    GetString(Resource.String.channel_name_general_messaging),
                    NotificationImportance.High)
            {
                Description = GetString(Resource.String.channel_description_general_messaging),
                LightColor = ContextCompat.GetColor(this, Resource.Color.colorOrange)
            };

            var notificationManager = NotificationManager.FromContext(this);

            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
