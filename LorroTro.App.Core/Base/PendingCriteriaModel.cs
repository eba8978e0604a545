/*
 * Holds one step of a criteria checklist: whether its criteria are met, whether the step counts as
 * complete, and the label for its next button. The Icon and IconColor properties are computed from
 * CriteriaMet and have no setters. Because of that, the CriteriaMet setter raises change
 * notifications for them too, so views bound to the icon update along with it.
 */
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Base
{
    public class PendingCriteriaModel : BaseModel
    {
        #region Data Members

        private bool _criteriaMet;
        private bool _isStepComplete;

        #endregion

        #region Properties

        public bool CriteriaMet
        {
            get
            {
                return _criteriaMet;
            }
            set
            {
                // Equal values return early, so bindings are not notified when nothing changed.
                if (_criteriaMet == value)
                    return;

                _criteriaMet = value;

                OnPropertyChanged(nameof(CriteriaMet));

                // Icon and IconColor are derived from CriteriaMet, so their change must be
                // announced here or bound views would keep the old icon.
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IconColor));
            }
        }

        public Color IconColor
        {
            get
            {
                // Unmet criteria show as a warning-coloured cancel icon, and met criteria as a
                // primary-coloured check.
                if (!CriteriaMet)
                    return Color.Warning;

                return Color.Primary;
            }
        }

        public Icon Icon
        {
            get
            {
                if (!CriteriaMet)
                    return Icon.CancelOutline;

                return Icon.CheckCircleOutline;
            }
        }

        public bool IsStepComplete
        {
            get
            {
                return _isStepComplete;
            }
            set
            {
                if (_isStepComplete == value)
                    return;

                _isStepComplete = value;
                OnPropertyChanged(nameof(IsStepComplete));
            }
        }


        public string NextButtonText { get; }

        #endregion

        #region Constructors

        public PendingCriteriaModel(string nextButtonText)
        {
            // A null label falls back to the shared next action resource text.
            NextButtonText = nextButtonText ?? Resources.ActionNext;
        }

        #endregion
    }
}
