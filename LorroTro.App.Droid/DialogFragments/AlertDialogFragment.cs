/*
 * Displays an alert dialog from an AlertConfig with a title, message, OK button and cancel button.
 * Any part whose text is blank is hidden, and the whole button row is hidden when both buttons
 * are. Button clicks run the config's matching action and dismiss the dialog, and OnDismiss then
 * runs the dismissed action captured when the view was built. Config comes through the constructor
 * or, after recreation, from the base class's saved object store.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Droid.Base;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace LorroTro.App.Droid.DialogFragments
{
    public class AlertDialogFragment : BaseDialogFragment
    {
        public const string ConfigBundleKey = "config";

        private TextView _btnCancel;
        private TextView _tvMessage;
        private TextView _tvTitle;
        private Android.Support.Design.Button.MaterialButton _btnOk;
        private LinearLayout _llButtonContainer;

        public Action CancelButtonClickAction { get; private set; }

        /// <summary>
        /// Each text property reads and writes its view, and returns null before OnCreateView has
        /// found the views.
        /// </summary>
        public string CancelButtonText
        {
            get => _btnCancel?.Text;
            set
            {
                if (_btnCancel != null)
                    _btnCancel.Text = value;
            }
        }

        public AlertConfig Config { get; private set; }

        public Action DismissedAction { get; private set; }

        public string Message
        {
            get => _tvMessage?.Text;
            set
            {
                if (_tvMessage != null)
                    _tvMessage.Text = value;
            }
        }

        public Action OkButtonClickAction { get; private set; }

        public string OkButtonText
        {
            get => _btnOk?.Text;
            set
            {
                if (_btnOk != null)
                    _btnOk.Text = value;
            }
        }

        public string Title
        {
            get => _tvTitle?.Text;
            set
            {
                if (_tvTitle != null)
                    _tvTitle.Text = value;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Config.CancelButtonClickAction?.Invoke();
            Dismiss();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Config.OkButtonClickAction?.Invoke();
            // Dismiss leads to OnDismiss, so OK runs its own action and then DismissedAction.
            Dismiss();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_dialog_alert, null);

            _tvTitle = view.FindViewById<TextView>(Resource.Id.tv_title);
            _tvMessage = view.FindViewById<TextView>(Resource.Id.tv_message);
            _llButtonContainer = view.FindViewById<LinearLayout>(Resource.Id.ll_button_container);
            _btnOk = view.FindViewById<Android.Support.Design.Button.MaterialButton>(Resource.Id.btn_ok);
            _btnCancel = view.FindViewById<TextView>(Resource.Id.tv_cancel);

            Title = Config.Title;
            Message = Config.Message;
            OkButtonText = Config.OkButtonText;
            OkButtonClickAction = Config.OkButtonClickAction;
            CancelButtonText = Config.CancelButtonText;
            CancelButtonClickAction = Config.CancelButtonClickAction;
            DismissedAction = Config.DismissedAction;

            // Text is read back from the views, so a null or whitespace-only config string hides
            // that part.
            if (string.IsNullOrWhiteSpace(Title)) _tvTitle.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(Message)) _tvMessage.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(OkButtonText)) _btnOk.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(CancelButtonText)) _btnCancel.Visibility = ViewStates.Gone;
            // For example, with OK text set and cancel text blank, the row stays with just OK;
            // with both blank, the row is hidden.
            if (_btnOk.Visibility == ViewStates.Gone && _btnCancel.Visibility == ViewStates.Gone)
                _llButtonContainer.Visibility = ViewStates.Gone;

            _tvTitle.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 0, 4, new View[] {_tvMessage});
            // The button row gets its margins as one unit, after the Gone decisions, with the
            // title and message views passed along.
            _llButtonContainer.ApplyDialogMargins(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 16, 0, new View[] {_tvTitle, _tvMessage});
            return view;
        }

        public override void OnSaveInstanceState(IDictionary<string, object> outState)
        {
            base.OnSaveInstanceState(outState);
            outState.Add(ConfigBundleKey, Config);
        }

        public override void OnRestoreSavedInstanceState(IDictionary<string, object> inState)
        {
            base.OnRestoreSavedInstanceState(inState);
            // Save always adds Config, so a dictionary saved by this class always holds this key.
            Config = (AlertConfig) inState[ConfigBundleKey];
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // This uses the copy made in OnCreateView, so if the view was never built the value is
            // null and nothing runs.
            DismissedAction?.Invoke();
        }

        /// <summary>
        /// Handlers are subscribed on resume and removed on pause, so each resume cycle leaves one
        /// handler per button.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (_btnOk != null)
                _btnOk.Click += OkButton_Click;

            if (_btnCancel != null)
                _btnCancel.Click += CancelButton_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            if (_btnOk != null)
                _btnOk.Click -= OkButton_Click;

            if (_btnCancel != null)
                _btnCancel.Click -= CancelButton_Click;
        }

        /// <summary>
        /// Android uses this constructor when recreating the fragment, and Config is then restored
        /// from saved state.
        /// </summary>
        public AlertDialogFragment()
        {
            SetStyle(StyleNormal, Resource.Style.BaseDialogFragment);
        }

        public AlertDialogFragment(AlertConfig config) : this()
        {
            Config = config;
        }
    }
}
