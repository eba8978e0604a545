/*
 * Declares one read-write boolean, CloseViewModel, for implementers to expose.
 */
namespace LorroTro.App.Core.Interfaces
{
    public interface ICloseViewModel
    {
        #region Properties

        bool CloseViewModel { get; set; }

        #endregion
    }
}
