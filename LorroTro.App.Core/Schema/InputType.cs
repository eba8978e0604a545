/*
 * Prompt input kinds; the rename prompt uses Name and the picture-link prompt uses Uri.
 */
namespace LorroTro.App.Core.Schema
{
    public enum InputType
    {
        Default,
        Number,
        NumberDecimal,
        PhoneNumber,
        Name,
        EmailAddress,
        Uri
    }
}
