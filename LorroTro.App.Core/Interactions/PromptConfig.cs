/*
 * Settings for a text prompt dialog. It has the same button, message and dismissal members as
 * AlertConfig, plus a Hint, an optional Icon, an InputType and a settable Result string. Icon is
 * nullable, so null means no icon is set.
 */
using System;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Interactions
{
   public class PromptConfig
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public Action CancelButtonClickAction { get; set; }
      public String CancelButtonText { get; set; }
      public Action DismissedAction { get; set; }
      public String Hint { get; set; }
      public Icon? Icon { get; set; }
      public InputType InputType { get; set; }
      public String Message { get; set; }
      public Action OkButtonClickAction { get; set; }
      public String OkButtonText { get; set; }
      public String Result { get; set; }
      public String Title { get; set; }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
