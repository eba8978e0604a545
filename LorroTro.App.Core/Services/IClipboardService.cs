/*
 * Copies a given string to the platform clipboard.
 */
namespace LorroTro.App.Core.Services
{
    public interface IClipboardService
    {
        #region Methods

        void CopyToClipboard(string toCopy);

        #endregion
    }
}
