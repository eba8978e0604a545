/*
 * Declares one callback, OnStyleChanged, for implementers notified when styling changes.
 */
namespace LorroTro.App.Droid.Interfaces
{
    public interface IStyleChanger
    {
        void OnStyleChanged();
    }
}
