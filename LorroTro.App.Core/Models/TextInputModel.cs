using LorroTro.App.Core.Base;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// A labelled free-text row; subclasses react to changes of Result.
    /// </summary>
    public class TextInputModel : BaseModel
    {
        private string _result = string.Empty;

        public string EnterTextHint { get; set; }

        public string Hint { get; set; }

        public Icon Icon { get; set; }

        public InputType InputType { get; set; }

        /// <summary>
        /// Null is stored as an empty string; a change raises PropertyChanged("Result").
        /// </summary>
        public string Result
        {
            get => _result;
            set
            {
                value = value ?? string.Empty;

                if (_result.Equals(value))
                {
                    return;
                }

                _result = value;

                OnPropertyChanged(nameof(Result));
            }
        }
    }
}
