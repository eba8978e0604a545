/*
 * Two background choices: the company logo or the app icon.
 */
namespace LorroTro.App.Core.Schema
{
    public enum Background
    {
        CompanyLogo,
        AppIcon,
    }
}
