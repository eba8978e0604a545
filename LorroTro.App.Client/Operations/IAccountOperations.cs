/*
 * Declares the account flows: login and logout, plus registration and password reset that start
 * from an email address or username and finish with a verification code and a verification UUID.
 * It also declares magic-link sign-in. The Active properties hold a pending username and UUID, and
 * MagicLinkCompleted reports a result through MagicLinkClickedEventArgs.
 */
using System;
using System.Threading.Tasks;
using LorroTro.App.Client.Events;

namespace LorroTro.App.Client.Operations
{
    public interface IAccountOperations
    {
        event EventHandler<MagicLinkClickedEventArgs> MagicLinkCompleted;

        string ActiveMagicLinkUsername { get; set; }
        Guid ActiveMagicLinkVerificationUUID { get; set; }

        Task<Api.Private.Entities.IsCompleteResponseEntity> CheckMagicLinkAsync(string username, Guid verificationUuid);
        Task CompleteForgotPasswordAsync(string verificationCode, string newPassword, string username, Guid verificationUuid);
        void ContinuallyCheckMagicLink();
        Task CompleteRegistrationAsync(string verificationCode, string emailAddress, string password, Guid verificationUuid);
        Task ExchangeMagicLinkAsync(string username, Guid verificationUuid);
        Task LoginAsync(string username, string password);
        Task LogoutAsync();
        Task<Api.Private.Entities.VerificationResponseEntity> StartForgotPasswordAsync(string username);
        Task<Api.Private.Entities.VerificationResponseEntity> StartMagicLinkAsync(string username);
        Task<Api.Private.Entities.VerificationResponseEntity> StartRegistrationAsync(string emailAddress);
    }
}
