/*
 * Holds a password and its confirmation. Each setter turns null into an empty string, raises
 * PropertyChanged for its own name, and then asks the users client to recompute CriteriaMet, so
 * the step's state follows whichever field changed last.
 */
using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Step for choosing a password: met when the confirmation matches and the password scores at
    /// least 60 (medium), the rule ChangePasswordViewModel applies.
    /// </summary>
    public class PasswordModel : PendingCriteriaModel
    {
        private string _confirmPassword = string.Empty;
        private string _password = string.Empty;

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                _confirmPassword = value ?? string.Empty;
                OnPropertyChanged(nameof(ConfirmPassword));
                Recalculate();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value ?? string.Empty;
                OnPropertyChanged(nameof(Password));
                Recalculate();
            }
        }

        public PasswordModel(string nextButtonText) : base(nextButtonText) { }

        /// <summary>
        /// Runs after either field changes, so editing the password after a matching confirmation
        /// can turn CriteriaMet back off.
        /// </summary>
        private void Recalculate()
        {
            var users = AppCore.AppClient.Users;

            CriteriaMet = users.DoPasswordsMatch(Password, ConfirmPassword) && users.CalculatePasswordSecurityScore(Password) >= 60;
        }
    }
}
