/*
 * Holds the verification code for a step that must pass before the user can move on. The setter
 * turns null into an empty string and ignores a value equal to the current one. Otherwise it
 * stores the value, raises a change and calls Recalculate. Recalculate leaves validation to
 * AppCore.AppClient.Users.IsVerificationCodeValid and stores the answer in CriteriaMet.
 */
using System;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Models
{
   public class VerificationCodeModel : PendingCriteriaModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private String _verificationCode = String.Empty;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public String EnterVerificationCodeHint => Resources.HintEnterVerificationCode;
      /// <summary>
      /// Starts empty, and CriteriaMet is not computed until the first differing value arrives.
      /// </summary>
      public String VerificationCode
      {
         get { return _verificationCode; }
         set
         {
            // Ensure the value is not null
            value = value ?? String.Empty;

            // Update only if it has changed
            if (_verificationCode.Equals(value)) { return; }
            // String.Equals here is ordinal and case-sensitive, so changing "abc" to "ABC" counts
            // as a change. An equal value skips both the notification and the recheck.
            _verificationCode = value;
            OnPropertyChanged(nameof(VerificationCode));

            // Recalculate results
            Recalculate();
         }
      }
      public String VerificationCodeHint => Resources.HintVerificationCode;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Methods
      //---------------------------------------------------------------------------------------------------
      private void Recalculate()
      {
         // Figure out if we can proceed
         CriteriaMet = AppCore.AppClient.Users.IsVerificationCodeValid(VerificationCode);
      }
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Constructor
      //---------------------------------------------------------------------------------------------------
      public VerificationCodeModel(String nextButtonText) : base(nextButtonText) { }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
