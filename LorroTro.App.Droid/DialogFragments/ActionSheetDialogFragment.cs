/*
 * Shows an action sheet dialog built from an ActionSheetConfig: title, message, a list of option
 * texts and a cancel button, each hidden when it has nothing to show. Clicking an option or cancel
 * runs the matching config action and dismisses the dialog, and every dismissal then runs the
 * config's dismissed action. Config arrives through the constructor, or after recreation through
 * the base class's object store before OnCreateView reads it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Droid.Base;

namespace LorroTro.App.Droid.DialogFragments
{
    public class ActionSheetDialogFragment : BaseDialogFragment
    {
        public const string ConfigBundleKey = "config";

        private TextView _btnCancel;
        private TextView _tvMessage;
        private TextView _tvTitle;
        private ListView _lvOptions;

        public System.Action CancelButtonClickAction { get; private set; }

        /// <summary>
        /// The text properties proxy the views, so before OnCreateView they return null and setting
        /// them does nothing.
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

        public ActionSheetConfig Config { get; private set; }

        public System.Action DismissedAction { get; private set; }

        public string Message
        {
            get => _tvMessage?.Text;
            set
            {
                if (_tvMessage != null)
                    _tvMessage.Text = value;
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

        private void Options_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Positions map to Config.Items indices because the adapter is filled in item order. A
            // position past the last item is ignored.
            if (e.Position >= Config.Items.Count) return;
            // Dismiss leads to OnDismiss, so a tapped option runs its own action first and then
            // the dismissed action.
            Config.Items[e.Position].ClickAction?.Invoke();
            Dismiss();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_dialog_actionsheet, null);

            _tvTitle = view.FindViewById<TextView>(Resource.Id.tv_title);
            _tvMessage = view.FindViewById<TextView>(Resource.Id.tv_message);
            _lvOptions = view.FindViewById<ListView>(Resource.Id.lv_options);
            _btnCancel = view.FindViewById<TextView>(Resource.Id.tv_cancel);

            Title = Config.Title;
            Message = Config.Message;
            CancelButtonText = Config.CancelButtonText;
            CancelButtonClickAction = Config.CancelButtonClickAction;
            DismissedAction = Config.DismissedAction;

            // With no items, the list is collapsed entirely instead of showing an empty adapter.
            if (Config.Items.Count > 0)
            {
                var adapter = new ArrayAdapter<string>(Context, Resource.Layout.spinner_item_dark);

                foreach (ActionSheetItem item in Config.Items)
                    adapter.Add(item.Text);

                _lvOptions.Adapter = adapter;
            }
            else _lvOptions.Visibility = ViewStates.Gone;


            // These checks read the text back from the views, so null, empty or whitespace-only
            // config strings all hide their view.
            if (string.IsNullOrWhiteSpace(Title)) _tvTitle.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(Message)) _tvMessage.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(CancelButtonText)) _btnCancel.Visibility = ViewStates.Gone;

            // This runs after all visibility decisions, so each call sees the final visibility of
            // the views passed to it.
            _tvTitle.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 0, 4, new View[] {_tvMessage});
            _lvOptions.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 16, 0, new View[] {_tvTitle, _tvMessage});
            _btnCancel.ApplyDialogMargins(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 16, 0, new View[] {_tvTitle, _tvMessage, _lvOptions});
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
            // Save always adds Config, so the saved dictionary is never empty and the base class
            // always stores it under a GUID.
            Config = (ActionSheetConfig) inState[ConfigBundleKey];
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            Config.DismissedAction?.Invoke();
        }

        /// <summary>
        /// Handlers are attached on resume and detached on pause, so each resume holds one
        /// subscription per view and no clicks are handled while paused.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if (_lvOptions != null)
                _lvOptions.ItemClick += Options_ItemClick;

            if (_btnCancel != null)
                _btnCancel.Click += CancelButton_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            if (_lvOptions != null)
                _lvOptions.ItemClick -= Options_ItemClick;

            if (_btnCancel != null)
                _btnCancel.Click -= CancelButton_Click;
        }

        /// <summary>
        /// Android uses the parameterless constructor when it recreates the fragment. Config is
        /// then filled from saved state instead of by the other constructor.
        /// </summary>
        public ActionSheetDialogFragment()
        {
            SetStyle(StyleNormal, Resource.Style.BaseDialogFragment);
        }

        public ActionSheetDialogFragment(ActionSheetConfig config) : this()
        {
            Config = config;
        }
    }
}
