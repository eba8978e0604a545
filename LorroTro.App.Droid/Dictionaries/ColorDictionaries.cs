/*
 * Maps each schema color to an Android color, either from fixed RGB values, which are fully
 * opaque, or from a color resource. The resource colors go through ContextCompat.GetColor and are
 * wrapped from their packed ARGB integer.
 */
using System.Collections.Generic;
using Android.App;
using Android.Support.V4.Content;
using LorroTro.App.Data.Schema;
using Color = Android.Graphics.Color;

namespace LorroTro.App.Droid.Dictionaries
{
    /// <summary>
    /// The dictionary is built once, when the class is first used. The resource-backed entries read
    /// Application.Context at that moment, so the application must already be running, and later
    /// changes to those resources are not picked up. A duplicate key in the initializer would throw
    /// during type initialization and make the whole class unusable.
    /// </summary>
    public static class ColorDictionaries
    {
        /*
         * Colors
         */
        public static Dictionary<Data.Schema.Color, Color> Colors { get; } = new Dictionary<Data.Schema.Color, Color>()
        {
            { Data.Schema.Color.Black, new Color(0, 0, 0) },
            { Data.Schema.Color.Blue, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.light_primary)) },
            { Data.Schema.Color.DarkModeBackground, new Color(247, 247, 247) },
            { Data.Schema.Color.DarkModeText, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.light_elements)) },
            { Data.Schema.Color.DarkModeTextFaded, new Color(179, 179, 179) },
            { Data.Schema.Color.DarkModeTextInverse, new Color(57, 57, 57) },
            { Data.Schema.Color.Green, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.light_secondary)) },
            { Data.Schema.Color.LightModeBackground, new Color(207, 207, 207) },
            { Data.Schema.Color.LightModeText, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.dark_elements)) },
            { Data.Schema.Color.LightModeTextInverse, new Color(255, 255, 255) },
            { Data.Schema.Color.Orange, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.light_highlight)) },
            { Data.Schema.Color.Purple, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.dark_primary)) },
            { Data.Schema.Color.Red, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.accent_red)) },
            { Data.Schema.Color.Teal, new Color(ContextCompat.GetColor(Application.Context, Resource.Color.dark_secondary)) },
        };
    }
}
