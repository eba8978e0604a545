/*
 * Holds an email address typed by the user and marks the step as complete only when the user
 * service accepts it. Each change trims the text, raises a change notification and re-runs the
 * check, which sets the inherited CriteriaMet flag.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Models
{
    public class EmailAddressModel : PendingCriteriaModel
    {
        private string _emailAddress = string.Empty;

        public string EmailAddressHint => Resources.HintEmailAddress;

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                value = value ?? string.Empty;

                if (_emailAddress.Equals(value))
                {
                    return;
                }

                _emailAddress = value.Trim();

                OnPropertyChanged(nameof(EmailAddress));

                Recalculate();
            }
        }

        public string EnterEmailAddressHint => Resources.HintEnterEmailAddress;

        public EmailAddressModel(string nextButtonText) : base(nextButtonText) { }

        private void Recalculate()
        {
            CriteriaMet = AppCore.AppClient.Users.IsEmailAddressValid(EmailAddress);
        }
    }
}
