using System.Collections.Generic;
using Android.Support.V4.View;
using Android.Views;
using LorroTro.App.Droid.Helper;

namespace LorroTro.App.Droid.Views
{
    /// <summary>
    /// The views that an elevation scroll view raises, such as the app bar and the bottom bar. They
    /// get ElevationDp while the content is scrolled away from its top, and none at the top. A view
    /// registered twice is kept twice, so each registration needs its own unregistration.
    /// </summary>
    internal class ElevationViewCollection
    {
        #region Variables

        private const int ElevationDp = 4;

        private readonly List<View> _views = new List<View>();

        #endregion

        #region Methods

        /// <summary>
        /// A null view is ignored. The view takes the current elevation at once.
        /// </summary>
        public void Register(View scrollingView, View view)
        {
            if (view == null)
                return;

            _views.Add(view);
            Update(scrollingView, view);
        }

        public void Unregister(View view)
        {
            if (view == null)
                return;

            _views.Remove(view);
        }

        public void Update(View scrollingView)
        {
            foreach (var view in _views)
                Update(scrollingView, view);
        }

        private static void Update(View scrollingView, View view)
        {
            // Content that can still scroll up is away from its top.
            var elevation = scrollingView.CanScrollVertically(-1) ? DimensionHelper.DpToPx(ElevationDp) : 0;

            ViewCompat.SetElevation(view, elevation);
        }

        #endregion
    }
}
