/*
 * Reports and changes the app's light or dark appearance through AppCompatDelegate's night mode,
 * telling the static Activity listener after each change.
 */
using Android.Content.Res;
using Android.Support.V7.App;
using LorroTro.App.Core.Services;
using LorroTro.App.Data.Schema;
using LorroTro.App.Droid.Interfaces;

namespace LorroTro.App.Droid.Services
{
    public class StylingService : IStylingService
    {
        #region - - - - - - Properties - - - - - -

        public DarkModeStyle DarkModeCapabilities
        {
            get
            {
                // Dark is always offered; Auto, which follows the system, is added only from
                // Android P on.
                var capabilities = DarkModeStyle.Dark;
                if (DoesSupportNativeDarkMode)
                    capabilities |= DarkModeStyle.Auto;

                return capabilities;
            }
        }

        public DarkModeStyle DarkModeStyle
        {
            get
            {
                // Reads the current night bit, so the getter returns Dark or Light only, never
                // Auto, even right after Auto was set.
                if (Android.App.Application.Context.Resources.Configuration.UiMode.HasFlag(UiMode.NightYes))
                    return DarkModeStyle.Dark;

                return DarkModeStyle.Light;
            }

            set
            {
                switch (value)
                {
                    case DarkModeStyle.Light:
                        AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
                        break;
                    case DarkModeStyle.Dark:
                        AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightYes;
                        break;
                    case DarkModeStyle.Auto:
                        AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightFollowSystem;
                        break;
                    // Any other value leaves the night mode unchanged and the listener is not
                    // told.
                    default:
                        return;
                }

                Activity?.OnStyleChanged();
            }
        }

        public DarkModeStyle DefaultDarkModeStyle => DoesSupportNativeDarkMode ? DarkModeStyle.Auto : DarkModeStyle.Light;

        public bool DoesSupportNativeDarkMode => Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P;

        public static IStyleChanger Activity { get; set; }

        #endregion
    }
}
