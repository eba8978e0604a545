// Stand-in for the maker's cloud client package: the account, login, support and firmware entities (LorroTro.Api.Private.Entities).
using System;

namespace LorroTro.Api.Private.Entities
{
    /// <summary>The app's credentials, sent with every account call.</summary>
    public abstract class ClientInputEntity
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
    }

    /// <summary>Asks whether a magic link was opened, or exchanges it for tokens.</summary>
    public class CheckExchangeMagicLinkInputEntity : ClientInputEntity
    {
        public string Username { get; set; }
        public Guid VerificationUUID { get; set; }
    }

    /// <summary>Ends a password reset with the mailed code.</summary>
    public class CompleteForgotPasswordInputEntity : ClientInputEntity
    {
        public string Code { get; set; }
        public string NewPassword { get; set; }
        public string Username { get; set; }
        public Guid VerificationUUID { get; set; }
    }

    /// <summary>Ends a sign-up with the mailed code.</summary>
    public class CompleteRegistrationInputEntity : ClientInputEntity
    {
        public string Code { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public Guid VerificationUUID { get; set; }
    }

    /// <summary>Starts a password reset.</summary>
    public class StartForgotPasswordInputEntity : ClientInputEntity
    {
        public string Username { get; set; }
    }

    /// <summary>Starts a sign-in by magic link.</summary>
    public class StartMagicLinkInputEntity : ClientInputEntity
    {
        public string Redirect { get; set; }
        public string Scope { get; set; }
        public string Username { get; set; }
    }

    /// <summary>Starts a sign-up.</summary>
    public class StartRegistrationInputEntity : ClientInputEntity
    {
        public string EmailAddress { get; set; }
        public bool HasPassword { get; set; }
    }

    /// <summary>The verification a started flow waits on.</summary>
    public class VerificationResponseEntity
    {
        public Guid VerificationUUID { get; set; }
    }

    /// <summary>Whether a magic link was opened.</summary>
    public class IsCompleteResponseEntity
    {
        public bool IsComplete { get; set; }
    }

    /// <summary>The tokens of a new login.</summary>
    public class AccessTokenResponseEntity
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>An active login of the user.</summary>
    public class OAuthAccessEntity
    {
        public Guid UUID { get; set; }
        public string OAuthApplicationName { get; set; }
    }

    /// <summary>Support categories offered.</summary>
    public class SupportOptionsEntity
    {
        public SupportContentCategoryEntity[] Categories { get; set; }
    }

    /// <summary>A support category and its article, if any.</summary>
    public class SupportContentCategoryEntity
    {
        public string Title { get; set; }
        public string Link { get; set; }
    }

    /// <summary>A support request about the app or a device.</summary>
    public class SupportRequestEntity
    {
        public string Category { get; set; }
        public string Comments { get; set; }
        public string Email { get; set; }
        public string[] HasTried { get; set; }
        public string Regarding { get; set; }
        public string RequestType { get; set; }
    }

    /// <summary>Whether a device runs the latest firmware, and which that is.</summary>
    public class DeviceUpdateEntity
    {
        public bool IsLatest { get; set; }
        public string NewVersion { get; set; }
    }
}
