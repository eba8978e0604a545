/*
 * Runs account flows against a remote API client: starting and finishing registration,
 * forgot-password and magic-link verification, password login and logout. Each finishing method
 * sends the client ID and secret with the user's input and puts the resulting authentication on
 * ApiClient. It then fetches the current user, stores it as AppClient.ActiveUser and adds it as a
 * row to the local database while holding the MainContext lock. A magic link can be polled: set
 * ActiveMagicLinkUsername and ActiveMagicLinkVerificationUUID, then call
 * ContinuallyCheckMagicLink, which raises MagicLinkCompleted when polling ends. Logout empties the
 * local tables under the same lock and then drops the client's authentication.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LorroTro.Api.Private.Entities;
using LorroTro.Api.Authentication;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;
using LorroTro.App.Client.Events;

namespace LorroTro.App.Client.Operations
{
    public class AccountOperations : ClientCore, IAccountOperations
    {
        /// <summary>
        /// Raised once at the end of each ContinuallyCheckMagicLink run that gets past its guard;
        /// Completed is true only if the server reported the link complete before the attempts ran
        /// out.
        /// </summary>
        public event EventHandler<MagicLinkClickedEventArgs> MagicLinkCompleted;

        #region Check For Magic Link After Complete

        /// <summary>
        /// Read by ContinuallyCheckMagicLink both when each request is built and when the event is
        /// raised, so it must be set before polling starts.
        /// </summary>
        public string ActiveMagicLinkUsername { get; set; }

        public Guid ActiveMagicLinkVerificationUUID { get; set; }

        /// <summary>
        /// Because this is async void, callers cannot await it or observe its exceptions; the
        /// outcome is reported only through MagicLinkCompleted. In the worst case it makes 100
        /// checks with 5 seconds between them, about 100 × 5 = 500 seconds plus request time.
        /// </summary>
        public async void ContinuallyCheckMagicLink()
        {
            // A blank username or an empty UUID ends the call at once, and no event is raised.
            if (string.IsNullOrWhiteSpace(ActiveMagicLinkUsername) || ActiveMagicLinkVerificationUUID == Guid.Empty)
                return;

            int allowedAttempts = 100;
            int attempts = 0;

            bool isMagicLinkComplete = false;

            while (!isMagicLinkComplete && attempts < allowedAttempts)
            {
                // An exception from a single check is treated like an incomplete answer and still
                // uses up one attempt.
                try
                {
                    var response = await CheckMagicLinkAsync(ActiveMagicLinkUsername, ActiveMagicLinkVerificationUUID).ConfigureAwait(false);

                    if (response.IsComplete)
                    {
                        isMagicLinkComplete = true;
                        // Leaving here skips the counter and the delay, so the event fires right
                        // after the first complete response.
                        break;
                    }
                }
                catch (Exception)
                {
                }

                attempts++;

                // The delay also follows the 100th failed attempt, so a timed-out run waits 5 more
                // seconds before it reports Completed = false.
                await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
            }

            // The properties are read again here, so if they changed during polling, the event
            // carries the new values rather than the ones that were polled.
            MagicLinkCompleted?.Invoke(this, new MagicLinkClickedEventArgs
            {
                Completed = isMagicLinkComplete,
                Username = ActiveMagicLinkUsername,
                VerificationUUID = ActiveMagicLinkVerificationUUID
            });
        }

        #endregion

        #region Check Magic Link

        /// <summary>
        /// Performs a single check with no retry and no cancellation token; ExchangeMagicLinkAsync
        /// sends the same input type once the link is complete.
        /// </summary>
        public Task<IsCompleteResponseEntity> CheckMagicLinkAsync(string username, Guid verificationUuid)
        {
            CheckExchangeMagicLinkInputEntity input = new CheckExchangeMagicLinkInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                Username = username,
                VerificationUUID = verificationUuid
            };

            return ApiClient.Account.CheckMagicLinkAsync(input, default);
        }

        #endregion

        #region CompleteForgotPasswordAsync

        /// <summary>
        /// Finishes the flow begun by StartForgotPasswordAsync, using the code the user received,
        /// and leaves the user signed in. If any awaited call throws, the steps after it do not
        /// run, and no user row is saved.
        /// </summary>
        public async Task CompleteForgotPasswordAsync(String verificationCode, String newPassword, String username, Guid verificationUuid)
        {
            CompleteForgotPasswordInputEntity input = new CompleteForgotPasswordInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                Code = verificationCode,
                NewPassword = newPassword,
                Username = username,
                VerificationUUID = verificationUuid
            };

            var response = await ApiClient.Account.CompleteForgotPasswordAsync(input).ConfigureAwait(false);

            // Builds OAuth2 authentication from the returned access and refresh tokens, so the
            // current-user request below is made with these new credentials.
            ApiClient.Authentication = new OAuth2Authentication(LorroTroClientId, LorroTroClientSecret, response.AccessToken, response.RefreshToken);

            var userResponse = await ApiClient.Users.GetCurrentUserAsync().ConfigureAwait(false);

            // The serialized authentication is stored on the user entity, so the saved row holds
            // the session tokens as well as the profile fields.
            AppClient.ActiveUser = new UserEntity
            {
                Authentication = ApiClient.Authentication.Serialize(),
                EmailAddress = userResponse.EmailAddress,
                FamilyName = userResponse.FamilyName,
                GivenName = userResponse.GivenName,
                PhoneNumber = userResponse.PhoneNumber,
                Username = userResponse.Username,
                UUID = userResponse.UUID
            };

            // The lock is taken before the context is created, so this write cannot overlap other
            // holders of MainContext.LockAsync such as logout. Each call adds a new user entity.
            using (await MainContext.LockAsync().ConfigureAwait(false))
            {
                using (MainContext context = new MainContext())
                {
                    await context.Users.AddAsync(AppClient.ActiveUser).ConfigureAwait(false);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region Complete Registration

        /// <summary>
        /// Finishes the flow begun by StartRegistrationAsync with the emailed code and the chosen
        /// password, then signs in and saves the user the same way as the other completing methods.
        /// </summary>
        public async Task CompleteRegistrationAsync(String verificationCode, String emailAddress, String password, Guid verificationUuid)
        {
            CompleteRegistrationInputEntity input = new CompleteRegistrationInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                Code = verificationCode,
                EmailAddress = emailAddress,
                Password = password,
                VerificationUUID = verificationUuid
            };

            var response = await ApiClient.Account.CompleteRegistrationAsync(input).ConfigureAwait(false);

            ApiClient.Authentication = new OAuth2Authentication(LorroTroClientId, LorroTroClientSecret, response.AccessToken, response.RefreshToken);

            var userResponse = await ApiClient.Users.GetCurrentUserAsync().ConfigureAwait(false);

            AppClient.ActiveUser = new UserEntity
            {
                Authentication = ApiClient.Authentication.Serialize(),
                EmailAddress = userResponse.EmailAddress,
                FamilyName = userResponse.FamilyName,
                GivenName = userResponse.GivenName,
                PhoneNumber = userResponse.PhoneNumber,
                Username = userResponse.Username,
                UUID = userResponse.UUID
            };

            using (await MainContext.LockAsync().ConfigureAwait(false))
            {
                using (MainContext context = new MainContext())
                {
                    await context.Users.AddAsync(AppClient.ActiveUser).ConfigureAwait(false);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region Exchange Magic Link

        /// <summary>
        /// Trades a completed magic link for tokens. It is meant to be called once
        /// CheckMagicLinkAsync or MagicLinkCompleted shows that the link was completed.
        /// </summary>
        public async Task ExchangeMagicLinkAsync(String username, Guid verificationUuid)
        {
            CheckExchangeMagicLinkInputEntity input = new CheckExchangeMagicLinkInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                Username = username,
                VerificationUUID = verificationUuid
            };

            var response = await ApiClient.Account.ExchangeMagicLinkAsync(input).ConfigureAwait(false);

            ApiClient.Authentication = new OAuth2Authentication(LorroTroClientId, LorroTroClientSecret, response.AccessToken, response.RefreshToken);

            var userResponse = await ApiClient.Users.GetCurrentUserAsync().ConfigureAwait(false);

            AppClient.ActiveUser = new UserEntity
            {
                Authentication = ApiClient.Authentication.Serialize(),
                EmailAddress = userResponse.EmailAddress,
                FamilyName = userResponse.FamilyName,
                GivenName = userResponse.GivenName,
                PhoneNumber = userResponse.PhoneNumber,
                Username = userResponse.Username,
                UUID = userResponse.UUID
            };

            using (await MainContext.LockAsync().ConfigureAwait(false))
            {
                using (MainContext context = new MainContext())
                {
                    await context.Users.AddAsync(AppClient.ActiveUser).ConfigureAwait(false);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region LoginAsync

        public async Task LoginAsync(String username, String password)
        {
            // Unlike the other sign-in paths, the API returns the authentication object directly
            // here, so no OAuth2Authentication is built from raw tokens.
            ApiClient.Authentication = await ApiClient.Account.LoginWithPasswordAsync(LorroTroClientId, LorroTroClientSecret, username, password).ConfigureAwait(false);

            var userResponse = await ApiClient.Users.GetCurrentUserAsync().ConfigureAwait(false);

            AppClient.ActiveUser = new UserEntity
            {
                Authentication = ApiClient.Authentication.Serialize(),
                EmailAddress = userResponse.EmailAddress,
                FamilyName = userResponse.FamilyName,
                GivenName = userResponse.GivenName,
                PhoneNumber = userResponse.PhoneNumber,
                Username = userResponse.Username,
                UUID = userResponse.UUID
            };

            using (await MainContext.LockAsync().ConfigureAwait(false))
            {
                using (MainContext context = new MainContext())
                {
                    await context.Users.AddAsync(AppClient.ActiveUser).ConfigureAwait(false);
                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region LogoutAsync

        /// <summary>
        /// The local tables are emptied while the lock is held, and ApiClient loses its
        /// authentication only after the deletes have run. AppClient.ActiveUser is not changed.
        /// </summary>
        public async Task LogoutAsync()
        {
            using (await MainContext.LockAsync())
            {
                using (MainContext context = new MainContext())
                {
                    // ExecuteSqlRaw runs each statement immediately and removes every row of the
                    // named table: user data first, then devices and their services,
                    // characteristics and settings, then groups.
                    context.Database.ExecuteSqlRaw("delete from wp_user");
                    context.Database.ExecuteSqlRaw("delete from wp_user_settings");

                    context.Database.ExecuteSqlRaw("delete from wp_device");
                    context.Database.ExecuteSqlRaw("delete from wp_device_service");
                    context.Database.ExecuteSqlRaw("delete from wp_device_service_characteristic");
                    context.Database.ExecuteSqlRaw("delete from wp_device_settings");

                    context.Database.ExecuteSqlRaw("delete from wp_group");
                    context.Database.ExecuteSqlRaw("delete from wp_group_item");
                    context.Database.ExecuteSqlRaw("delete from wp_group_settings");

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }

            // Clearing this leaves later API calls on this client without credentials until one of
            // the sign-in methods sets them again.
            ApiClient.Authentication = null;
        }

        #endregion

        #region Start Forgot Password

        /// <summary>
        /// Starts the flow that CompleteForgotPasswordAsync finishes with a code and verification
        /// UUID; the response is returned to the caller unchanged.
        /// </summary>
        public Task<VerificationResponseEntity> StartForgotPasswordAsync(string username)
        {
            StartForgotPasswordInputEntity input = new StartForgotPasswordInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                Username = username
            };

            return ApiClient.Account.StartForgotPasswordAsync(input, default);
        }

        #endregion

        #region Start Magic Link

        /// <summary>
        /// Sends a fixed redirect and scope together with the username; the caller keeps the
        /// returned response for the later check and exchange calls.
        /// </summary>
        public Task<VerificationResponseEntity> StartMagicLinkAsync(string username)
        {
            StartMagicLinkInputEntity input = new StartMagicLinkInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                Redirect = "lorrotro://magic_link_return",
                Scope = "*",
                Username = username
            };

            return ApiClient.Account.StartMagicLinkAsync(input, default);
        }

        #endregion

        #region Start Registration

        /// <summary>
        /// HasPassword is always true, which matches CompleteRegistrationAsync, the method that
        /// sends the password.
        /// </summary>
        public Task<VerificationResponseEntity> StartRegistrationAsync(string emailAddress)
        {
            StartRegistrationInputEntity input = new StartRegistrationInputEntity
            {
                ClientID = LorroTroClientId,
                ClientSecret = LorroTroClientSecret,
                EmailAddress = emailAddress,
                HasPassword = true
            };

            return ApiClient.Account.StartRegistrationAsync(input, default);
        }

        #endregion
    }
}
