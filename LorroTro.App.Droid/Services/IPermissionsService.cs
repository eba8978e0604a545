/*
 * Contract for requesting permissions from an activity, reporting which are granted and whether
 * they were already requested.
 */
using Android.App;

namespace LorroTro.App.Droid.Services
{
    public interface IPermissionsService
    {
        void AskForPermissions(Activity activity);
        bool HasRequiredPermissions { get; }
        bool AccessFineLocationGranted { get; }
        bool WriteExternalStorageGranted { get; }
        bool HasAskedForPermissions { get; set; }
    }
}
