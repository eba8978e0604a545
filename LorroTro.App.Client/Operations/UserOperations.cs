/*
 * Validates user input, scores passwords and keeps the signed-in user in step with the server. The
 * current-user methods call the API through the inherited ApiClient and copy the returned profile
 * fields onto AppClient.ActiveUser. They then store that user locally, so ActiveUser must be set
 * first. Local saves take MainContext's async lock, open a new context per call, and insert or
 * update by UUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;
using LorroTro.App.Extended.DeviceFramework;

namespace LorroTro.App.Client.Operations
{
    public class UserOperations : ClientCore, IUserOperations
    {
        #region Constants and static definitions

        /// <summary>
        /// Created once and shared by every instance; IsEmailAddressValid only reads it.
        /// </summary>
        private static readonly EmailAddressAttribute _emailAddressAttribute = new EmailAddressAttribute();
        /// <summary>
        /// Exactly six digits, with surrounding whitespace allowed; e.g. "a1234567" fails.
        /// </summary>
        private static readonly Regex _verificationCodeRegex = new Regex(@"^\s*[0-9]{6}\s*$");

        #endregion

        /// <summary>
        /// Returns 0 to 100: up to 60 for length, plus up to 10 each for lowercase, uppercase,
        /// digits and other characters. "Abc12!" scores 36 + 10 + 5 + 10 + 5 = 66. A null password
        /// throws.
        /// </summary>
        public int CalculatePasswordSecurityScore(string password)
        {
            var score = 0;

            // Each character up to the tenth adds 6, so length alone tops out at 60.
            score += Math.Min(10, password.Length) * 6;
            // Counts matches by deleting them and subtracting lengths: "aB3" minus [a-z] leaves
            // "B3", a count of 1. The cap of 2 means two characters of a kind earn the full 10.
            score += Math.Min(2, password.Length - Regex.Replace(password, @"[a-z]", "").Length) * 5;
            score += Math.Min(2, password.Length - Regex.Replace(password, @"[A-Z]", "").Length) * 5;
            score += Math.Min(2, password.Length - Regex.Replace(password, @"[0-9]", "").Length) * 5;
            // Anything outside ASCII letters and digits counts here, including spaces and accented
            // letters.
            score += Math.Min(2, password.Length - Regex.Replace(password, @"[^a-zA-Z0-9]", "").Length) * 5;

            return score;
        }

        public bool DoPasswordsMatch(string password, string confirmPassword)
        {
            // False when either value is blank, even if both are equal. The comparison is ordinal
            // and case-sensitive, so "Abc" and "abc" fail.
            return
                !(
                    string.IsNullOrWhiteSpace(password) ||
                    string.IsNullOrWhiteSpace(confirmPassword) ||
                    !password.Equals(confirmPassword)
                );
        }

        public async Task EditCurrentUserAsync(UserEditEntity editEntity)
        {
            var userEntity = await ApiClient.Users.EditCurrentUserAsync(editEntity);

            UpdateLocalUser(userEntity);

            // Saves ActiveUser rather than the API entity, so local fields the response does not
            // carry are kept.
            await SaveUserAsync(AppClient.ActiveUser).ConfigureAwait(false);
        }

        public async Task GetCurrentUserAsync()
        {
            var userEntity = await ApiClient.Users.GetCurrentUserAsync().ConfigureAwait(false);

            UpdateLocalUser(userEntity);

            await SaveUserAsync(AppClient.ActiveUser).ConfigureAwait(false);
        }

        public bool IsEmailAddressValid(string emailAddress)
        {
            return
                !string.IsNullOrWhiteSpace(emailAddress) &&
                _emailAddressAttribute.IsValid(emailAddress);
        }

        public bool IsNameValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }

        public bool IsPasswordValid(string password)
        {
            return !string.IsNullOrWhiteSpace(password);
        }

        public bool IsUsernameValid(string username)
        {
            return !string.IsNullOrWhiteSpace(username);
        }

        public bool IsVerificationCodeValid(string verificationCode)
        {
            // The blank check also keeps null away from Regex.Match, which throws on null.
            return
                !string.IsNullOrWhiteSpace(verificationCode) &&
                _verificationCodeRegex.Match(verificationCode).Success;
        }

        public async Task<UserEntity> SaveUserAsync(UserEntity user)
        {
            // The lock is taken before the context exists, so saves that go through
            // MainContext.LockAsync run one at a time.
            using (await MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                // The UUID decides insert versus update: with no stored row the entity is added,
                // otherwise the existing row is updated.
                if (!context.Users.Any(u => u.UUID == user.UUID))
                {
                    await context.Users.AddAsync(user).ConfigureAwait(false);
                }
                else
                {
                    // Attach only if this context does not already track that key, because
                    // attaching a second instance with the same key throws.
                    if (!context.Users.Local.Any(u => u.UUID == user.UUID))
                    {
                        context.Users.Attach(user);
                    }

                    // Marking the entry Modified makes SaveChangesAsync write every property, not
                    // only the changed ones.
                    context.Entry(user).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return user;
        }

        public async Task<UserSettingsEntity> SaveUserSettingsAsync(UserSettingsEntity userSettings)
        {
            using (await MainContext.LockAsync().ConfigureAwait(false))
            using (var context = new MainContext())
            {
                // Same insert-or-update path as SaveUserAsync, keyed on the settings UUID.
                if (!context.UserSettings.Any(u => u.UUID == userSettings.UUID))
                {
                    await context.UserSettings.AddAsync(userSettings).ConfigureAwait(false);
                }
                else
                {
                    if (!context.UserSettings.Local.Any(u => u.UUID == userSettings.UUID))
                    {
                        context.UserSettings.Attach(userSettings);
                    }

                    context.Entry(userSettings).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            return userSettings;
        }

        /// <summary>
        /// Throws NullReferenceException if ActiveUser or user is null. Only these five fields
        /// change, and the other ActiveUser properties keep their values.
        /// </summary>
        private void UpdateLocalUser(UserInfoEntity user)
        {
            AppClient.ActiveUser.EmailAddress = user.EmailAddress;
            AppClient.ActiveUser.FamilyName = user.FamilyName;
            AppClient.ActiveUser.GivenName = user.GivenName;
            AppClient.ActiveUser.PhoneNumber = user.PhoneNumber;
            AppClient.ActiveUser.Username = user.Username;
        }
    }
}
