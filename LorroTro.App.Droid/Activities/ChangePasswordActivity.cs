/*
 * Hosts the change-password form and links its scroll view to the app bar's elevation only while
 * the activity is between OnStart and OnStop.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.ViewChangePassword)]
    public class ChangePasswordActivity : BaseActivity<ChangePasswordViewModel>
    {
        #region Properties

        /// <summary>
        /// Set once in OnCreate. It is null before then, so it must not be used earlier.
        /// </summary>
        public ElevationScrollView ScrollView { get; private set; }

        #endregion

        #region Methods

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // OnStart calls this after OnCreate has found the scroll view. The registration is
            // undone in RemoveEventHandlers on every stop.
            ScrollView.RegisterElevationView(AppBar);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            ScrollView.UnregisterElevationView(AppBar);
        }

        // ***

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // The lookup follows base.OnCreate, which has already set the ViewChangePassword
            // layout through ApplyView, so MyScrollView exists.
            ScrollView = FindViewById<ElevationScrollView>(Resource.Id.MyScrollView);
        }

        #endregion
    }
}
