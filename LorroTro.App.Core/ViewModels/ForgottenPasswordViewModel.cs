/*
 * Walks the user through a password reset as a growing list of steps: email address, then
 * verification code, then new password. OnNextClick acts on whichever step is current. The email
 * step requests a code and stores the returned verification, whose VerificationUUID the final
 * reset request needs, so the password step can only work after that request has succeeded. A
 * successful reset shows an alert whose dismissal resets the dark mode style and opens the main
 * view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.Api.Private.Entities;

namespace LorroTro.App.Core.ViewModels
{
	public class ForgottenPasswordViewModel : PendingCriteriaViewModel
	{
		#region -- Steps --

		public EmailAddressModel EmailAddressStep { get; } = new EmailAddressModel(Resources.ActionGetVerificationCode);
		public VerificationCodeModel VerificationCodeStep { get; } = new VerificationCodeModel(Resources.ActionNext);
		public PasswordModel PasswordStep { get; } = new PasswordModel(Resources.ActionResetPassword);

		#endregion

		#region -- Locals --

		/// <summary>
		/// Null until GetVerificationCodeAsync succeeds.
		/// </summary>
		private VerificationResponseEntity _verification;

		#endregion

		public override void OnNextClick()
		{
			base.OnNextClick();

			if (CurrentStep == EmailAddressStep)
			{
				GetVerificationCode();
			}
			else if (CurrentStep == VerificationCodeStep)
			{
				VerificationCodeStep.IsStepComplete = true;

				// The check keeps the password step from being added twice when the user goes back
				// to the code step and presses next again.
				if (!Steps.Contains(PasswordStep))
				{
					Steps.Add(PasswordStep);
				}

				CurrentStep = PasswordStep;
				PasswordStep.IsStepComplete = false;
			}
			else if (CurrentStep == PasswordStep)
			{
				PasswordStep.IsStepComplete = true;
				ResetPassword();
			}
		}

		public override void OnStepClick(PendingCriteriaModel item)
		{
			// Once a code has been requested, the email step cannot be reopened, so the address
			// sent with the reset stays the one the code was requested for.
			if (item == EmailAddressStep && EmailAddressStep.IsStepComplete)
			{
				MessagingService.Snackbar(Resources.ErrorCantEditEmailAddress);
				return;
			}

			base.OnStepClick(item);
		}

		public async void GetVerificationCode()
		{
			MessagingService.ShowLoading(Resources.MessagingGettingVerificationCode);
			var result = await AppCore.RunTaskAsync(GetVerificationCodeAsync).ConfigureAwait(false);
			MessagingService.HideLoading();

			if (!result)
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
			var verification = await AppClient.Accounts.StartForgotPasswordAsync(EmailAddressStep.EmailAddress).ConfigureAwait(false);
			_verification = verification;
			// Marked complete only after the request returns, which also turns on the lock in
			// OnStepClick.
			EmailAddressStep.IsStepComplete = true;
		}

		public async void ResetPassword()
		{
			MessagingService.ShowLoading(Resources.MessagingResettingPassword);
			var result = await AppCore.RunTaskAsync(() => AppClient.Accounts.CompleteForgotPasswordAsync(VerificationCodeStep.VerificationCode, PasswordStep.Password, EmailAddressStep.EmailAddress, _verification.VerificationUUID)).ConfigureAwait(false);
			MessagingService.HideLoading();

			if (!result)
			{
				return;
			}

			MessagingService.Alert(new AlertConfig()
			{
				Title = Resources.TitlePasswordReset,
				Message = Resources.MessagePasswordResetSuccessful,
				OkButtonText = Resources.ActionOk,
				DismissedAction = NavigateToMainViewModel
			});
		}

		public override void Prepare()
		{
			base.Prepare();

			Steps.Add(EmailAddressStep);
			CurrentStep = EmailAddressStep;

			Title = Resources.TitleForgottenPassword;
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
			// Device-found notices are switched off each time this view appears.
			NetworkService.NotifyUserForDeviceFound = false;
		}

		private void NavigateToMainViewModel()
		{
			// The dark mode style is reset to the default before the main view opens.
			ActiveUser.Settings.DarkModeStyle = StylingService.DefaultDarkModeStyle;
			NavigationService.Navigate<MainViewModel>();
		}
	}
}
