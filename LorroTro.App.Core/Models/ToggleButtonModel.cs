using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// An on/off button, such as one weekday of a timer's repeat row.
    /// </summary>
    public class ToggleButtonModel : BaseModel
    {
        private bool _toggleState;

        public string TextNormal { get; set; }

        public string TextOff { get; set; }

        public string TextOn { get; set; }

        public bool ToggleState
        {
            get => _toggleState;
            set
            {
                if (_toggleState == value)
                {
                    return;
                }

                _toggleState = value;

                OnPropertyChanged(nameof(ToggleState));
            }
        }
    }
}
