using LorroTro.App.Droid.Dictionaries;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace LorroTro.App.Droid.TemplateSelectors
{
    /// <summary>
    /// Picks each row's layout from LayoutDictionaries.ItemLayouts by the item's exact type. The
    /// layout id is the view type, so rows of the same layout are recycled together.
    /// </summary>
    public class BaseModelItemTemplateSelector : IMvxTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Layout for an item whose type has no entry in ItemLayouts.
        /// </summary>
        public int ItemTemplateId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The view type is the layout id itself.
        /// </summary>
        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        /// <summary>
        /// The layout of the item's exact type; a subclass does not take its base type's layout.
        /// </summary>
        public int GetItemViewType(object forItemObject)
        {
            if (forItemObject != null && LayoutDictionaries.ItemLayouts.TryGetValue(forItemObject.GetType(), out var layoutId))
                return layoutId;

            return ItemTemplateId;
        }

        #endregion
    }
}
