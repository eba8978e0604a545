/*
 * Maps each listed DarkModeStyle (light, dark, follow the system) to its localized title from
 * Resources. The dictionary is built once and shared by every caller.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Dictionaries
{
   public static class DarkModeStyleDictionaries
   {
      public static Dictionary<DarkModeStyle, string> Titles { get; } = new Dictionary<DarkModeStyle, string>
      {
         { DarkModeStyle.Light, Resources.TitleLightMode },
         { DarkModeStyle.Dark, Resources.TitleDarkMode },
         { DarkModeStyle.Auto, Resources.TitleFollowSystemMode }
      };
   }
}
