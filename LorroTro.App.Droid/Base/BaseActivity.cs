/*
 * Forms the base of the app's MvvmCross activities. On creation it records the current night mode,
 * lets MvvmCross build the view model, then reads the ActivityLayout attribute to set the layout,
 * toolbar and back arrow. Each SetContentView overload first applies a theme chosen from the view
 * model's accent colour. On every start it points the shared messaging and styling services at
 * this activity, attaches event handlers and recreates itself if the theme or night mode changed
 * since it was built. On every stop it detaches the handlers.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Services;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Services;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.IoC;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Droid.Helper;
using LorroTro.App.Droid.Interfaces;
using Sentry;
using Sentry.Protocol;
using Android.Support.V7.Widget;

namespace LorroTro.App.Droid.Base
{
    public class BaseActivity<TViewModel> : MvxAppCompatActivity<TViewModel>, IStyleChanger where TViewModel : BaseViewModel
    {
        #region Variables

        private readonly Random _random = new Random();

        /// <summary>
        /// Holds the night mode that was in effect when this instance was created. Comparing it
        /// with AppCompatDelegate.DefaultNightMode shows whether the activity must be recreated.
        /// </summary>
        private int _darkModeSetting;
        /// <summary>
        /// Holds the theme resource last passed to SetTheme, which is the theme this instance's
        /// views were built with.
        /// </summary>
        private int _styleId;

        #endregion

        #region Properties

        public AppBarLayout AppBar { get; private set; }

        /// <summary>
        /// Reflects over the runtime type on every access, including inherited attributes. It is
        /// null when no class in the chain carries ActivityLayout, and then ApplyView and
        /// OnCreateOptionsMenu skip their work.
        /// </summary>
        public ActivityLayoutAttribute LayoutAttributes => GetType().GetCustomAttributes(typeof(ActivityLayoutAttribute), true)?.FirstOrDefault() as ActivityLayoutAttribute;

        /// <summary>
        /// Resolved from the MvvmCross IoC container when the activity object is constructed, so
        /// the service must already be registered by then.
        /// </summary>
        public IMessagingService MessagingService { get; } = Mvx.IoCProvider.Resolve<IMessagingService>();

        public IPermissionsService PermissionsService { get; } = Mvx.IoCProvider.Resolve<IPermissionsService>();

        public IStylingService StylingService { get; } = Mvx.IoCProvider.Resolve<IStylingService>();

        /// <summary>
        /// Reads ViewModel, so it is only valid once base.OnCreate has run. SetContentView, which
        /// uses it, is reached from ApplyView after that.
        /// </summary>
        public int StyleID
        {
            get
            {
                // Without an active user the blue theme is used, whatever the accent.
                if (ViewModel.ActiveUser == null)
                    return Resource.Style.AppTheme_Standard_Blue;

                // A view model that does not implement IAccentingColor yields null, which falls to
                // the default branch. None and Red also give the blue theme. For example, Green
                // gives AppTheme_Standard_Green.
                switch ((ViewModel as IAccentingColor)?.AccentingColor)
                {
                    default:
                    case Data.Schema.Color.None:
                    case Data.Schema.Color.Red:
                        return Resource.Style.AppTheme_Standard_Blue;

                    case Data.Schema.Color.Green:
                        return Resource.Style.AppTheme_Standard_Green;

                    case Data.Schema.Color.DeepPurple:
                        return Resource.Style.AppTheme_Standard_DeepPurle;

                    case Data.Schema.Color.Pink:
                        return Resource.Style.AppTheme_Standard_Pink;

                    case Data.Schema.Color.Orange:
                        return Resource.Style.AppTheme_Standard_Orange;

                    case Data.Schema.Color.LightBlue:
                        return Resource.Style.AppTheme_Standard_LightBlue;
                }
            }
        }

        public Toolbar Toolbar { get; private set; }

        #endregion

        #region Methods

        // ***

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar's Home arrow behaves like the hardware back button.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        // ***

        public void OnStyleChanged()
        {
            // Recreates only when the global night mode differs from the one recorded at creation.
            // An accent change alone is caught by ApplyTheme on the next start, not here.
            if (AppCompatDelegate.DefaultNightMode != _darkModeSetting)
                Recreate();
        }

        #endregion

        #region MvxActivity Methods

        // ***

        public virtual void AddEventHandlers()
        {
            // The null check covers a missing view model. Subclasses override this to link views
            // to the app bar and call base first.
            ViewModel?.AddEventHandlers();
        }

        public virtual void RemoveEventHandlers()
        {
            ViewModel?.RemoveEventHandlers();
        }

        // ***

        public override void SetContentView(View view)
        {
            // The theme must be set before the content is inflated so the views pick up its
            // attributes. The same three steps repeat in each overload.
            SetTheme(StyleID);

            base.SetContentView(view);

            SetSupportActionBar();
        }

        public override void SetContentView(int layoutResId)
        {
            SetTheme(StyleID);

            base.SetContentView(layoutResId);

            SetSupportActionBar();
        }

        public override void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            SetTheme(StyleID);

            base.SetContentView(view, @params);

            SetSupportActionBar();
        }

        public void SetSupportActionBar()
        {
            // Either view may be absent from the layout. Only a found toolbar is installed as the
            // support action bar, which is what later enables the back arrow and menu.
            AppBar = FindViewById<AppBarLayout>(Resource.Id.MyAppBarLayout);
            Toolbar = FindViewById<Toolbar>(Resource.Id.MyToolbar);

            if (Toolbar != null)
                SetSupportActionBar(Toolbar);
        }

        public override void SetTheme(int resid)
        {
            base.SetTheme(resid);

            // Keeps the theme locally for ApplyTheme's comparison and publishes it to
            // DroidCore.StyleID.
            _styleId = resid;

            DroidCore.StyleID = _styleId;
        }

        // ***

        protected override void OnCreate(Bundle bundle)
        {
            // Night mode is captured before the view model and layout exist, so ApplyTheme
            // compares against the mode the views were actually built with.
            Initialize();

            base.OnCreate(bundle);

            // Runs after base.OnCreate because the theme choice in SetContentView reads ViewModel.
            ApplyView();
        }

        /// <summary>
        /// Same order as the single-bundle overload, for creation with a persistable bundle.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            Initialize();

            base.OnCreate(savedInstanceState, persistentState);

            ApplyView();
        }

        // ***

        public virtual void ApplyView()
        {
            // Check if we have the layout attributes
            if (LayoutAttributes == null)
                return;

            // Goes through the overridden SetContentView, so the theme is applied and the toolbar
            // is bound before SupportActionBar is used on the next line.
            SetContentView(LayoutAttributes.LayoutResourceId);

            // Enable back navigation
            SupportActionBar?.SetDisplayHomeAsUpEnabled(LayoutAttributes.EnableBackButton);
        }

        // ***

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Check support action bar and layout attributes
            if (SupportActionBar == null || LayoutAttributes == null)
                return base.OnCreateOptionsMenu(menu);

            // Check for menu resource
            if (LayoutAttributes.MenuResourceId != 0)
                MenuInflater.Inflate(LayoutAttributes.MenuResourceId, menu);

            // A menu is inflated only with a support action bar, layout attributes and a nonzero
            // menu id. The base result then decides whether the menu shows.
            return base.OnCreateOptionsMenu(menu);
        }

        // ***

        protected override void OnStart()
        {
            base.OnStart();

            // Both services are re-pointed on each start, so they hold whichever activity started
            // most recently.
            Services.MessagingService.Context = this;
            Services.StylingService.Activity = this;

            // Paired with RemoveEventHandlers in OnStop. Subclass overrides use views found in
            // OnCreate, which always runs before OnStart.
            AddEventHandlers();

            // Runs after the handlers are attached. If it recreates the activity, the resulting
            // stop detaches them again.
            ApplyTheme();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Detached on every stop, matching the AddEventHandlers call in OnStart.
            RemoveEventHandlers();
        }

        #endregion

        #region Private Methods

        private void ApplyTheme()
        {
            // Re-publishes this instance's theme, because another activity's SetTheme may have
            // overwritten DroidCore.StyleID while this one was stopped.
            DroidCore.StyleID = _styleId;

            // StyleID is recomputed from the current user and accent. For example, an activity
            // built blue whose view model now reports Green is recreated, as is one whose night
            // mode changed while it was stopped.
            if (_styleId != StyleID || AppCompatDelegate.DefaultNightMode != _darkModeSetting)
                Recreate();
        }

        private void Initialize()
        {
            _darkModeSetting = AppCompatDelegate.DefaultNightMode;
        }

        #endregion
    }
}
