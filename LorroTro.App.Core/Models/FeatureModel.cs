/*
 * Base for feature rows, holding an icon and a name that raise change notifications only when
 * their value really changes, plus an untyped Data slot that raises none. Name turns null into
 * empty text, so it is never null.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Models
{
    public class FeatureModel : BaseModel
    {
        private Icon _icon;

        private string _name = string.Empty;

        public object Data { get; set; }

        public Icon Icon
        {
            get => _icon;
            set
            {
                if (_icon == value)
                {
                    return;
                }

                _icon = value;

                OnPropertyChanged(nameof(Icon));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                value = value ?? string.Empty;

                if (_name.Equals(value))
                {
                    return;
                }

                _name = value;

                OnPropertyChanged(nameof(Name));
            }
        }
    }
}
