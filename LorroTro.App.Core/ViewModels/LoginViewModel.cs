/*
 * Drives the login screen in two modes: a magic link sent for a username, or a username and
 * password. Every mode-dependent label, hint and the CriteriaMet flag is computed from
 * UseMagicLink. The main command either starts a magic link or logs in directly. Starting a link
 * stores its username and verification UUID on AppClient.Accounts and starts the check loop.
 * Prepare wires the commands, restores a pending link's username and subscribes to
 * MagicLinkCompleted, and ViewDestroy unsubscribes. A matching completed link is exchanged for a
 * session; after the welcome alert is dismissed, the login is logged and the main screen opens.
 */
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;
using LorroTro.App.Client.Events;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.ViewModels
{
    public class LoginViewModel :
        BaseViewModel
    {
        #region Fields

        /// <summary>
        /// The screen starts in magic-link mode.
        /// </summary>
        private bool _useMagicLink = true;

        /// <summary>
        /// Both text fields start empty rather than null, so the setters' Equals calls always have
        /// an instance to call on.
        /// </summary>
        private string _password = string.Empty;
        private string _username = string.Empty;
        private bool _showPassword;

        #endregion Fields

        #region Properties

        /// <summary>
        /// In magic-link mode only the username is validated, and the password is ignored.
        /// </summary>
        public bool CriteriaMet
        {
            get
            {
                if (UseMagicLink)
                {
                    return AppClient.Users.IsUsernameValid(Username);
                }
                else
                {
                    return AppClient.Users.IsUsernameValid(Username) &&
                        AppClient.Users.IsPasswordValid(Password);
                }
            }
        }

        public string EnterUsernamePasswordHint
        {
            get
            {
                if (UseMagicLink)
                {
                    return Resources.HintEnterUsername;
                }
                else
                {
                    return Resources.HintEnterUsernamePassword;
                }
            }
        }

        public string ForgottenPasswordButtonText
        {
            get => Resources.MessageForgottenPassword;
        }

        public IMvxCommand ForgottenPasswordButtonClickCommand { get; private set; }

        public string Greeting
        {
            get => AppClient.PersonalizationService.GetGreeting(false);
        }

        public string MainButtonText
        {
            get
            {
                if (UseMagicLink)
                {
                    return Resources.ActionGetMagicLink;
                }
                else
                {
                    return Resources.ActionLogin;
                }
            }
        }

        public IMvxCommand MainButtonClickCommand { get; private set; }

        public string Password
        {
            get => _password;
            set
            {
                // A null value from a binding is stored as an empty string.
                value = value ?? string.Empty;

                if (_password.Equals(value))
                    return;

                _password = value;

                RaisePropertyChanged(() => Password);
                // CriteriaMet depends on the password when the screen is in password mode, so it
                // is re-raised with every change.
                RaisePropertyChanged(() => CriteriaMet);
            }
        }

        public string PasswordHint { get => Resources.HintPassword; }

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

        public string ShowPasswordHint
        {
            get => Resources.ActionShowPassword;
        }

        public string SignUpButtonText
        {
            get => Resources.MessageSignUp;
        }

        public IMvxCommand SignUpButtonClickCommand { get; private set; }

        public string SubGreeting
        {
            get => Resources.SubGreeting;
        }

        public IMvxCommand ToggleMagicLinkButtonClickCommand { get; private set; }

        public string ToggleMagicLinkButtonText
        {
            get
            {
                if (UseMagicLink)
                {
                    return Resources.ActionUsePassword;
                }
                else
                {
                    return Resources.ActionUseMagicLink;
                }
            }
        }

        public bool UseMagicLink
        {
            get => _useMagicLink;
            set
            {
                if (_useMagicLink == value)
                    return;

                _useMagicLink = value;

                // CriteriaMet, the hint, both button texts and the toggle state all depend on this
                // flag, so each one is notified.
                RaisePropertyChanged(() => CriteriaMet);
                RaisePropertyChanged(() => EnterUsernamePasswordHint);
                RaisePropertyChanged(() => MainButtonText);
                RaisePropertyChanged(() => ToggleMagicLinkButtonText);
                RaisePropertyChanged(() => UseMagicLink);
            }
        }

        public string UsernameHint { get => Resources.HintUsername; }

        public string Username
        {
            get => _username;
            set
            {
                value = value ?? string.Empty;

                // Equality is checked before trimming. Setting " ann " while "ann" is stored
                // therefore stores "ann" again and still raises both notifications.
                if (_username.Equals(value))
                    return;

                _username = value.Trim();

                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => CriteriaMet);
            }
        }

        #endregion Properties

        #region Event handling

        private void Accounts_MagicLinkCompleted(object sender, MagicLinkClickedEventArgs e)
        {
            // Login screens left under home are still subscribed: the first one to take the link
            // clears the pending link, and the others leave it.
            if (e.VerificationUUID != AppClient.Accounts.ActiveMagicLinkVerificationUUID)
                return;

            // A failed link only shows an alert; the pending username and UUID stay set, because
            // only MagicLinkCompleted clears them.
            if (e.Completed)
            {
                MagicLinkCompleted(e.Username, e.VerificationUUID);
            }
            else
            {
                var alertConfig = new AlertConfig
                {
                    Title = Resources.TitleMagicLinkFailed,
                    Message = Resources.ErrorMagicLinkFailed,
                    OkButtonText = Resources.ActionOk
                };

                MessagingService.Alert(alertConfig);
            }
        }

        #endregion Event handling

        #region Command methods

        private void ForgottenPasswordButton_Click()
        {
            NavigationService.Navigate<ForgottenPasswordViewModel>();
        }

        private void MainButton_Click()
        {
            // The same main button sends a magic link or logs in, depending on the current mode.
            if (UseMagicLink)
            {
                GetMagicLink();
            }
            else
            {
                Login();
            }
        }

        private void SignUpButton_Click()
        {
            NavigationService.Navigate<SignUpViewModel>();
        }

        private void ToggleMagicLinkButton_Click()
        {
            UseMagicLink = !UseMagicLink;
        }

        #endregion Command methods

        #region Methods

        public async void GetMagicLink()
        {
            // The loading indicator is hidden whether or not the task completed, and the "link
            // sent" alert appears only when RunTaskAsync reports completion.
            MessagingService.ShowLoading(Resources.MessagingGettingMagicLink);

            var completed = await AppCore.RunTaskAsync(GetMagicLinkAsync).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (!completed)
                return;

            var alertConfig = new AlertConfig
            {
                Title = Resources.TitleMagicLinkSent,
                Message = Resources.MessageOpenMagicLink,
                OkButtonText = Resources.ActionOk
            };

            MessagingService.Alert(alertConfig);
        }

        public async Task GetMagicLinkAsync()
        {
            // The pending username and verification UUID are stored before the check starts. The
            // completion handler matches incoming events against that UUID, and Prepare restores
            // the username from it.
            var response = await AppClient.Accounts.StartMagicLinkAsync(Username).ConfigureAwait(false);

            AppClient.Accounts.ActiveMagicLinkUsername = Username;
            AppClient.Accounts.ActiveMagicLinkVerificationUUID = response.VerificationUUID;
            AppClient.Accounts.ContinuallyCheckMagicLink();
        }

        public async void Login()
        {
            MessagingService.ShowLoading(Resources.MessagingLoggingIn);

            // On success the login is logged with the "Username and Password" method, and then the
            // main screen opens; on failure the screen stays as it is.
            var loggedIn = await AppCore.RunTaskAsync(() => AppClient.Accounts.LoginAsync(Username, Password)).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (!loggedIn) return;

            LogLoginEvent("Username and Password");

            NavigateToMainViewModel();
        }

        public async void MagicLinkCompleted(string username, Guid verificationUuid)
        {
            // The pending link is cleared before the exchange, so other subscribed login screens
            // no longer match this verification UUID in their handler.
            AppClient.Accounts.ActiveMagicLinkUsername = string.Empty;
            AppClient.Accounts.ActiveMagicLinkVerificationUUID = Guid.Empty;

            MessagingService.ShowLoading(Resources.MessagingProcessingMagicLink);

            var completed = await AppCore.RunTaskAsync(() => AppClient.Accounts.ExchangeMagicLinkAsync(username, verificationUuid)).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (!completed)
                return;

            // Logging and navigation wait until the user dismisses the welcome-back alert.
            var alertConfig = new AlertConfig
            {
                Title = AppClient.PersonalizationService.GetWelcomeBack(true),
                Message = Resources.MessageMagicLinkCompleted,
                OkButtonText = Resources.ActionLetsGo,
                DismissedAction = () =>
                {
                    LogLoginEvent("Magic Link");
                    NavigateToMainViewModel();
                }
            };

            MessagingService.Alert(alertConfig);
        }

        public override void Prepare()
        {
            base.Prepare();

            ForgottenPasswordButtonClickCommand = new MvxCommand(ForgottenPasswordButton_Click);
            MainButtonClickCommand = new MvxCommand(MainButton_Click);
            SignUpButtonClickCommand = new MvxCommand(SignUpButton_Click);
            ToggleMagicLinkButtonClickCommand = new MvxCommand(ToggleMagicLinkButton_Click);

            // A screen opened while a magic link is pending shows that link's username.
            Username = AppClient.Accounts.ActiveMagicLinkUsername;

            // This subscription is removed in ViewDestroy; without that step, a destroyed screen
            // would keep handling completed links.
            AppClient.Accounts.MagicLinkCompleted += Accounts_MagicLinkCompleted;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Device-found notifications are off on this screen, and MainViewModel turns them back
            // on when it appears.
            NetworkService.NotifyUserForDeviceFound = false;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            AppClient.Accounts.MagicLinkCompleted -= Accounts_MagicLinkCompleted;
        }

        /// <summary>
        /// Reads ActiveUser's UUID, so it must only run after the login or link exchange has
        /// succeeded.
        /// </summary>
        private void LogLoginEvent(string loginMethod)
        {
            AnalyticsService.LogEvent("login",
                new System.Collections.Generic.KeyValuePair<string, string>("method", loginMethod),
                new System.Collections.Generic.KeyValuePair<string, string>("uuid", ActiveUser.UUID.ToString()));
        }

        private void NavigateToMainViewModel()
        {
            // The active user's dark mode style is reset to the styling default before the main
            // screen opens.
            ActiveUser.Settings.DarkModeStyle = StylingService.DefaultDarkModeStyle;

            NavigationService.Navigate<MainViewModel>();
        }

        #endregion Methods
    }
}
