/*
 * Plain settings holder for an alert dialog: title, message, OK and cancel button text, and an
 * Action for each button and for dismissal. Nothing is defaulted or checked, so any member may be
 * null.
 */
using System;

namespace LorroTro.App.Core.Interactions
{
   public class AlertConfig
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public Action CancelButtonClickAction { get; set; }
      public String CancelButtonText { get; set; }
      public Action DismissedAction { get; set; }
      public String Message { get; set; }
      public Action OkButtonClickAction { get; set; }
      public String OkButtonText { get; set; }
      public String Title { get; set; }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
