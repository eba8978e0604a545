/*
 * Shows dialogs, a loading indicator, snackbars and toasts on whatever activity is stored in the
 * static Context property. Every method checks that activity first and returns quietly when it is
 * missing or of the wrong type, then posts the real work to the UI thread with RunOnUiThread, so
 * callers may use any thread. The loading dialog is the only state kept between calls: ShowLoading
 * creates and remembers it, and HideLoading dismisses that same instance.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content.Res;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Services;
using LorroTro.App.Droid.DialogFragments;
using LorroTro.App.Droid.Helper;

namespace LorroTro.App.Droid.Services
{
    public class MessagingService : IMessagingService
    {
        #region - - - - - - Fields - - - - - -

        /// <summary>
        /// Last dialog created by ShowLoading; it is not cleared after dismissal, so the checks
        /// below use IsVisible and IsStateSaved rather than only null.
        /// </summary>
        private Android.Support.V4.App.DialogFragment _loadingDialog;

        #endregion

        #region - - - - - - Methods - - - - - -

        #region - - Static - -

        #endregion

        #region - - Instance - -

        public void ActionSheet(ActionSheetConfig config)
        {
            if (Context == null)
                return;

            var activity = Context as AppCompatActivity;
            if (activity == null)
                return;

            // UseBottomSheet picks a bottom-sheet fragment; otherwise a centred dialog fragment is
            // shown, each under its own fragment tag.
            if (config.UseBottomSheet)
                activity.RunOnUiThread(() => new ActionSheetBottomSheetDialogFragment(config).Show(activity.SupportFragmentManager, "dialog_action_sheet_bottom"));
            else
                activity.RunOnUiThread(() => new ActionSheetDialogFragment(config).Show(activity.SupportFragmentManager, "dialog_action_sheet"));
        }

        public void Alert(AlertConfig config)
        {
            if (Context == null)
                return;

            var activity = Context as AppCompatActivity;
            if (activity == null)
                return;

            activity.RunOnUiThread(() => new AlertDialogFragment(config).Show(activity.SupportFragmentManager, "dialog_alert"));
        }

        public void HideLoading()
        {
            // Once the fragment manager has saved its state, Dismiss would throw, so the dialog is
            // left as it is; this check needs only an Activity, not an AppCompatActivity.
            if (_loadingDialog == null || _loadingDialog.IsStateSaved || !(Context is Activity context))
                return;

            context.RunOnUiThread(() =>
            {
                // Errors from Dismiss are swallowed so hiding cannot crash the UI thread.
                try { _loadingDialog.Dismiss(); }
                catch (Exception) { }
            });
        }

        public void Prompt(PromptConfig config)
        {
            if (Context == null)
                return;

            var activity = Context as AppCompatActivity;
            if (activity == null)
                return;

            activity.RunOnUiThread(() => new PromptDialogFragment(config).Show(activity.SupportFragmentManager, "dialog_prompt"));
        }

        public void ShowLoading(string message)
        {
            if (Context == null)
                return;

            // Only a dialog visible right now blocks a new one; a dismissed one, or one not yet on
            // screen, is replaced below.
            if (_loadingDialog != null && _loadingDialog.IsVisible)
                return;

            var activity = Context as AppCompatActivity;
            if (activity == null)
                return;

            activity.RunOnUiThread(() =>
            {
                // A dialog still waiting to be shown is replaced, so HideLoading never loses track
                // of one.
                try { _loadingDialog?.Dismiss(); }
                catch (Exception) { }
                _loadingDialog = new LoadingDialogFragment(message);
                _loadingDialog.Show(activity.SupportFragmentManager, "dialog_loading");
            });
        }

        public void Snackbar(string message)
        {
            if (Context == null)
                return;

            if (!(Context is Activity context))
                return;

            context.RunOnUiThread(() =>
            {
                using var snackbar = Android.Support.Design.Widget.Snackbar.Make(context.Window.DecorView, message, Android.Support.Design.Widget.Snackbar.LengthLong);
                // The snackbar gets the theme accent as background and the Montserrat SemiBold
                // font on its built-in text view.
                snackbar.View.SetBackgroundColor(GraphicsHelper.AccentingColor);
                snackbar.View.FindViewById<TextView>(Resource.Id.snackbar_text).SetTypeface(ResourcesCompat.GetFont(Context, Resource.Font.Montserrat_SemiBold), TypefaceStyle.Normal);
                snackbar.Show();
            });
        }

        public void Toast(string message)
        {
            if (Context == null)
                return;

            if (!(Context is Activity context))
                return;

            context.RunOnUiThread(() =>
            {
                using var toast = Android.Widget.Toast.MakeText(Context, message, ToastLength.Short);
                // A custom layout replaces the toast's default view, and the message is written
                // into its txtMessage view.
                var layout = LayoutInflater.From(Context).Inflate(Resource.Layout.Toast, null, attachToRoot: false);
                layout.FindViewById<TextView>(Resource.Id.txtMessage).Text = message;
                toast.View = layout;
                toast.Show();
            });
        }

        #endregion

        #endregion

        #region - - - - - - Properties & Indexers - - - - - -

        #region - - Static - -

        #endregion

        #region - - Instance - -

        /// <summary>
        /// Shared by all instances; it must hold the current activity before anything here is
        /// shown, and while it is null every method returns at once.
        /// </summary>
        public static Context Context { get; set; }

        #endregion

        #endregion
    }
}
