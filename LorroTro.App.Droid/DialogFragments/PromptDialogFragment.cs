/*
 * Shows a text-input dialog driven by a PromptConfig: title, message, a hinted input field with an
 * optional icon and a mapped input type, plus OK and cancel buttons. Every edit is copied into
 * Config.Result, so the typed text lives on the config that callers hold and that is saved and
 * restored with the fragment. The buttons run the config's actions and dismiss, and each dismissal
 * runs the config's dismissed action. The views exist only after OnCreateView, and handlers are
 * attached only between resume and pause.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Dictionaries;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using MaterialButton = Android.Support.Design.Button.MaterialButton;

namespace LorroTro.App.Droid.DialogFragments
{
    public class PromptDialogFragment : BaseDialogFragment
    {
        public const string ConfigBundleKey = "config";

        private TextView _btnCancel;
        private TextView _tvMessage;
        private TextView _tvTitle;
        private MaterialButton _btnOk;
        private TextInputEditText _etField;
        private LinearLayout _llButtonContainer;
        private TextInputLayout _tilFieldContainer;

        public Action CancelButtonClickAction { get; private set; }

        public string CancelButtonText
        {
            get => _btnCancel?.Text;
            set
            {
                if (_btnCancel == null) return;
                _btnCancel.Text = value;
            }
        }

        public PromptConfig Config { get; private set; }

        public Action DismissedAction { get; private set; }

        public string Hint
        {
            get => _tilFieldContainer?.Hint;
            set
            {
                if (_tilFieldContainer == null) return;
                _tilFieldContainer.Hint = value;
            }
        }

        public string Message
        {
            get => _tvMessage?.Text;
            set
            {
                if (_tvMessage == null) return;
                _tvMessage.Text = value;
            }
        }

        public Action OkButtonClickAction { get; private set; }

        public string OkButtonText
        {
            get => _btnOk?.Text;
            set
            {
                if (_btnOk == null) return;
                _btnOk.Text = value;
            }
        }

        /// <summary>
        /// This proxies the input field. Config.Result, not this property, carries the text once
        /// the view is gone.
        /// </summary>
        public string Result
        {
            get => _etField?.Text;
            set
            {
                if (_etField != null)
                    _etField.Text = value;
            }
        }

        public string Title
        {
            get => _tvTitle?.Text;
            set
            {
                if (_tvTitle == null) return;
                _tvTitle.Text = value;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Config.CancelButtonClickAction?.Invoke();
            Dismiss();
        }

        private void Field_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes the live text into the config, so an OK action reading Config.Result gets the
            // latest input.
            Config.Result = _etField.Text;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // OK and cancel both dismiss after their action, and the dismissal then triggers the
            // dismissed action in OnDismiss.
            Config.OkButtonClickAction?.Invoke();
            Dismiss();
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_dialog_prompt, null);
            _tvTitle = view.FindViewById<TextView>(Resource.Id.tv_title);
            _tvMessage = view.FindViewById<TextView>(Resource.Id.tv_message);
            _tilFieldContainer = view.FindViewById<TextInputLayout>(Resource.Id.til_field_container);
            _etField = view.FindViewById<TextInputEditText>(Resource.Id.et_field);
            _llButtonContainer = view.FindViewById<LinearLayout>(Resource.Id.ll_button_container);
            _btnOk = view.FindViewById<MaterialButton>(Resource.Id.btn_ok);
            _btnCancel = view.FindViewById<TextView>(Resource.Id.tv_cancel);

            Title = Config.Title;
            Message = Config.Message;
            Hint = Config.Hint;
            // Restores earlier text, such as input saved before recreation. This runs before
            // OnResume subscribes TextChanged, so it does not write back into Config.
            Result = Config.Result;
            OkButtonText = Config.OkButtonText;
            CancelButtonText = Config.CancelButtonText;

            // The zeros leave the left, top and bottom drawable slots empty, so only the right
            // slot gets the mapped icon resource.
            if (Config.Icon.HasValue)
                _etField.SetCompoundDrawablesWithIntrinsicBounds(0, 0, IconDictionaries.Icons[Config.Icon.Value], 0);


            // The config's input type is translated to an Android InputType through
            // InputTypeDictionaries.
            _etField.InputType = InputTypeDictionaries.InputTypes[Config.InputType];

            // Blank or null texts hide their views, and the button row disappears when both
            // buttons are hidden.
            if (string.IsNullOrWhiteSpace(Title)) _tvTitle.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(Message)) _tvMessage.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(OkButtonText)) _btnOk.Visibility = ViewStates.Gone;
            if (string.IsNullOrWhiteSpace(CancelButtonText)) _btnCancel.Visibility = ViewStates.Gone;
            if (_btnOk.Visibility == ViewStates.Gone && _btnCancel.Visibility == ViewStates.Gone)
                _llButtonContainer.Visibility = ViewStates.Gone;

            _tvTitle.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 0, 4, new View[] {_tvMessage});
            _tilFieldContainer.ApplyDialogMargins(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 16, 0, new View[] {_tvTitle, _tvMessage});
            // Margins are applied after visibility is settled, and the button row is passed the
            // title, message and input field views.
            _llButtonContainer.ApplyDialogMargins(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 16, 0, new View[] {_tvTitle, _tvMessage, _etField});
            // Focusing the field and requesting visible soft input opens the keyboard as soon as
            // the dialog shows.
            _etField.RequestFocus();
            Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);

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
            // Config, including any typed Result, comes back from the object store before
            // OnCreateView refills the field from it.
            Config = (PromptConfig) inState[ConfigBundleKey];
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            Config.DismissedAction?.Invoke();
        }

       
        /// <summary>
        /// Subscribing here, after OnCreateView has set the initial text, means only user edits
        /// flow into Config. OnPause removes each handler, so repeated resumes do not stack them.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (_etField != null)
                _etField.TextChanged += Field_TextChanged;

            if (_btnOk != null)
                _btnOk.Click += OkButton_Click;

            if (_btnCancel != null)
                _btnCancel.Click += CancelButton_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            if (_etField != null)
                _etField.TextChanged -= Field_TextChanged;

            if (_btnOk != null)
                _btnOk.Click -= OkButton_Click;

            if (_btnCancel != null)
                _btnCancel.Click -= CancelButton_Click;
        }


        /// <summary>
        /// Android calls this constructor on recreation, and Config is then supplied by
        /// OnRestoreSavedInstanceState.
        /// </summary>
        public PromptDialogFragment()
        {
            SetStyle(StyleNormal, Resource.Style.BaseDialogFragment);
        }

        public PromptDialogFragment(PromptConfig config) : this()
        {
            Config = config;
        }
    }
}
