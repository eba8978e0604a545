/*
 * Holds an editable copy of the signed-in user's given name, family name and phone number, and
 * enables saving only when that copy is valid and differs from ActiveUser. Each setter re-runs
 * Recalculate, so CriteriaMet always reflects the latest edit. Once AddEventHandlers has run,
 * changes on ActiveUser are copied back into the editable fields, which overwrites unsaved edits.
 * Appearing and swipe-refresh both request the current user from the client, and saving sends the
 * three fields through Users.EditCurrentUserAsync. Long-running calls go through
 * AppCore.RunTaskAsync, whose boolean result decides whether a success message is shown.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using LorroTro.Api;
using LorroTro.Api.Entities;
using LorroTro.App.Client;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for CriteriaMet; only Recalculate assigns it from inside this class.
        /// </summary>
        private bool _criteriaMet;
        private string _familyName = string.Empty;
        private bool _isRefreshing;
        private string _givenName = string.Empty;
        private string _phoneNumber = string.Empty;

        /// <summary>
        /// The fields are seeded from ActiveUser one at a time, and each setter re-runs
        /// Recalculate, so CriteriaMet can be briefly true mid-way. It settles to false once all
        /// three match ActiveUser.
        /// </summary>
        public ProfileViewModel()
        {
            GivenName = ActiveUser.GivenName;
            FamilyName = ActiveUser.FamilyName;
            PhoneNumber = ActiveUser.PhoneNumber;
        }

        public string ChangePasswordButtonText => Resources.ActionChangePassword;

        /// <summary>
        /// Each read of this property builds a new MvxCommand; the same holds for the other command
        /// properties that use an expression body.
        /// </summary>
        public IMvxCommand ChangePasswordClickCommand => new MvxCommand(ChangePassword_Click);

        public bool CriteriaMet
        {
            get
            {
                return _criteriaMet;
            }

            set
            {
                _criteriaMet = value;
                RaisePropertyChanged(() => CriteriaMet);
            }
        }

        /// <summary>
        /// Shows the username alone, or the username plus the email address when the address is
        /// non-blank and differs. Example: Username "u1" and EmailAddress "e1" give "u1, e1"; if
        /// both were "u1" the result is just "u1".
        /// </summary>
        public string EmailAddressTitle
        {
            get
            {
                var emailAddress = !string.IsNullOrWhiteSpace(ActiveUser.EmailAddress) && !ActiveUser.Username.Equals(ActiveUser.EmailAddress) ? ", " + ActiveUser.EmailAddress : string.Empty;
                return ActiveUser.Username + emailAddress;
            }
        }

        public string FamilyNameHint => Resources.HintLastName;

        public string FamilyName
        {
            get
            {
                return _familyName;
            }

            set
            {
                _familyName = value;
                RaisePropertyChanged(() => FamilyName);
                Recalculate();
            }
        }

        public string GivenNameHint => Resources.HintFirstNames;

        public string GivenName
        {
            get
            {
                return _givenName;
            }

            set
            {
                _givenName = value;
                RaisePropertyChanged(() => GivenName);
                Recalculate();
            }
        }

        /// <summary>
        /// Computed on each read; it is re-raised when ActiveUser.GivenName changes, so the
        /// greeting follows the name.
        /// </summary>
        public string Greeting => AppClient.PersonalizationService.GetGreeting(true);

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public IMvxCommand LogoutButtonClickCommand => new MvxCommand(Logout_Click);

        public string PhoneNumberHint => Resources.HintPhoneNumber;

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }

            set
            {
                _phoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
                Recalculate();
            }
        }

        public IMvxCommand RefreshCommand => new MvxCommand(SwipeRefresh_Refresh);

        public string SaveButtonText => Resources.ActionSave;

        public IMvxCommand SaveClickCommand => new MvxCommand(Save_Click);

        public override string Title => Resources.TitleProfile;

        public string YourInformationHint => Resources.HintYourInformation;

        /// <summary>
        /// Keeps the editable fields in step with ActiveUser. Each assignment goes through a
        /// setter, so it also raises that property's change event and re-runs Recalculate.
        /// </summary>
        private void ActiveUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ActiveUser.FamilyName):
                    FamilyName = ActiveUser.FamilyName;
                    break;

                case nameof(ActiveUser.GivenName):
                    GivenName = ActiveUser.GivenName;
                    RaisePropertyChanged(() => Greeting);
                    break;

                case nameof(ActiveUser.PhoneNumber):
                    PhoneNumber = ActiveUser.PhoneNumber;
                    break;

                case nameof(ActiveUser.EmailAddress):
                // Username and EmailAddress both feed EmailAddressTitle, so either change must
                // refresh it.
                case nameof(ActiveUser.Username):
                    RaisePropertyChanged(() => EmailAddressTitle);
                    break;
            }
        }

        private void ChangePassword_Click()
        {
            // The navigation task is not awaited, so the click handler returns at once.
            NavigationService.Navigate<ChangePasswordViewModel>().ConfigureAwait(false);
        }

        private void Logout_Click()
        {
            var alert = new AlertConfig()
            {
                Title = Resources.TitleConfirmLogout,
                Message = Resources.MessageConfirmLogout,
                OkButtonText = Resources.ActionLogout,
                CancelButtonText = Resources.ActionStay,
                OkButtonClickAction = Logout
            };

            MessagingService.Alert(alert);
        }

        /// <summary>
        /// The loading overlay is hidden whether or not the update succeeded. Only a true result
        /// from RunTaskAsync shows the success snackbar.
        /// </summary>
        private async void Save_Click()
        {
            MessagingService.ShowLoading(Resources.MessagingUpdatingProfile);
            var success = await AppCore.RunTaskAsync(UpdateUserAsync).ConfigureAwait(false);
            MessagingService.HideLoading();

            if (success)
            {
                MessagingService.Snackbar(Resources.MessageProfileUpdateSuccessful);
            }
        }

        private async void SwipeRefresh_Refresh()
        {
            IsRefreshing = true;
            // IsRefreshing stays true until the user record is fetched.
            await AppCore.RunTaskAsync(AppClient.Users.GetCurrentUserAsync).ConfigureAwait(false);
            IsRefreshing = false;
        }

        /// <summary>
        /// Must be paired with RemoveEventHandlers; otherwise the handler stays attached to
        /// ActiveUser after this view model is done.
        /// </summary>
        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            ActiveUser.PropertyChanged += ActiveUser_PropertyChanged;
        }

        /// <summary>
        /// The result of LogoutAsync is discarded, so navigation to the login screen happens even
        /// when RunTaskAsync reports failure. The loading overlay is hidden after that navigation
        /// call.
        /// </summary>
        public async void Logout()
        {
            MessagingService.ShowLoading(Resources.MessagingSigningOut);
            await AppCore.RunTaskAsync(AppClient.Accounts.LogoutAsync).ConfigureAwait(false);
            NavigationService.Navigate<LoginViewModel>();
            MessagingService.HideLoading();
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            ActiveUser.PropertyChanged -= ActiveUser_PropertyChanged;
        }

        /// <summary>
        /// Sends only the three editable fields. Recalculate afterwards compares them with
        /// ActiveUser again, so CriteriaMet turns false if ActiveUser now holds the saved values.
        /// </summary>
        public async Task UpdateUserAsync()
        {
            var userEditEntity = new UserEditEntity()
            {
                FamilyName = FamilyName,
                GivenName = GivenName,
                PhoneNumber = PhoneNumber
            };

            await AppClient.Users.EditCurrentUserAsync(userEditEntity).ConfigureAwait(false);
            Recalculate();
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            // Asks for the current user every time the view appears; any resulting ActiveUser
            // changes reach the fields through ActiveUser_PropertyChanged.
            await AppCore.RunTaskAsync(AppClient.Users.GetCurrentUserAsync).ConfigureAwait(false);
        }

        /// <summary>
        /// A blank given name always blocks saving. Otherwise saving is allowed when any field
        /// differs from ActiveUser. Example: GivenName "Ann" equals ActiveUser's "Ann", but
        /// FamilyName "Lee" differs from "Li", so the result is true; with all three equal it is
        /// false.
        /// </summary>
        private void Recalculate()
        {
            CriteriaMet = !string.IsNullOrWhiteSpace(GivenName) && (!GivenName.Equals(ActiveUser.GivenName)
                || !FamilyName.Equals(ActiveUser.FamilyName)
                || !PhoneNumber.Equals(ActiveUser.PhoneNumber));
        }
    }
}
