/*
 * Adds an elevation-aware nested scroll view to the base activity. OnCreate looks it up once, and
 * while event handlers are active the app bar is registered with it, then unregistered when
 * handlers are removed, so AddEventHandlers needs OnCreate to have run first.
 */
using Android.OS;
using LorroTro.App.Core.Base;
using LorroTro.App.Droid.Views;

namespace LorroTro.App.Droid.Base
{
    public class AboutActivity<TViewModel> : BaseActivity<TViewModel> where TViewModel : BaseViewModel
    {
        public ElevationNestedScrollView NestedScrollView { get; private set; }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            NestedScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            NestedScrollView.UnregisterElevationView(AppBar);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            NestedScrollView = FindViewById<ElevationNestedScrollView>(Resource.Id.elevation_nested_scroll_view);
        }
    }
}
