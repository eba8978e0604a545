/*
 * Base screen for configuring a boost, offering a number picker limited to the values 1 to 60 and
 * styled with the app's darker grey and regular display font. OnCreate finds the scroll view and
 * picker and styles the picker. AddEventHandlers and RemoveEventHandlers register and unregister
 * the app bar as the scroll view's elevation view as a pair, so they need ScrollView to have been
 * found first. The help menu item runs the view model's help command.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Entities;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Views;
using NumberPicker = Android.Widget.NumberPicker;
using Object = Java.Lang.Object;

namespace LorroTro.App.Droid.Activities
{
    public class ConfigureBoostActivity<TViewModel, TEntity> : BaseActivity<TViewModel>
        where TViewModel : ConfigureBoostViewModel<TEntity>
        where TEntity : class
    {
        public NumberPicker NumberPicker { get; private set; }
        
        public ElevationScrollView ScrollView { get; private set; }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.helpButton:
                    ViewModel.HelpButtonClickCommand.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            ScrollView.RegisterElevationView(AppBar);
        }
        
        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            ScrollView.UnregisterElevationView(AppBar);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // Views
            ScrollView = FindViewById<ElevationScrollView>(Resource.Id.scrollView);
            NumberPicker = FindViewById<NumberPicker>(Resource.Id.numberPicker);
            
            // Labels are one-based: index 0 holds "1" and index 59 holds "60", one label per
            // picker value.
            var values = new string[60];
            for (var i = 1; i <= values.Length; i++)
            {
                values[i - 1] = i.ToString();
            }
            
            // Displayed values are cleared before the range changes so that an earlier array that
            // doesn't match the new range is never paired with it.
            NumberPicker.SetDisplayedValues(null);
            NumberPicker.MinValue = 1;
            NumberPicker.MaxValue = 60;
            NumberPicker.SetDisplayedValues(values);

            var textColor = new Color(ContextCompat.GetColor(this, Resource.Color.colorGreyDarker));
            var typeface = Resources.GetFont(Resource.Font.Sfns_Display_Regular);

            for (var i = 0; i < NumberPicker.ChildCount; i++)
            {
                // Only the EditText child, which shows the selected value, is styled; other
                // children are skipped.
                if (!(NumberPicker.GetChildAt(i) is EditText child)) continue;

                child.SetTextColor(textColor);
                child.SetTypeface(typeface, TypefaceStyle.Normal);

                // The picker's other wheel rows are drawn with a private Paint read by reflection;
                // if that field can't be found or read, the exception is swallowed and only the
                // EditText keeps the new colour and font.
                try
                {
                    var paintField = NumberPicker.Class.GetDeclaredField("mSelectorWheelPaint");
                    paintField.Accessible = true;
                    var paint = (Paint)paintField.Get(NumberPicker);
                    paint.Color = textColor;
                    paint.SetTypeface(typeface);
                    NumberPicker.Invalidate();
                }
                catch (Exception)
                { }
            }
        }
    }
}
