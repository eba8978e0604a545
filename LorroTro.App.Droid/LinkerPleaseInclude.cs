/*
 * Each method reads, writes or subscribes to members of one widget type, such as click and text
 * events, Visibility, Enabled, Value, Min and Max. This gives the linker direct references to
 * members that MvvmCross bindings reach only by name, so those members are kept in the build.
 */
using Android.Support.Design.Button;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace LorroTro.App.Droid
{
    public class LinkerPleaseInclude
    {
        public void Include(View view)
        {
            view.Click += (s, e) => { };
            view.LongClick += (s, e) => { };
            // Reading and then writing the property references both its getter and its setter.
            view.Visibility = view.Visibility + 1;
        }

        public void Include(TextView textView)
        {
            textView.AfterTextChanged += (s, e) =>
            {
                textView.Text = textView.Text ?? "";
            };
        }

        public void Include(MaterialButton materialButton)
        {
            materialButton.Enabled = !materialButton.Enabled;
        }

        public void Include(CompoundButton compoundButton)
        {
            compoundButton.CheckedChange += (s, e) => { };
        }

        public void Include(NumberPicker picker)
        {
            // The subscription references the event, and the handler body references both the
            // Value getter and the setter.
            picker.ValueChanged += (s, e) => { picker.Value += 1; };
        }

        public void Include(ToggleButton toggleButton)
        {
            toggleButton.TextChanged += (s, e) =>
            {
                toggleButton.Text = toggleButton.Text ?? "";
                toggleButton.TextOn = toggleButton.TextOn ?? "";
                toggleButton.TextOff = toggleButton.TextOff ?? "";
            };
        }

        public void Include(SeekBar seekBar)
        {
            seekBar.ProgressChanged += (s, e) =>
            {
                seekBar.Min += 1;
                seekBar.Max += 1;
            };
        }
    }
}
