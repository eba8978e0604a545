namespace LorroTro.App.Core.Models
{
   /// <summary>
   /// Specific class for Support Documentation
   /// </summary>
   public class TroubleshootingArticleModel : GenericListModel
   {
      #region Properties
      //---------------------------------------------------------------------------------------------------
      /// <summary>
      /// Whether or not the user read this article
      /// </summary>
      public bool HasArticleBeenViewed { get; set; }

      /// <summary>
      /// Target of the article, kept alongside the viewed flag used for the list display.
      /// </summary>
      public string Link { get; set; }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public TroubleshootingArticleModel()
      {
         // Add default values
         Icon = Schema.Icon.LibraryBooks;
      }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
