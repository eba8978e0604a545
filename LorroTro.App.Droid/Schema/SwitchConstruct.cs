/*
 * Two members, Thumb and Track, naming the parts of a switch.
 */
namespace LorroTro.App.Droid.Schema
{
    public enum SwitchConstruct
    {
        Thumb,
        Track
    }
}
