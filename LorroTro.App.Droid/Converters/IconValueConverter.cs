using System;
using System.Globalization;
using LorroTro.App.Core.Schema;
using LorroTro.App.Droid.Dictionaries;
using MvvmCross.Converters;

namespace LorroTro.App.Droid.Converters
{
    /// <summary>
    /// The core's Icon as its drawable id, bound as "DrawableId Icon, Converter=Icon".
    /// </summary>
    public class IconValueConverter : MvxValueConverter<Icon, int>
    {
        protected override int Convert(Icon value, Type targetType, object parameter, CultureInfo culture)
        {
            return IconDictionaries.Icons[value];
        }
    }
}
