/*
 * Runs sign-up as a sequence of steps held in the base class's Steps and CurrentStep: email
 * address, verification code, password, then name and phone number. Each step is added to Steps
 * only when the user reaches it, and OnNextClick decides what to do from whichever step is
 * current. The email step starts registration on the server and stores the response in
 * _verification. The final step completes registration with that response, saves the name and
 * phone number, and shows a welcome alert whose dismissal opens the main screen. Prepare must run
 * first, since it creates the commands and adds the first step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using LorroTro.Api.Entities;
using LorroTro.Api.Private.Entities;
using LorroTro.App.Client;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.ViewModels
{
    public class SignUpViewModel : PendingCriteriaViewModel
    {
        /// <summary>
        /// Set by GetVerificationCodeAsync and read by SignUpAsync for its VerificationUUID, so the
        /// email step has to succeed before sign-up can complete.
        /// </summary>
        private VerificationResponseEntity _verification;

        public EmailAddressModel EmailAddressStep { get; } = new EmailAddressModel(Resources.ActionGetVerificationCode);

        public NamePhoneNumberModel NamePhoneNumberStep { get; } = new NamePhoneNumberModel(Resources.ActionSignUp);

        public IMvxCommand PrivacyPolicyClickCommand { get; private set; }

        public PasswordModel PasswordStep { get; } = new PasswordModel(Resources.ActionNext);

        /// <summary>
        /// Checks only the steps added so far; All over an empty Steps would return true.
        /// </summary>
        public bool SignUpCriteriaMet
        {
            get
            {
                return Steps.All(s => s.CriteriaMet);
            }
        }

        public string TermsTextFour => Resources.MessageAcceptTermsAndConditionsPartFour;

        public string TermsTextOne => Resources.MessageAcceptTermsAndConditionsPartOne;

        public string TermsTextThree => Resources.MessageAcceptTermsAndConditionsPartThree;

        public string TermsTextTwo => Resources.MessageAcceptTermsAndConditionsPartTwo;

        public IMvxCommand TermsAndConditionsClickCommand { get; private set; }

        public VerificationCodeModel VerificationCodeStep { get; } = new VerificationCodeModel(Resources.ActionNext);

        private void PrivacyPolicy_Click()
        {
            var parameter = new WebViewViewModel.NavigationParams()
            {
                Title = Resources.TitlePrivacyPolicy,
                Url = Resources.UrlPrivacyPolicy
            };

            NavigationService.Navigate<WebViewViewModel, WebViewViewModel.NavigationParams>(parameter).ConfigureAwait(false);
        }

        /// <summary>
        /// Each branch returns after handling its step, so one click advances at most one step. The
        /// Contains checks stop a step being added twice when the user goes back and forward again.
        /// Re-entering the password or name step clears its IsStepComplete until Next is pressed
        /// there again.
        /// </summary>
        public override void OnNextClick()
        {
            base.OnNextClick();

            if (CurrentStep == EmailAddressStep)
            {
                GetVerificationCode();
                return;
            }

            if (CurrentStep == VerificationCodeStep)
            {
                VerificationCodeStep.IsStepComplete = true;

                if (!Steps.Contains(PasswordStep))
                {
                    Steps.Add(PasswordStep);
                }

                CurrentStep = PasswordStep;
                PasswordStep.IsStepComplete = false;
                return;
            }

            if (CurrentStep == PasswordStep)
            {
                PasswordStep.IsStepComplete = true;

                if (!Steps.Contains(NamePhoneNumberStep))
                {
                    Steps.Add(NamePhoneNumberStep);
                }

                CurrentStep = NamePhoneNumberStep;
                NamePhoneNumberStep.IsStepComplete = false;
                return;
            }

            if (CurrentStep == NamePhoneNumberStep)
            {
                NamePhoneNumberStep.IsStepComplete = true;
                SignUp();
                return;
            }
        }

        /// <summary>
        /// Once a verification code has been requested for an address, the email step can no longer
        /// be opened; every other step click goes to the base behaviour.
        /// </summary>
        public override void OnStepClick(PendingCriteriaModel item)
        {
            if (item == EmailAddressStep && EmailAddressStep.IsStepComplete)
            {
                MessagingService.Snackbar(Resources.ErrorCantEditEmailAddress);
                return;
            }

            base.OnStepClick(item);
        }

        private void TermsAndConditions_Click()
        {
            var parameter = new WebViewViewModel.NavigationParams()
            {
                Title = Resources.TitleTermsAndConditions,
                Url = Resources.UrlTermsAndConditions
            };

            NavigationService.Navigate<WebViewViewModel, WebViewViewModel.NavigationParams>(parameter).ConfigureAwait(false);
        }

        /// <summary>
        /// The verification step is added and shown only when RunTaskAsync reports success; on
        /// failure the user stays on the email step.
        /// </summary>
        public async void GetVerificationCode()
        {
            MessagingService.ShowLoading(Resources.MessagingGettingVerificationCode);
            var success = await AppCore.RunTaskAsync(GetVerificationCodeAsync).ConfigureAwait(false);
            MessagingService.HideLoading();

            if (!success)
            {
                return;
            }

            Steps.Add(VerificationCodeStep);
            CurrentStep = VerificationCodeStep;
            MessagingService.Alert(new AlertConfig()
            {
                Title = Resources.TitleSentVerificationCode,
                Message = Resources.MessageSentVerificationCode,
                OkButtonText = Resources.ActionOk
            });
        }

        public async Task GetVerificationCodeAsync()
        {
            var verificationResponse = await AppClient.Accounts.StartRegistrationAsync(EmailAddressStep.EmailAddress).ConfigureAwait(false);
            _verification = verificationResponse;
            // Marked complete only after the server call returns, which is what locks the email
            // step in OnStepClick.
            EmailAddressStep.IsStepComplete = true;
        }

        public async void SignUp()
        {
            MessagingService.ShowLoading(Resources.MessagingSigningUp);
            var success = await AppCore.RunTaskAsync(SignUpAsync).ConfigureAwait(false);
            MessagingService.HideLoading();

            if (!success)
            {
                return;
            }

            // The message fills the format with greeting and name, e.g. greeting "Good morning"
            // and ActiveUser.GivenName "Ann" give "Good morning, Ann". The name comes from
            // ActiveUser, not from the name step.
            MessagingService.Alert(new AlertConfig()
            {
                Title = Resources.TitleWelcomeToLorrotro,
                Message = string.Format(Resources.MessageWelcomeToLorrotro, $"{AppClient.PersonalizationService.GetGreeting(false)}, {ActiveUser.GivenName}") ?? string.Empty,
                OkButtonText = Resources.ActionLetsGo,
                DismissedAction = NavigateToMainViewModel
            });
        }

        /// <summary>
        /// The two calls run in order; an exception from CompleteRegistrationAsync skips the
        /// profile edit.
        /// </summary>
        public async Task SignUpAsync()
        {
            await AppClient.Accounts.CompleteRegistrationAsync(
                VerificationCodeStep.VerificationCode,
                EmailAddressStep.EmailAddress,
                PasswordStep.Password,
                _verification.VerificationUUID)
                .ConfigureAwait(false);

            var userEditEntity = new UserEditEntity()
            {
                FamilyName = NamePhoneNumberStep.FamilyName,
                GivenName = NamePhoneNumberStep.GivenName,
                PhoneNumber = NamePhoneNumberStep.PhoneNumber
            };

            await AppClient.Users.EditCurrentUserAsync(userEditEntity).ConfigureAwait(false);
        }

        /// <summary>
        /// The commands are created once here, so each getter returns the same instance, unlike
        /// command properties built on every read.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            PrivacyPolicyClickCommand = new MvxCommand(PrivacyPolicy_Click);
            TermsAndConditionsClickCommand = new MvxCommand(TermsAndConditions_Click);
            Steps.Add(EmailAddressStep);
            CurrentStep = EmailAddressStep;
            Title = Resources.TitleSignUp;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Turned off each time this view appears; nothing in this class turns it back on.
            NetworkService.NotifyUserForDeviceFound = false;
        }

        private void NavigateToMainViewModel()
        {
            // The dark mode setting is reset to the default style before the main screen opens.
            ActiveUser.Settings.DarkModeStyle = StylingService.DefaultDarkModeStyle;
            NavigationService.Navigate<MainViewModel>();
        }
    }
}
