/*
 * Names screen size classes, each backed by an explicit integer value for comparisons.
 */
namespace LorroTro.App.Droid.Schema
{
    public enum ScreenSize
    {
        Typical = 320,
        LargePhone = 480,
        SmallTablet = 600,
        TypicalTablet = 720,
        SmallTabletLandscape = 960,
        TypicalTabletLandscape = 1080
    }
}
