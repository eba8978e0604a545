/*
 * Holds a fragment's layout resource id and menu resource id as settable properties.
 */
using System;

namespace LorroTro.App.Droid.Attributes
{
    public class FragmentLayoutAttribute : Attribute
    {
        #region Properties

        public int LayoutResourceId { get; set; }

        public int MenuResourceId { get; set; }

        #endregion
    }
}
