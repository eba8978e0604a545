using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;

namespace LorroTro.App.Droid.DialogFragments
{
    /// <summary>
    /// Modal progress dialog with a message, shown by MessagingService.ShowLoading and dismissed by
    /// HideLoading. Back and outside taps do not close it.
    /// </summary>
    public class LoadingDialogFragment : BaseDialogFragment
    {
        public const string MessageBundleKey = "message";

        /// <summary>
        /// Text beside the spinner; set once, as ShowLoading reuses a visible dialog unchanged.
        /// </summary>
        public string Message { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var padding = (int)DimensionHelper.DpToPx(24);

            // A spinner with the message beside it; the view is built here, as it has no layout.
            var view = new LinearLayout(Context);
            view.SetGravity(GravityFlags.CenterVertical);
            view.SetPadding(padding, padding, padding, padding);
            view.AddView(new ProgressBar(Context));

            var tvMessage = new TextView(Context) { Text = Message };
            tvMessage.SetPadding(padding, 0, 0, 0);
            // Whitespace-only text hides the message, leaving the spinner alone.
            if (string.IsNullOrWhiteSpace(Message)) tvMessage.Visibility = ViewStates.Gone;
            view.AddView(tvMessage);

            return view;
        }

        public override void OnSaveInstanceState(IDictionary<string, object> outState)
        {
            base.OnSaveInstanceState(outState);
            outState.Add(MessageBundleKey, Message);
        }

        public override void OnRestoreSavedInstanceState(IDictionary<string, object> inState)
        {
            base.OnRestoreSavedInstanceState(inState);
            Message = (string)inState[MessageBundleKey];
        }

        /// <summary>
        /// Used by the platform on recreation; Message is then filled by restore before
        /// OnCreateView.
        /// </summary>
        public LoadingDialogFragment()
        {
            // The theme's own dialog window, which gives the built view its background.
            SetStyle(StyleNoTitle, 0);
            Cancelable = false;
        }

        public LoadingDialogFragment(string message) : this()
        {
            Message = message;
        }
    }
}
