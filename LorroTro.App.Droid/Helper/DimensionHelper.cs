using Android.App;
using LorroTro.App.Droid.Schema;

namespace LorroTro.App.Droid.Helper
{
    /// <summary>
    /// Converts between dp and px with the screen density, and gives the column counts of the lists
    /// and grids by the screen width in dp, on the thresholds of ScreenSize. Read on every access, so
    /// the counts follow a rotation.
    /// </summary>
    public static class DimensionHelper
    {
        #region - - - - - - Properties - - - - - -

        /// <summary>
        /// Grid tiles: 2 columns on a phone, one more at each larger ScreenSize, up to 7.
        /// </summary>
        public static int GridViewHorizontalCount
        {
            get
            {
                var width = ScreenWidthDp;

                if (width < (int)ScreenSize.LargePhone)
                    return 2;

                if (width < (int)ScreenSize.SmallTablet)
                    return 3;

                if (width < (int)ScreenSize.TypicalTablet)
                    return 4;

                if (width < (int)ScreenSize.SmallTabletLandscape)
                    return 5;

                if (width < (int)ScreenSize.TypicalTabletLandscape)
                    return 6;

                return 7;
            }
        }

        /// <summary>
        /// List rows: 1 column on a phone, 2 on a tablet, 3 on a tablet in landscape.
        /// </summary>
        public static int ListViewHorizontalCount
        {
            get
            {
                var width = ScreenWidthDp;

                if (width < (int)ScreenSize.SmallTablet)
                    return 1;

                if (width < (int)ScreenSize.SmallTabletLandscape)
                    return 2;

                return 3;
            }
        }

        /// <summary>
        /// Staggered cards: 2 columns on a phone, 3 on a tablet, 4 on a tablet in landscape.
        /// </summary>
        public static int StaggeredViewHorizontalCount
        {
            get
            {
                var width = ScreenWidthDp;

                if (width < (int)ScreenSize.SmallTablet)
                    return 2;

                if (width < (int)ScreenSize.SmallTabletLandscape)
                    return 3;

                return 4;
            }
        }

        private static float Density => Application.Context.Resources.DisplayMetrics.Density;

        private static float ScreenWidthDp => PxToDp(Application.Context.Resources.DisplayMetrics.WidthPixels);

        #endregion

        #region - - - - - - Methods - - - - - -

        /// <summary>
        /// Pixels for dp at the screen's density, not rounded.
        /// </summary>
        public static float DpToPx(int dp)
        {
            return dp * Density;
        }

        /// <summary>
        /// Dp for px at the screen's density, not rounded.
        /// </summary>
        public static float PxToDp(int px)
        {
            return px / Density;
        }

        #endregion
    }
}
