/*
 * Choices for the next button: continue, request a verification code, sign up or reset password.
 */
namespace LorroTro.App.Core.Schema
{
    public enum NextButtonAction
    {
        Continue,
        RequestVerificationCode,
        SignUp,
        ResetPassword
    }
}
