using Android.Content;
using LorroTro.App.Core.Services;

namespace LorroTro.App.Droid.Services
{
    /// <summary>
    /// Puts plain text on the Android clipboard, labelled with the app's name.
    /// </summary>
    public class ClipboardService : IClipboardService
    {
        #region - - - - - - Properties - - - - - -

        /// <summary>
        /// The system clipboard, through the application context.
        /// </summary>
        public ClipboardManager ClipboardManager => (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);

        #endregion

        #region - - - - - - Methods - - - - - -

        /// <summary>
        /// Replaces what the clipboard held.
        /// </summary>
        public void CopyToClipboard(string toCopy)
        {
            ClipboardManager.PrimaryClip = ClipData.NewPlainText(Android.App.Application.Context.GetString(Resource.String.AppName), toCopy);
        }

        #endregion
    }
}
