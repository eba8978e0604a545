using System.Timers;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Edits the Wi-Fi password saved for device setup, which onboarding offers again. Like
    /// VariantBlacklistModel it saves 2 s after the first change of a burst.
    /// </summary>
    public class SetupAssistanceModel : TextInputModel
    {
        public SetupAssistanceModel()
        {
            EnterTextHint = Resources.HintEnterWifiPassword;
            Hint = Resources.HintWifiPassword;
            Result = AppCore.ActiveUser.Settings.WifiPassword;
            InputType = InputType.Default;
            Icon = Icon.Wifi;

            var saveUserTimer = new Timer(2000) { AutoReset = false };

            saveUserTimer.Elapsed += (sender, e) => AppCore.SaveUserSettings();
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != nameof(Result))
                {
                    return;
                }

                AppCore.ActiveUser.Settings.WifiPassword = Result;
                saveUserTimer.Enabled = true;
            };
        }
    }
}
