/*
 * Forms the base of timer screens. After the layout is set it finds a nested scroll view, a
 * recycler view and a time picker by fixed ids, then sizes the recycler grid and picker format to
 * the screen width in dp. The scroll view is linked to the app bar's elevation between each start
 * and stop.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using LorroTro.App.Core.Base;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Support.V7.Widget;

namespace LorroTro.App.Droid.Base
{
    /// <summary>
    /// Any layout used with this class must contain MyElevationNestedScrollView, MyMvxRecyclerView
    /// and MyTimePicker.
    /// </summary>
    public class ConfigureTimerActivity<T> : BaseActivity<T> where T : BaseViewModel
    {
        #region Properties

        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public MvxRecyclerView RecyclerView { get; private set; }

        public MvxTimePicker TimePicker { get; private set; }

        #endregion

        #region Methods

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // NestedScrollView is set in OnCreate, which precedes the OnStart call that reaches
            // this method.
            NestedScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            NestedScrollView.UnregisterElevationView(AppBar);
        }

        // ***

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The lookups follow base.OnCreate, which has set the layout from the ActivityLayout
            // attribute.
            NestedScrollView = FindViewById<ElevationNestedScrollView>(Resource.Id.MyElevationNestedScrollView);
            RecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.MyMvxRecyclerView);
            TimePicker = FindViewById<MvxTimePicker>(Resource.Id.MyTimePicker);

            // Setup scaling
            SetupScaling();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets one grid layout for the recycler and may force the time picker into 24-hour mode,
        /// both based on the screen width.
        /// </summary>
        private void SetupScaling()
        {
            // Pixels are converted to dp so the thresholds below do not depend on screen density.
            var widthDp = DimensionHelper.PxToDp(Resources.DisplayMetrics.WidthPixels);

            // Each bound is inclusive. A 240 dp screen gets 5 columns and 24-hour view because it
            // is under 250. A 255 dp screen gets 5 columns with the default format. A 300 dp
            // screen gets 6 columns, and a 360 dp screen gets 7.
            int columns;

            // Lower than 220, use 4
            if (widthDp <= 220)
                columns = 4;

            // Lower than 260, use 5
            else if (widthDp <= 260)
                columns = 5;

            // Lower than 300, use 6
            else if (widthDp <= 300)
                columns = 6;

            // Anything above that, use 7
            else
                columns = 7;

            // Check width, getting pretty tight on the buttons
            if (widthDp < 250)
                TimePicker.SetIs24HourView((Java.Lang.Boolean)true);

            // Update columns on recycler
            RecyclerView.SetLayoutManager(new GridLayoutManager(this, columns));
        }

        #endregion
    }
}
