/*
 * Lets an implementing type expose a single accent Color.
 */
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Interfaces
{
    public interface IAccentingColor
    {
        #region Properties

        Color AccentingColor { get; }

        #endregion
    }
}
