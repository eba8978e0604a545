/*
 * Holds the layout id, the menu id (zero for none) and the back-arrow flag that BaseActivity reads
 * by reflection from an activity class.
 */
using System;

namespace LorroTro.App.Droid.Attributes
{
    public class ActivityLayoutAttribute : Attribute
    {
        #region Properties

        public bool EnableBackButton { get; set; }

        public int LayoutResourceId { get; set; }

        public int MenuResourceId { get; set; }

        #endregion
    }
}
