using System;
using System.Globalization;
using LorroTro.App.Core.Schema;
using LorroTro.App.Droid.Dictionaries;
using MvvmCross.Converters;

namespace LorroTro.App.Droid.Converters
{
    /// <summary>
    /// The core's Background as its drawable id, bound as "DrawableId Background,
    /// Converter=Background".
    /// </summary>
    public class BackgroundValueConverter : MvxValueConverter<Background, int>
    {
        protected override int Convert(Background value, Type targetType, object parameter, CultureInfo culture)
        {
            return BackgroundDictionaries.Backgrounds[value];
        }
    }
}
