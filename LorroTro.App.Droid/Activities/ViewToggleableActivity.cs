/*
 * Base screen for a toggleable item under a collapsing toolbar, with grids for its features and
 * sub-toggleables. OnCreate styles the status bar, titles and grids and tints the back arrow
 * white. When the dark mode style is Full, the back arrow and menu icons are shaded from white
 * when the app bar is expanded to black when it is collapsed. That shading uses the offset saved
 * from AppBar.OffsetChanged and the menu saved in OnCreateOptionsMenu; OnResume reapplies it and
 * OnPause resets the icons to one fixed colour.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using LorroTro.App.Core.Base;
using LorroTro.App.Data.Schema;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.TemplateSelectors;
using LorroTro.App.Droid.Views;
using Color = Android.Graphics.Color;

namespace LorroTro.App.Droid.Activities
{
    public class ViewToggleableActivity<TViewModel> : Base.BaseActivity<TViewModel>
        where TViewModel : ViewToggleableViewModel
    {
        /// <summary>
        /// Last app bar offset reported: 0 when fully expanded, down to minus TotalScrollRange when
        /// collapsed.
        /// </summary>
        private int _verticalOffset;
        private Drawable _homeDrawable;
        private IMenu _menu;

        public CollapsingToolbarLayout CollapsingToolbar { get; private set; }

        public MvxRecyclerView FeaturesRecyclerView { get; private set; }

        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public MvxRecyclerView SubToggleablesRecyclerView { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // StatusBar
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
            // Alpha .6 * 255 truncates to 153, the 0x99 in the hex comment.
            Window.SetStatusBarColor(new Color(57, 57, 57, (int)(.6 * 255))); // #39393999

            // Views
            CollapsingToolbar = FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsingToolbar);
            CollapsingToolbar.SetCollapsedTitleTextColor(
                ContextCompat.GetColor(this, Resource.Color.colorGreyDarker));
            CollapsingToolbar.CollapsedTitleTypeface = ResourcesCompat.GetFont(this, Resource.Font.Sfns_Display_Semibold);
            CollapsingToolbar.SetExpandedTitleColor((int)Color.White);
            CollapsingToolbar.ExpandedTitleTypeface = ResourcesCompat.GetFont(this, Resource.Font.Sfns_Display_Semibold);

            FeaturesRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.featuresRecyclerView);
            FeaturesRecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
            // Features use DimensionHelper's grid column count while sub-toggleables use its list
            // count, so the two grids can fit different numbers of items per row.
            FeaturesRecyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.GridViewHorizontalCount));

            NestedScrollView = FindViewById<ElevationNestedScrollView>(Resource.Id.nestedScrollView);

            SubToggleablesRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.subToggleablesRecyclerView);
            SubToggleablesRecyclerView.ItemTemplateSelector = new BaseModelItemTemplateSelector();
            SubToggleablesRecyclerView.SetLayoutManager(new GridLayoutManager(this, DimensionHelper.ListViewHorizontalCount));

            // Navbar
            _homeDrawable = ContextCompat.GetDrawable(this, Resource.Drawable.backButton);
            _homeDrawable.SetTint((int) Color.White);
            SupportActionBar.SetHomeAsUpIndicator(_homeDrawable);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            _menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        private void AppBar_OffsetChanged(object sender, AppBarLayout.OffsetChangedEventArgs e)
        {
            _verticalOffset = e.VerticalOffset;
            AdjustViewForVerticalOffset();
        }

        public void AdjustViewForVerticalOffset()
        {
            // In any other dark mode style the icons keep the colour last set by OnCreate or
            // ResetView.
            if (StylingService.DarkModeStyle != DarkModeStyle.Full) return;
            var next = true;
            var menuItemCount = 0;
            Color color;

            // Should be black when collapsed or white when fully expanded
            // Adjust the colors accordingly when partially expanded
            if (Math.Abs(_verticalOffset) == AppBar.TotalScrollRange)
            {
                color = Color.Black;
            }
            else if (_verticalOffset == 0)
            {
                color = Color.White;
            }
            else
            {
                // Worked example: with TotalScrollRange 200 and offset -50, value is 255 * -0.25 =
                // -63.75, flipped to 63.75, then 255 - 63.75 = 191.25, giving grey 191,191,191,
                // near white because the bar is mostly expanded.
                var value =
                    255 * ((double)_verticalOffset / AppBar.TotalScrollRange);
                if (value < 0)
                {
                    value *= -1;
                }

                value = 255 - value;

                color = new Color((int)value, (int)value, (int)value);
            }

            _homeDrawable.SetTint((int)color);

            // Menu items are tinted by index until GetItem or the tint throws, which is how the
            // loop finds the end of the menu; an item without an icon, or a menu not yet created,
            // ends it at that point.
            while (next)
            {
                try
                {
                    _menu.GetItem(menuItemCount).Icon.SetTint((int)color);
                }
                catch (Exception)
                {
                    next = false;
                }

                ++menuItemCount;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The stored offset is reapplied on return, since OnPause reset the icons to a fixed
            // colour.
            AdjustViewForVerticalOffset();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ResetView();
        }

        private void ResetView()
        {
            // Black in Full dark mode and white otherwise; the icons keep this colour while the
            // screen is paused.
            var color = StylingService.DarkModeStyle == DarkModeStyle.Full ? Color.Black : Color.White;

            var next = true;
            var menuItemCount = 0;

            _homeDrawable.SetTint((int)color);

            while (next)
            {
                try
                {
                    _menu.GetItem(menuItemCount).Icon.SetTint((int)color);
                }
                catch (Exception)
                {
                    next = false;
                }

                ++menuItemCount;
            }
        }

        #region Event Handling
        /// <summary>
        /// The offset listener and elevation registration are attached and detached together, so
        /// the shading follows the app bar only while handlers are active.
        /// </summary>
        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            AppBar.OffsetChanged += AppBar_OffsetChanged;
            NestedScrollView.RegisterElevationView(AppBar);
        }
        
        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            AppBar.OffsetChanged -= AppBar_OffsetChanged;
            NestedScrollView.UnregisterElevationView(AppBar);
        }
        #endregion
    }
}
