/*
 * Binds the developer-options switch straight to the user settings, with no backing field of its
 * own, and saves the settings whenever the value actually changes.
 */
using LorroTro.App.Core.Base;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Models
{
    public class DeveloperOptionsModel : BaseModel
    {
        #region Public Properties

        public string DeveloperOptionsEnabledHint => Resources.HintDeveloperOptionsEnabled;

        public bool DeveloperOptionsEnabled
        {
            get
            {
                return AppCore.ActiveUser.Settings.DeveloperOptionsEnabled;
            }

            set
            {
                // An unchanged value returns early, so no notification or save happens.
                if (AppCore.ActiveUser.Settings.DeveloperOptionsEnabled == value)
                {
                    return;
                }

                AppCore.ActiveUser.Settings.DeveloperOptionsEnabled = value;

                OnPropertyChanged(nameof(DeveloperOptionsEnabled));

                // The save follows the notification, so the bound view updates before settings are
                // written.
                AppCore.SaveUserSettings();
            }
        }

        #endregion
    }
}
