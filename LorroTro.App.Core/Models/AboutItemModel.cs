/*
 * Bindable pair of strings, Title and Value, that raises a change notification only when a setter
 * gets a different value.
 */
using System;
using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.Models
{
	public class AboutItemModel : BaseModel
	{
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				// Null is stored as empty, so the backing field is never null and the Equals call
				// below cannot throw.
				value = value ?? string.Empty;

				if (_title.Equals(value))
					return;

				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
		private string _title = string.Empty;

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				value = value ?? string.Empty;

				if (_value.Equals(value))
					return;

				_value = value;
				OnPropertyChanged(nameof(Value));
			}
		}
		private string _value = string.Empty;
	}
}
