using System.Collections.Generic;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Dictionaries
{
   /// <summary>
   /// Localised display names for each Color value, looked up by enum value.
   /// </summary>
   public static class ColorDictionaries
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public static Dictionary<Color, string> Titles { get; } = new Dictionary<Color, string>
      {
         {Color.blue, Resources.ColorBlue},
         {Color.green, Resources.ColorGreen},
         {Color.red, Resources.ColorRed},
         {Color.purple, Resources.ColorPurple},
         {Color.orange, Resources.ColorOrange},
         {Color.pink, Resources.ColorPink}
      };
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
