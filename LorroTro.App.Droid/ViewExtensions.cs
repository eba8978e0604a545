/*
 * Applies dialog-style top and bottom margins, given in dp and converted to pixels, to a view in a
 * LinearLayout. Nothing changes unless the view and at least one dependant view are visible.
 */
using Android.Views;
using Android.Widget;
using System.Linq;
using LorroTro.App.Droid.Helper;

namespace LorroTro.App.Droid
{
    public static class ViewExtensions
    {
        public static void ApplyDialogMargins(this View view, int width, int height, int topMargin, int bottomMargin, params View[] dependantViews)
        {
            // With no dependant views, Any returns false, so the method returns early.
            if (view.Visibility != ViewStates.Visible || dependantViews.Any(d => d.Visibility == ViewStates.Visible) == false)
                return;

            if (view.LayoutParameters is LinearLayout.LayoutParams currentParams)
            {
                currentParams.TopMargin = (int)DimensionHelper.DpToPx(topMargin);
                currentParams.BottomMargin = (int)DimensionHelper.DpToPx(bottomMargin);
            }
            else
            {
                // Width and height are passed through without dp conversion.
                view.LayoutParameters = new LinearLayout.LayoutParams(width, height) { TopMargin = (int)DimensionHelper.DpToPx(topMargin), BottomMargin = (int)DimensionHelper.DpToPx(bottomMargin) };
            }
        }
    }
}
