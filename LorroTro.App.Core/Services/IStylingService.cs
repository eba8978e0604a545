/*
 * Dark mode styling: the styles the platform can do, the current settable style, the default
 * style, and whether native dark mode is supported.
 */
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Services
{
    public interface IStylingService
    {
        #region Properties

        DarkModeStyle DarkModeCapabilities { get; }

        DarkModeStyle DarkModeStyle { get; set; }

        DarkModeStyle DefaultDarkModeStyle { get; }

        bool DoesSupportNativeDarkMode { get; }

        #endregion
    }
}
