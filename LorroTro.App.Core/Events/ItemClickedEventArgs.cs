/*
 * Event data that hands the clicked item to handlers. TItem must be a reference type, and Item is
 * a plain settable property, so it may be null.
 */
using System;

namespace LorroTro.App.Core.Events
{
   public class ItemClickedEventArgs<TItem> : EventArgs where TItem : class
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      public TItem Item { get; set; }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
