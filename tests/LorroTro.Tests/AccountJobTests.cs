/*
 * Exercises the app's account flows end to end against the in-process cloud. Each test builds an
 * AppFixture, drives view models through their commands, and checks three things: the screen on
 * top of the phone stack, the snackbar text written to the fixture's output, and the account as
 * the cloud API reports it afterwards. Two helpers supply the usual starting points: an existing
 * account left on the sign-in screen, or the home screen reached by a restart after sign-up. Tests
 * read the active user and API clients through the static AppCore and LorroTroCloud.Current, the
 * same objects the app itself uses.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.Api;
using LorroTro.Api.Authentication;
using LorroTro.Api.Cloud;
using LorroTro.Api.Entities;
using LorroTro.Api.Private;
using LorroTro.App.Core;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data;
using LorroTro.ConsoleHost;
using Xunit;

namespace LorroTro.Tests
{
    /// <summary>The account jobs: start and restore, sign in, sign up, reset, profile, password, active logins.</summary>
    public class AccountJobTests
    {
        /// <summary>
        /// Every test signs this account up first. NewPassword must differ from Password, so the
        /// reset and change tests can show the old one refused or the new one accepted.
        /// </summary>
        private const string Email = "ann@example.com";
        private const string Password = "Secret-Pass-1";
        private const string NewPassword = "New-Secret-22";

        #region Jobs

        [Fact]
        public async Task SignedInUserComesBackAfterRestartWithRenewedToken()
        {
            using var app = new AppFixture();
            app.Start();
            // With no stored user, a fresh start opens the sign-in screen; the restarts below must
            // leave this state for the home screen.
            Assert.IsType<LoginViewModel>(app.Phone.Top);
            await app.SignUpAsync(Email, Password);
            // Captured before the restarts, so the later check proves the same user came back
            // rather than some new sign-in.
            var uuid = AppCore.ActiveUser.UUID;

            // The access token has aged: the next start renews it, and the start after that needs the renewed one.
            LorroTroCloud.Current.UtcNow = () => DateTime.UtcNow.AddHours(2);
            app.Restart();
            app.Restart();

            Assert.IsType<MainViewModel>(app.Phone.Top);
            Assert.Equal(uuid, AppCore.ActiveUser.UUID);
            Assert.Equal(Email, (await AppCore.ApiClient.Users.GetCurrentUserAsync()).EmailAddress);
            // Any snackbar line would mean a start surfaced an error, even though the home screen
            // appeared.
            Assert.DoesNotContain("[snackbar]", app.Output.ToString());
        }

        [Fact]
        public async Task PasswordSignInShowsCloudErrorThenOpensHome()
        {
            using var app = await SignedOutAsync();
            var login = Top<LoginViewModel>(app);
            // Without this toggle the login screen asks only for a username and mails a link, as
            // the magic-link test shows; after it the password is used.
            login.ToggleMagicLinkButtonClickCommand.Execute();
            login.Password = Password;
            // A username of only spaces leaves CriteriaMet false even with a password set.
            login.Username = "  ";
            Assert.False(login.CriteriaMet);

            login.Username = Email;
            login.Password = "Wrong-Pass-1";
            app.Tap(login.MainButtonClickCommand);
            // The cloud's refusal is shown as a snackbar, and the same login instance stays on
            // top, so the retry below reuses it.
            Assert.Contains("[snackbar] The username or password is incorrect.", app.Output.ToString());
            Assert.Same(login, app.Phone.Top);

            login.Password = Password;
            app.Tap(login.MainButtonClickCommand);
            Assert.IsType<MainViewModel>(app.Phone.Top);
            Assert.Equal(Email, AppCore.ActiveUser.Username);
        }

        [Fact]
        public async Task OpenedMagicLinkSignsIn()
        {
            using var app = await SignedOutAsync();
            var login = Top<LoginViewModel>(app);
            login.Username = Email;
            app.Tap(login.MainButtonClickCommand);
            app.Answer();

            // OpenMagicLink returns true when the cloud accepts the last mailed link. The app
            // learns of it only by polling, so the wait allows up to 10000 ms, two polling
            // periods, for the phone to ask again.
            Assert.True(LorroTroCloud.Current.OpenMagicLink(LorroTroCloud.Current.Outbox.Last().Link));
            // The client checks the link every 5 s.
            SpinWait.SpinUntil(() => Phone.IsAsking, 10000);
            app.Answer();

            Assert.IsType<MainViewModel>(app.Phone.Top);
            Assert.Equal(Email, AppCore.ActiveUser.EmailAddress);
        }

        [Fact]
        public async Task SignUpRefusesWrongCodeThenCreatesAccount()
        {
            using var app = new AppFixture();
            app.Start();
            Top<LoginViewModel>(app).SignUpButtonClickCommand.Execute();
            var signUp = Top<SignUpViewModel>(app);
            signUp.EmailAddressStep.EmailAddress = "bob@";
            Assert.False(signUp.CriteriaMet);
            signUp.EmailAddressStep.EmailAddress = "bob@example.com";
            app.Tap(signUp.NextButtonClickCommand);
            app.Answer();
            var code = LorroTroCloud.Current.Outbox.Last().Code;
            // Picks a code sure to differ from the mailed one: 111111 if the mail holds 000000,
            // else 000000. The wrong code is refused only at the final Next, seen in the snackbar
            // with signUp still on top.
            signUp.VerificationCodeStep.VerificationCode = code == "000000" ? "111111" : "000000";
            signUp.NextButtonClickCommand.Execute();
            // Eight lower-case letters leave the password step's CriteriaMet false; the shared
            // Password passes.
            signUp.PasswordStep.Password = signUp.PasswordStep.ConfirmPassword = "abcdefgh";
            Assert.False(signUp.CriteriaMet);
            signUp.PasswordStep.Password = signUp.PasswordStep.ConfirmPassword = Password;
            signUp.NextButtonClickCommand.Execute();
            signUp.NamePhoneNumberStep.GivenName = "Bob";
            signUp.NamePhoneNumberStep.PhoneNumber = "0123";
            app.Tap(signUp.NextButtonClickCommand);
            Assert.Contains("[snackbar] The verification code is incorrect.", app.Output.ToString());
            Assert.Same(signUp, app.Phone.Top);

            // StepClickCommand jumps back to the code step. After the right code, the two plain
            // Next calls pass the already filled password and name steps, and the tapped third one
            // submits.
            signUp.StepClickCommand.Execute(signUp.VerificationCodeStep);
            signUp.VerificationCodeStep.VerificationCode = code;
            signUp.NextButtonClickCommand.Execute();
            signUp.NextButtonClickCommand.Execute();
            app.Tap(signUp.NextButtonClickCommand);
            app.Answer();

            Assert.IsType<MainViewModel>(app.Phone.Top);
            var profile = await AppCore.ApiClient.Users.GetCurrentUserAsync();
            // One tuple comparison checks all three fields the sign-up steps collected.
            Assert.Equal(("bob@example.com", "Bob", "0123"), (profile.EmailAddress, profile.GivenName, profile.PhoneNumber));
        }

        [Fact]
        public async Task ForgottenPasswordResetsAndSignsIn()
        {
            using var app = await SignedOutAsync();
            Top<LoginViewModel>(app).ForgottenPasswordButtonClickCommand.Execute();
            var reset = Top<ForgottenPasswordViewModel>(app);
            reset.EmailAddressStep.EmailAddress = Email;
            app.Tap(reset.NextButtonClickCommand);
            app.Answer();
            // The newest outbox message is the one the e-mail step above just caused.
            reset.VerificationCodeStep.VerificationCode = LorroTroCloud.Current.Outbox.Last().Code;
            reset.NextButtonClickCommand.Execute();
            reset.PasswordStep.Password = reset.PasswordStep.ConfirmPassword = NewPassword;
            app.Tap(reset.NextButtonClickCommand);
            app.Answer();

            Assert.IsType<MainViewModel>(app.Phone.Top);
            Assert.Equal(Email, AppCore.ActiveUser.EmailAddress);
            // The old password must now be refused, proving the reset changed it and did not
            // merely sign in.
            await Assert.ThrowsAsync<ApiException>(() => AppCore.ApiClient.Account.LoginWithPasswordAsync("web", null, Email, Password));
        }

        [Fact]
        public async Task ProfileSavesRefreshesAndLogsOut()
        {
            using var app = await AtHomeAsync();
            // Row 0 of the account options is the profile; row 1, used further down, is the active
            // logins list.
            var profile = OpenAccountOption<ProfileViewModel>(app, 0);
            profile.GivenName = "Anna";
            profile.PhoneNumber = "0999";
            Assert.True(profile.CriteriaMet);
            app.Tap(profile.SaveClickCommand);
            var saved = await AppCore.ApiClient.Users.GetCurrentUserAsync();
            Assert.Equal(("Anna", "0999"), (saved.GivenName, saved.PhoneNumber));

            // Changed on another phone, pulled in by a refresh.
            var other = new PrivateApiClient(null, null);
            other.Authentication = await other.Account.LoginWithPasswordAsync("web", null, Email, Password);
            await other.Users.EditCurrentUserAsync(new UserEditEntity { FamilyName = "Lee" });
            app.Tap(profile.RefreshCommand);
            Assert.Equal("Lee", profile.FamilyName);

            app.Tap(profile.LogoutButtonClickCommand);
            app.Answer();
            Assert.IsType<LoginViewModel>(app.Phone.Top);
            // Logout must also empty the local Users table, not just change the screen.
            using var context = new MainContext();
            Assert.Empty(context.Users);
        }

        [Fact]
        public async Task ChangePasswordChecksCurrentAndScore()
        {
            using var app = await AtHomeAsync();
            OpenAccountOption<ProfileViewModel>(app, 0).ChangePasswordClickCommand.Execute();
            var change = Top<ChangePasswordViewModel>(app);
            change.CurrentPassword = "Wrong-Pass-1";
            change.NewPassword = change.ConfirmNewPassword = NewPassword;
            // Both new fields match a valid password, so the only failure here is the wrong
            // current password.
            app.Tap(change.ChangePasswordButtonClickCommand);
            Assert.Contains("[snackbar] The current password is incorrect.", app.Output.ToString());

            // 8 lower-case letters score 58, 9 score 64: the change needs 60.
            change.CurrentPassword = Password;
            change.NewPassword = change.ConfirmNewPassword = "abcdefgh";
            Assert.False(change.CriteriaMet);
            change.NewPassword = change.ConfirmNewPassword = "abcdefghi";
            Assert.True(change.CriteriaMet);
            change.NewPassword = change.ConfirmNewPassword = NewPassword;
            app.Tap(change.ChangePasswordButtonClickCommand);
            app.Answer();

            Assert.IsType<ProfileViewModel>(app.Phone.Top);
            // Passes only if the cloud now accepts the new password; an ApiException would fail
            // the test.
            await AppCore.ApiClient.Account.LoginWithPasswordAsync("web", null, Email, NewPassword);
        }

        [Fact]
        public async Task ExpiredLoginDisappearsAndItsTokenIsRefused()
        {
            using var app = new AppFixture();
            app.Start();
            await app.SignUpAsync(Email, Password);
            // Keeps the first login's serialized token so it can be replayed after that login is
            // revoked.
            var first = AppCore.ApiClient.Authentication.Serialize();
            await AppCore.AppClient.Accounts.LogoutAsync();
            await AppCore.AppClient.Accounts.LoginAsync(Email, Password);
            // The logout and second login leave two active logins for the account, which the list
            // below must show.
            app.Restart();

            var logins = OpenAccountOption<ActiveLoginsViewModel>(app, 1);
            Assert.Equal(2, logins.Data.Count);
            // The assertions that follow rely on Data[0] being the first login: afterwards one
            // entry remains, the saved first token is refused, and the current client still works.
            logins.ItemClickCommand.Execute(logins.Data[0]);
            app.Answer("1");
            app.Answer();

            Assert.Single(logins.Data);
            // Rebuilds a client carrying only the first login's token, through Deserialize.
            var old = new PrivateApiClient(null, null) { Authentication = new OAuth2Authentication(null, null) };
            old.Authentication.Deserialize(first);
            await Assert.ThrowsAsync<ApiException>(() => old.Users.GetCurrentUserAsync());
            await AppCore.ApiClient.Users.GetCurrentUserAsync();
        }

        #endregion

        #region Rules

        [Fact]
        public async Task SignUpWithTakenAddressKeepsEmailStepOpen()
        {
            using var app = await SignedOutAsync();
            Top<LoginViewModel>(app).SignUpButtonClickCommand.Execute();
            var signUp = Top<SignUpViewModel>(app);
            signUp.EmailAddressStep.EmailAddress = Email;
            app.Tap(signUp.NextButtonClickCommand);

            Assert.Contains("[snackbar] An account with this e-mail address already exists.", app.Output.ToString());
            // Steps holding only the incomplete e-mail step shows the wizard did not advance past
            // a taken address.
            Assert.Same(signUp.EmailAddressStep, Assert.Single(signUp.Steps));
            Assert.False(signUp.EmailAddressStep.IsStepComplete);
        }

        [Fact]
        public async Task MagicLinkAfterLogoutIsExchangedOnce()
        {
            using var app = await SignedOutAsync();
            var login = Top<LoginViewModel>(app);
            login.ToggleMagicLinkButtonClickCommand.Execute();
            login.Username = Email;
            login.Password = Password;
            app.Tap(login.MainButtonClickCommand);
            // Password sign-in lands on home directly, so the account options can be opened
            // without answering anything.
            var profile = OpenAccountOption<ProfileViewModel>(app, 0);
            app.Tap(profile.LogoutButtonClickCommand);
            app.Answer();

            // The first sign-in screen stays under the new one, as on Android.
            var again = Top<LoginViewModel>(app);
            Assert.Contains(login, app.Phone.Stack);
            again.Username = Email;
            app.Tap(again.MainButtonClickCommand);
            app.Answer();
            Assert.True(LorroTroCloud.Current.OpenMagicLink(LorroTroCloud.Current.Outbox.Last().Link));
            SpinWait.SpinUntil(() => Phone.IsAsking, 10000);
            app.Answer();

            Assert.IsType<MainViewModel>(app.Phone.Top);
            // The second session's link signs in without any snackbar.
            Assert.DoesNotContain("[snackbar]", app.Output.ToString());
        }

        #endregion

        #region Helpers

        // The app on the sign-in screen, with Ann's account in the cloud.
        private static async Task<AppFixture> SignedOutAsync()
        {
            // SignUpAsync leaves the user signed in, as the restart test shows, so the helper logs
            // out through AppClient. The account stays in the cloud, and the caller disposes the
            // fixture.
            var app = new AppFixture();
            app.Start();
            await app.SignUpAsync(Email, Password);
            await AppCore.AppClient.Accounts.LogoutAsync();
            return app;
        }

        // The app started again after Ann signed up: the home screen.
        private static async Task<AppFixture> AtHomeAsync()
        {
            // The restart reaches home through the stored login rather than straight from the
            // sign-up flow.
            var app = new AppFixture();
            app.Start();
            await app.SignUpAsync(Email, Password);
            app.Restart();
            return app;
        }

        /// <summary>
        /// Fails the test unless the top screen has type T, and returns it typed.
        /// </summary>
        private static T Top<T>(AppFixture app) => Assert.IsType<T>(app.Phone.Top);

        /// <summary>
        /// Starts from home, clicks the option at row, then calls Settle before checking which
        /// screen is on top.
        /// </summary>
        private static T OpenAccountOption<T>(AppFixture app, int row)
        {
            Top<MainViewModel>(app).AccountOptionsButtonClickCommand.Execute();
            var options = Top<AccountOptionsViewModel>(app);
            options.ItemClickCommand.Execute(options.Data[row]);
            app.Settle();
            return Top<T>(app);
        }

        #endregion
    }
}
