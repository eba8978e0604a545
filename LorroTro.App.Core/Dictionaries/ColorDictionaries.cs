/*
 * Maps each listed Color value to a localized display name taken from Resources, so UI code can
 * show a color's name by looking it up in Titles.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Dictionaries
{
   /// <summary>
   /// Titles is one shared static dictionary built on first use. Reading a Color that has no entry
   /// here through the indexer throws KeyNotFoundException, while TryGetValue returns false.
   /// </summary>
   public static class ColorDictionaries
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public static Dictionary<Color, string> Titles { get; } = new Dictionary<Color, string>
      {
         {Color.Blue, Resources.ColorBlue},
         {Color.Green, Resources.ColorGreen},
         {Color.Red, Resources.ColorRed},
         {Color.Purple, Resources.ColorPurple},
         {Color.Orange, Resources.ColorOrange},
         {Color.Pink, Resources.ColorPink}
      };
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
