using System;
using System.Globalization;
using LorroTro.App.Droid.Dictionaries;
using MvvmCross.Converters;
using Color = Android.Graphics.Color;

namespace LorroTro.App.Droid.Converters
{
    /// <summary>
    /// A data-layer colour as an Android colour, bound as "TextColor IconColor, Converter=Color" or
    /// "BackgroundColor ..., Converter=Color". A colour that ColorDictionaries does not list throws
    /// on lookup, which MvxValueConverter passes on to the binding as an unset value.
    /// </summary>
    public class ColorValueConverter : MvxValueConverter<Data.Schema.Color, Color>
    {
        protected override Color Convert(Data.Schema.Color value, Type targetType, object parameter, CultureInfo culture)
        {
            return ColorDictionaries.Colors[value];
        }
    }
}
