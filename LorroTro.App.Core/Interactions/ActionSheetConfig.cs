/*
 * Plain settings holder for one action sheet, with no behaviour of its own.
 */
using System.Collections.Generic;

namespace LorroTro.App.Core.Interactions
{
    public class ActionSheetConfig
    {
        /// <summary>
        /// Get-only and created with the object, so callers add entries to this list rather than
        /// assigning a new one.
        /// </summary>
        public List<ActionSheetItem> Items { get; } = new List<ActionSheetItem>();
        public System.Action CancelButtonClickAction { get; set; }
        public string CancelButtonText { get; set; }
        public System.Action DismissedAction { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
        public bool UseBottomSheet { get; set; }
    }
}
