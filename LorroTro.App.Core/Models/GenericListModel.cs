/*
 * Base list row with a title, description, icon and icon colour, each raising a change
 * notification only when its value really changes, plus an untyped Data slot that raises none.
 * Title and Description turn null into empty text, so the stored strings are never null and Equals
 * can be called on them.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Models
{
    public class GenericListModel : BaseModel
    {
        private string _description = string.Empty;

        private Color _iconColor;

        private Icon _icon;

        private string _title = string.Empty;

        /// <summary>
        /// Raises no change notification, so bindings won't see a new value.
        /// </summary>
        public object Data { get; set; }

        public string Description
        {
            get => _description;
            set
            {
                value = value ?? string.Empty;

                // string.Equals compares ordinally, so a change in letter case alone counts as a
                // change.
                if (_description.Equals(value))
                {
                    return;
                }

                _description = value;

                OnPropertyChanged(nameof(Description));
                // ShowDescription is computed from Description, so it must be announced here; it
                // is false for empty or whitespace-only text.
                OnPropertyChanged(nameof(ShowDescription));
            }
        }

        public Color IconColor
        {
            get => _iconColor;
            set
            {
                if (_iconColor == value)
                {
                    return;
                }

                _iconColor = value;

                OnPropertyChanged(nameof(IconColor));
            }
        }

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

        public bool ShowDescription => !string.IsNullOrWhiteSpace(Description);

        public string Title
        {
            get => _title;
            set
            {
                value = value ?? string.Empty;

                if (_title.Equals(value))
                {
                    return;
                }

                _title = value;

                OnPropertyChanged(nameof(Title));
            }
        }
    }
}
