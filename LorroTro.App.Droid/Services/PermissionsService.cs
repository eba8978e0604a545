/*
 * Checks and requests the two runtime permissions the app needs, fine location and writing
 * external storage, reading the grant state live from the application context on every access.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.Support.V4.Content;
using System.Collections.Generic;

namespace LorroTro.App.Droid.Services
{
    public class PermissionsService : IPermissionsService
    {
        #region - - - - - - Properties - - - - - -

        public bool AccessFineLocationGranted => ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.AccessFineLocation) == Permission.Granted;

        public bool HasAskedForPermissions { get; set; }

        public bool HasRequiredPermissions => AccessFineLocationGranted && WriteExternalStorageGranted;

        public bool WriteExternalStorageGranted => ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.WriteExternalStorage) == Permission.Granted;

        #endregion

        #region - - - - - - Methods - - - - - -

        public void AskForPermissions(Activity activity)
        {
            // Only missing permissions are requested: with location granted and storage not, the
            // array holds just WriteExternalStorage; the activity's result callback receives
            // request code 100.
            var permissionStrings = new List<string>();
            if (!AccessFineLocationGranted)
                permissionStrings.Add(Manifest.Permission.AccessFineLocation);

            if (!WriteExternalStorageGranted)
                permissionStrings.Add(Manifest.Permission.WriteExternalStorage);

            if (permissionStrings.Count > 0)
                activity.RequestPermissions(permissionStrings.ToArray(), 100);

            // Set even when nothing was missing and no request was made.
            HasAskedForPermissions = true;
        }

        #endregion
    }
}
