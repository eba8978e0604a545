using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace LorroTro.App.Droid.Views
{
    /// <summary>
    /// MvxRecyclerView whose registered views (the app bar, and the bottom bar in a tab) get
    /// elevation while its content is scrolled away from the top. It also tells its screen when the
    /// scroll passes NextPageTrigger of the loaded items, so the next page can be loaded.
    /// </summary>
    public class ElevationMvxRecyclerView : MvxRecyclerView
    {
        #region Variables

        private readonly ElevationViewCollection _elevationViews = new ElevationViewCollection();

        /// <summary>
        /// Item count and trigger state at the last scroll, so the event is raised once per crossing
        /// and once more for each page that loads while the trigger stays passed.
        /// </summary>
        private int _lastItemCount;
        private bool _wasTriggerPassed;

        #endregion

        #region Properties

        /// <summary>
        /// Fraction of the loaded items, from 0 to 1, whose passing raises ScrolledToNextPageTrigger;
        /// 0 (the default) never raises it.
        /// </summary>
        public float NextPageTrigger { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the last item shown passes NextPageTrigger of the loaded items, again after
        /// scrolling back above it, and again when a page loads while it stays passed.
        /// </summary>
        public event EventHandler ScrolledToNextPageTrigger;

        #endregion

        #region Constructors

        /// <summary>
        /// Used when a layout inflates the view.
        /// </summary>
        public ElevationMvxRecyclerView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Required by Xamarin so the runtime can wrap an existing Java instance.
        /// </summary>
        public ElevationMvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null is ignored, so a host without a bottom bar needs no check.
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

        /// <summary>
        /// Also called with 0, 0 after each layout, so a page that loads is checked as well.
        /// </summary>
        public override void OnScrolled(int dx, int dy)
        {
            base.OnScrolled(dx, dy);

            _elevationViews.Update(this);

            CheckNextPageTrigger();
        }

        private void CheckNextPageTrigger()
        {
            var itemCount = GetAdapter()?.ItemCount ?? 0;
            if (NextPageTrigger <= 0 || itemCount == 0 || ChildCount == 0)
                return;

            // The last child is the last item shown, whatever the layout manager.
            var lastShownPosition = GetChildAdapterPosition(GetChildAt(ChildCount - 1));
            var isTriggerPassed = lastShownPosition + 1 >= NextPageTrigger * itemCount;

            if (isTriggerPassed && (!_wasTriggerPassed || itemCount != _lastItemCount))
                ScrolledToNextPageTrigger?.Invoke(this, EventArgs.Empty);

            _wasTriggerPassed = isTriggerPassed;
            _lastItemCount = itemCount;
        }

        #endregion
    }
}
