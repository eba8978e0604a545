/*
 * Describes one choice in an action sheet: the Text to show and the ClickAction to run when that
 * choice is picked.
 */
using System;

namespace LorroTro.App.Core.Interactions
{
   public class ActionSheetItem
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public Action ClickAction { get; set; }
      /// <summary>
      /// Both properties start out null, and nothing here requires either one to be set.
      /// </summary>
      public String Text { get; set; }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public ActionSheetItem() { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
