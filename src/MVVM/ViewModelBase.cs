/*
 * Base for view models that raise PropertyChanged. SetPropertyField stores a value only when the
 * type's default equality says it differs. It then runs the optional callback with the old and new
 * values and raises PropertyChanged under the calling member's name, which the compiler fills in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using TelteRo.Lambdas;

namespace TelteRo.MVVM
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// An empty name tells the bindings that every property may have changed.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void OnPropertyChanged<T>(Expression<Func<T>> property)
		{
			OnPropertyChanged(property.ExtractTypeMemberInfo().Name);
		}

		protected bool SetPropertyField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			return SetPropertyField(ref field, value, null, propertyName);
		}

		protected bool SetPropertyField<T>(ref T field, T value, Action<ValueChangeEventArgs<T>> changed, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			T oldValue = field;
			field = value;
			// The callback runs after the field already holds the new value, but before
			// PropertyChanged listeners hear of it.
			changed?.Invoke(new ValueChangeEventArgs<T>(oldValue, value));
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
