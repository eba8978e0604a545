using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Base of the user and group entities: raises PropertyChanged with the property's name when a
	/// value changes. Not mapped itself.
	/// </summary>
	public abstract class NotifyingEntity : INotifyPropertyChanged
	{
		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Methods
		/// <summary>
		/// Stores the value and raises PropertyChanged, unless it equals the current one.
		/// </summary>
		protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return;

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
