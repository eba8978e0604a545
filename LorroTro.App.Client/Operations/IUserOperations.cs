/*
 * Declares user operations: synchronous input checks and a password score, plus async calls that
 * fetch or edit the current user. Save calls for a user or user settings return an entity.
 */
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Client.Operations
{
    public interface IUserOperations
    {
        int CalculatePasswordSecurityScore(string password);
        bool DoPasswordsMatch(string password, string confirmPassword);
        Task EditCurrentUserAsync(UserEditEntity editEntity);
        Task GetCurrentUserAsync();
        bool IsEmailAddressValid(string emailAddress);
        bool IsNameValid(string name);
        bool IsPasswordValid(string password);
        bool IsUsernameValid(string username);
        bool IsVerificationCodeValid(string verificationCode);
        Task<UserEntity> SaveUserAsync(UserEntity user);
        Task<UserSettingsEntity> SaveUserSettingsAsync(UserSettingsEntity userSettings);
    }
}
