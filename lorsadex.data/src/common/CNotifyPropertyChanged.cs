using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace lorsadex.data.common
{
	/// <summary>
	/// Base of the data and view classes: raises PropertyChanged when a property really changes.
	/// The event is not serialized, so derived [Serializable] classes stay serializable.
	/// </summary>
	[Serializable]
	public class CNotifyPropertyChanged : INotifyPropertyChanged
	{
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Assigns and notifies only when the value differs. The field may belong to another
		/// object (e.g. a *_Serializable settings object).
		/// </summary>
		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Lambda form: OnPropertyChanged(() => Mute).
		/// </summary>
		protected void OnPropertyChanged<T>(Expression<Func<T>> property)
		{
			OnPropertyChanged((property.Body as MemberExpression)?.Member.Name);
		}
	}
}
