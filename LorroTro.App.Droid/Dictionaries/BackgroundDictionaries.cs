/*
 * Maps each Background value to the drawable resource shown for it. Only two values have entries,
 * so any other value has no drawable here.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Droid.Dictionaries
{
    public static class BackgroundDictionaries
    {
        /*
         * Backgrounds
         */
        public static Dictionary<Background, int> Backgrounds { get; } = new Dictionary<Background, int>()
        {
            { Background.CompanyLogo, Resource.Drawable.ic_cloud },
            { Background.AppIcon, Resource.Drawable.ic_cloud_darker },
        };
    }
}
