using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Support.V4.Widget;
using Android.Views;

namespace LorroTro.App.Droid.Views
{
    /// <summary>
    /// NestedScrollView whose registered views (the app bar, and the bottom bar in a tab) get
    /// elevation while its content is scrolled away from the top. Inflated from layouts.
    /// </summary>
    public class ElevationNestedScrollView : NestedScrollView
    {
        #region Variables

        private readonly ElevationViewCollection _elevationViews = new ElevationViewCollection();

        #endregion

        #region Constructors

        /// <summary>
        /// Used when a layout inflates the view.
        /// </summary>
        public ElevationNestedScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Required by Xamarin so the runtime can wrap an existing Java instance.
        /// </summary>
        public ElevationNestedScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null is ignored, so a layout without an app bar needs no check.
        /// </summary>
        public void RegisterElevationView(View view)
        {
            _elevationViews.Register(this, view);
        }

        /// <summary>
        /// Stops raising the view; it keeps the elevation it has. Null is ignored.
        /// </summary>
        public void UnregisterElevationView(View view)
        {
            _elevationViews.Unregister(view);
        }

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);

            _elevationViews.Update(this);
        }

        #endregion
    }
}
