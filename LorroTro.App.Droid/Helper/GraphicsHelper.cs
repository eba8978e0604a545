/*
 * Reads the theme's accent color from the styled attributes of DroidCore.StyleID each time the
 * property is read.
 */
using Android.App;
using Android.Graphics;

namespace LorroTro.App.Droid.Helper
{
    public class GraphicsHelper
    {
        #region - - - - - - Properties - - - - - -

        public static Color AccentingColor
        {
            get
            {
                var attributes = Application.Context.ObtainStyledAttributes(DroidCore.StyleID, Resource.Styleable.AppTheme);
                var color = attributes.GetColor(Resource.Styleable.AppTheme_colorAccent, Resource.Color.colorAccent);
                // Recycling must come after GetColor, since a recycled TypedArray can no longer be
                // read.
                attributes.Recycle();
                return color;
            }
        }

        #endregion
    }
}
