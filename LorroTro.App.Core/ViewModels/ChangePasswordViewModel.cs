/*
 * A change-password form. Each of the three password setters turns null into an empty string,
 * ignores an unchanged value and then calls Recalculate, which rates the new password, picks a
 * strength title and sets CriteriaMet. Prepare creates the change button's command. That command
 * sends the current and new password through RunTaskAsync under a loading indicator. On success it
 * shows an alert whose dismissal closes the screen.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        private bool _criteriaMet;
        private string _confirmNewPassword = string.Empty;
        private string _currentPassword = string.Empty;
        private string _newPassword = string.Empty;
        /// <summary>
        /// Starts at the same title that Recalculate sets for an empty new password, so the form
        /// matches that state before any typing.
        /// </summary>
        private string _passwordSecurityTitle = Resources.TitleEmpty;
        private int _passwordSecurity;
        private bool _showPassword;

        public string ChangePasswordButtonText
            => Resources.ActionChangePassword;

        public IMvxCommand ChangePasswordButtonClickCommand { get; private set; }

        public string ConfirmNewPasswordHint
            => Resources.HintConfirmNewPassword;

        public string ConfirmNewPassword
        {
            get => _confirmNewPassword;
            set
            {
                // Null becomes empty, so Equals and the Length check in Recalculate never see
                // null.
                value = value ?? string.Empty;

                if (_confirmNewPassword.Equals(value))
                    return;

                _confirmNewPassword = value;
                RaisePropertyChanged(() => ConfirmNewPassword);

                // Recalculate runs after any of the three fields changes, since CriteriaMet
                // depends on all of them.
                Recalculate();
            }
        }

        public bool CriteriaMet
        {
            get => _criteriaMet;
            set
            {
                if (_criteriaMet == value)
                    return;

                _criteriaMet = value;
                RaisePropertyChanged(() => CriteriaMet);
            }
        }

        public string CurrentPasswordHint
            => Resources.HintCurrentPassword;

        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                value = value ?? string.Empty;

                if (_currentPassword.Equals(value))
                    return;

                _currentPassword = value;
                RaisePropertyChanged(() => CurrentPassword);

                Recalculate();
            }
        }

        public string EnterChangePasswordHint
            => Resources.HintEnterChangePassword;

        public string NewPasswordHint
            => Resources.HintNewPassword;

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                value = value ?? string.Empty;

                if (_newPassword.Equals(value))
                    return;

                _newPassword = value;
                RaisePropertyChanged(() => NewPassword);

                Recalculate();
            }
        }

        public string PasswordSecurityHint
            => Resources.HintPasswordSecurity;

        public string PasswordSecurityTitle
        {
            get => _passwordSecurityTitle;
            set
            {
                value = value ?? string.Empty;

                if (_passwordSecurityTitle.Equals(value))
                    return;

                _passwordSecurityTitle = value;
                RaisePropertyChanged(() => PasswordSecurityTitle);
            }
        }

        public int PasswordSecurity
        {
            get => _passwordSecurity;
            set
            {
                if (_passwordSecurity == value)
                    return;

                _passwordSecurity = value;
                RaisePropertyChanged(() => PasswordSecurity);
                // Listeners of the title are notified too whenever the score changes.
                RaisePropertyChanged(() => PasswordSecurityTitle);
            }
        }

        public string ShowPasswordHint
            => Resources.ActionShowPassword;

        public bool ShowPassword
        {
            get => _showPassword;
            set
            {
                if (_showPassword == value)
                    return;

                _showPassword = value;
                RaisePropertyChanged(() => ShowPassword);
            }
        }

        /// <summary>
        /// Only the current and new password are sent; the confirmation takes part only in
        /// CriteriaMet.
        /// </summary>
        private async void ChangePassword_Click()
        {
            MessagingService.ShowLoading(Resources.MessagingChangingPassword);

            var success = await AppCore.RunTaskAsync(() => ApiClient.Users.ChangePasswordAsync(CurrentPassword, NewPassword)).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (!success)
                return;

            // NavigationService.Close runs only once the user dismisses the success alert.
            MessagingService.Alert(new AlertConfig
            {
                Title = Resources.TitleChangePasswordSuccess,
                Message = Resources.MessageChangePasswordSuccessful,
                OkButtonText = Resources.ActionOk,
                DismissedAction = () => NavigationService.Close(this)
            });
        }

        public override void Prepare()
        {
            base.Prepare();

            ChangePasswordButtonClickCommand = new MvxCommand(ChangePassword_Click);

            Title = Resources.TitleChangePassword;
        }

        private void Recalculate()
        {
            // An empty new password resets the score and title and fails the criteria without
            // calling the scoring method.
            if (NewPassword.Length < 1) {
                PasswordSecurity = 0;
                PasswordSecurityTitle = Resources.TitleEmpty;
                CriteriaMet = false;
                return;
            }

            PasswordSecurity = AppClient.Users.CalculatePasswordSecurityScore(NewPassword);

            // The score bands are: below 50 Very Weak, 50 to 59 Weak, 60 to 79 Medium, 80 to 99
            // Strong, and 100 and up Very Strong. Example: a score of 65 passes the first two
            // tests and stops at the third, giving Medium.
            if (PasswordSecurity < 50)
                PasswordSecurityTitle = Resources.TitleVeryWeak;
            else if (PasswordSecurity < 60)
                PasswordSecurityTitle = Resources.TitleWeak;
            else if (PasswordSecurity < 80)
                PasswordSecurityTitle = Resources.TitleMedium;
            else if (PasswordSecurity < 100)
                PasswordSecurityTitle = Resources.TitleStrong;
            else
                PasswordSecurityTitle = Resources.TitleVeryStrong;

            // The criteria need a current password that is not blank, a confirmation that
            // DoPasswordsMatch accepts, and a score of at least 60. So a Weak password, such as
            // one scoring 59, fails, while Medium and above can pass. A current password of only
            // spaces also fails.
            CriteriaMet = !(String.IsNullOrWhiteSpace(CurrentPassword)) && AppClient.Users.DoPasswordsMatch(NewPassword, ConfirmNewPassword) && PasswordSecurity >= 60;
        }
    }
}
