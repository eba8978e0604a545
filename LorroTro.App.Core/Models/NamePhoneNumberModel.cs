using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Last sign-up step: the user's names and phone number; met once the given name is valid.
    /// </summary>
    public class NamePhoneNumberModel : PendingCriteriaModel
    {
        private string _givenName = string.Empty;

        public string FamilyName { get; set; } = string.Empty;

        public string GivenName
        {
            get => _givenName;
            set
            {
                _givenName = value ?? string.Empty;
                OnPropertyChanged(nameof(GivenName));
                CriteriaMet = AppCore.AppClient.Users.IsNameValid(_givenName);
            }
        }

        public string PhoneNumber { get; set; } = string.Empty;

        public NamePhoneNumberModel(string nextButtonText) : base(nextButtonText) { }
    }
}
