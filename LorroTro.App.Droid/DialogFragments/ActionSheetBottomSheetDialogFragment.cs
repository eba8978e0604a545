/*
 * Shows an action sheet as a bottom-sheet dialog built from an ActionSheetConfig, which is passed
 * to the constructor or restored from saved state under ConfigBundleKey. OnCreateView binds the
 * views, copies title, message and cancel text from Config through the property setters, fills the
 * option list, and hides any part that is empty. Click handlers exist only between OnResume and
 * OnPause. Each option or cancel click runs its action from Config and then dismisses the sheet,
 * and OnDismiss then runs Config's dismissed action.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Droid.Base;

namespace LorroTro.App.Droid.DialogFragments
{
    public class ActionSheetBottomSheetDialogFragment : BaseBottomSheetDialogFragment
    {
        /// <summary>
        /// OnSaveInstanceState writes Config under this key and OnRestoreSavedInstanceState reads
        /// it back, so both must use the same string.
        /// </summary>
        public const string ConfigBundleKey = "config";

        private TextView _btnCancel;
        private TextView _tvMessage;
        private TextView _tvTitle;
        private string _cancelButtonText;
        private string _message;
        private string _title;

        private ListView _lvOptions;

        public Action CancelButtonClickAction { get; private set; }

        public string CancelButtonText
        {
            get => _cancelButtonText;
            set
            {
                // Before OnCreateView binds the views, the assignment is dropped and the backing
                // field stays unset. The Message and Title setters behave the same way, so values
                // only stick once the views exist.
                if (_btnCancel == null)
                    return;

                _cancelButtonText = value;
                _btnCancel.Text = _cancelButtonText;
            }
        }

        public ActionSheetConfig Config { get; private set; }

        public Action DismissedAction { get; private set; }

        public string Message
        {
            get => _message;
            set
            {
                if (_tvMessage == null)
                    return;

                _message = value;
                _tvMessage.Text = _message;
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_tvTitle == null)
                    return;

                _tvTitle.Text = value;
                _title = value;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // The cancel action runs before Dismiss, so it happens ahead of the dismissed action
            // fired from OnDismiss.
            Config.CancelButtonClickAction?.Invoke();
            Dismiss();
        }

        private void Options_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Adapter positions map one-to-one onto Config.Items because the adapter is filled in
            // the same order. A position past the end is ignored instead of indexing out of range.
            if (e.Position >= Config.Items.Count)
                return;

            Config.Items[e.Position].ClickAction?.Invoke();
            Dismiss();
        }

        /**********************
         * Fragment Lifecycle *
         **********************/

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_action_sheet, null, false);

            _btnCancel = view.FindViewById<TextView>(Resource.Id.Cancel);
            _tvMessage = view.FindViewById<TextView>(Resource.Id.Message);
            _tvTitle = view.FindViewById<TextView>(Resource.Id.Title);
            _lvOptions = view.FindViewById<ListView>(Resource.Id.Options);

            // The views are now bound, so these setters both update the text and store the value
            // that the visibility checks below read.
            Title = Config.Title;
            Message = Config.Message;
            CancelButtonText = Config.CancelButtonText;
            
            // With no items, the list is hidden instead of being given an empty adapter.
            if (Config.Items.Count > 0)
            {
                var options = new ArrayAdapter<string>(Context, Resource.Layout.cell_text_label);
                foreach (var item in Config.Items)
                    options.Add(item.Text);
                _lvOptions.Adapter = options;
            }
            else _lvOptions.Visibility = ViewStates.Gone;

            // Each check reads the property the setter just stored; for example, a title of only
            // spaces leaves the title view hidden.
            if (string.IsNullOrWhiteSpace(Title))
                _tvTitle.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(Message))
                _tvMessage.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(CancelButtonText))
                _btnCancel.Visibility = ViewStates.Gone;

            // These calls come after the visibility checks, so every sibling view handed to them
            // already has its final visibility.
            _tvTitle.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 0, 4, _tvMessage);
            _lvOptions.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 16, 0, _tvTitle, _tvMessage);
            _btnCancel.ApplyDialogMargins(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 16, 0, _tvTitle, _tvMessage, _lvOptions);

            return view;
        }

        public override void OnSaveInstanceState(IDictionary<string, object> outState)
        {
            base.OnSaveInstanceState(outState);
            // Restore casts this entry back to ActionSheetConfig using the same key.
            outState.Add(ConfigBundleKey, Config);
        }

        public override void OnRestoreSavedInstanceState(IDictionary<string, object> inState)
        {
            base.OnRestoreSavedInstanceState(inState);
            // This replaces whatever the constructor set. After recreation through the
            // parameterless constructor, it is the only source of Config, which OnCreateView reads
            // straight away.
            Config = (ActionSheetConfig)inState[ConfigBundleKey];
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Runs on every dismissal, whether an option click, the cancel click or anything else
            // triggered it.
            Config.DismissedAction?.Invoke();
        }

        /*********************
         * Lifecycle Methods *
         *********************/

        public override void OnResume()
        {
            base.OnResume();
            // Handlers are added here and removed in OnPause in matching pairs, so repeated pause
            // and resume cycles never subscribe twice. The null checks cover resuming before the
            // views are bound.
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

        /******************
         * Initialization *
         ******************/

        public ActionSheetBottomSheetDialogFragment() { }

        /// <summary>
        /// OnCreateView reads the Config given here; the parameterless constructor leaves Config
        /// null until saved state is restored.
        /// </summary>
        public ActionSheetBottomSheetDialogFragment(ActionSheetConfig config)
        {
            Config = config;
        }
    }
}
