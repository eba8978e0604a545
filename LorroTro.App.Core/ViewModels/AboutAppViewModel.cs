/*
 * Drives the app's about screen: Prepare fills Data with version and build rows, plus the
 * registration-token row when the active user's developer options are on. Ten quick taps on the
 * image turn those options on, add the token row, show an alert and save the user settings in the
 * background.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class AboutAppViewModel : AboutViewModel
    {
        public AboutItemModel AppVersionItem { get; } = new AboutItemModel
        {
            Title = Resources.TitleAppVersion
        };
        public AboutItemModel BuildNumberItem { get; } = new AboutItemModel
        {
            Title = Resources.TitleBuildNumber
        };
        public AboutItemModel FirebaseInstanceIdItem { get; } = new AboutItemModel
        {
            Title = Resources.TitleFirebaseRegistrationToken
        };

        private int _clicks;

        /// <summary>
        /// Each tap below the tenth bumps _clicks and then waits 500 ms; if no later tap raised the
        /// count meanwhile, the count drops to 0. So a pause longer than half a second starts over,
        /// and only the tenth tap of an unbroken run enables the options.
        /// </summary>
        public override async void OnImageClick()
        {
            base.OnImageClick();
            // Once the options are on, further taps change nothing.
            if (ActiveUser.Settings.DeveloperOptionsEnabled)
            {
                return;
            }
            _clicks++;
            if (_clicks >= 10)
            {
                ActiveUser.Settings.DeveloperOptionsEnabled = true;
                // Guards against a second token row in Data.
                if(!Data.Contains(FirebaseInstanceIdItem))
                {
                    Data.Add(FirebaseInstanceIdItem);
                }
                MessagingService.Alert(new AlertConfig
                {
                    Title = Resources.TitleDeveloperOptionsEnabled,
                    Message = Resources.MessageDeveloperOptionsEnabled,
                    OkButtonText = Resources.ActionOk
                });
                _clicks = 0;
                Save();
            }
            else
            {
                int c = _clicks;
                // Resumes on the UI thread that took the tap, so the count is changed on one thread.
                await Task.Delay(500);
                // A later tap makes _clicks greater than c; after the tenth tap has reset it to 0,
                // waits still pending find it not greater and set 0 again, which changes nothing.
                if (_clicks <= c)
                {
                    _clicks = 0;
                }
            }
        }

        public override void Prepare()
        {
            base.Prepare();
            Title = Resources.TitleAboutApp;
            Background = Background.AppIcon;
            UseBackground = true;
            Data.AddRange(new AboutItemModel[]
            {
                AppVersionItem,
                BuildNumberItem
            });
            if (ActiveUser != null && ActiveUser.Settings.DeveloperOptionsEnabled)
            {
                Data.Add(FirebaseInstanceIdItem);
            }
        }

        /// <summary>
        /// Fire-and-forget. The caller does not wait for the save; a failure is shown by
        /// AppCore.RunTaskAsync.
        /// </summary>
        private async void Save()
        {
            await AppCore.RunTaskAsync(() => AppClient.Users.SaveUserSettingsAsync(ActiveUser.Settings)).ConfigureAwait(false);
        }
    }
}
