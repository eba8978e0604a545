using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;

namespace LorroTro.App.Droid.Views
{
    /// <summary>
    /// Image view that can fade from one image to the next. A drawable id bound to it goes through
    /// SetImageDrawable too, as AppCompatImageView routes SetImageResource there.
    /// </summary>
    public class ExtendedImageView : AppCompatImageView
    {
        #region Variables

        private const long FadeDurationMs = 150;

        #endregion

        #region Properties

        /// <summary>
        /// When set, a new image fades the shown one out and itself in. The first image, and any
        /// image while the view is detached, is set at once.
        /// </summary>
        public bool ImageSwitchAnimationEnabled { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Used when a layout inflates the view.
        /// </summary>
        public ExtendedImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Required by Xamarin so the runtime can wrap an existing Java instance.
        /// </summary>
        public ExtendedImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the image, faded in when ImageSwitchAnimationEnabled and an image is already shown.
        /// </summary>
        public override void SetImageDrawable(Drawable drawable)
        {
            if (!ImageSwitchAnimationEnabled || Drawable == null || !IsAttachedToWindow)
            {
                base.SetImageDrawable(drawable);
                return;
            }

            // A switch still running is dropped; this image replaces it.
            Animate().Cancel();
            Animate().Alpha(0f).SetDuration(FadeDurationMs).WithEndAction(new Java.Lang.Runnable(() =>
            {
                base.SetImageDrawable(drawable);
                Animate().Alpha(1f).SetDuration(FadeDurationMs);
            }));
        }

        #endregion
    }
}
