/*
 * Event payload pairing a value before and after one change, as SetPropertyField passes it.
 */
namespace TelteRo
{
	using System;

	public class ValueChangeEventArgs<T> : EventArgs
	{
		public ValueChangeEventArgs(T oldValue, T newValue)
		{
			this.OldValue = oldValue;
			this.NewValue = newValue;
		}

		public T OldValue { get; }

		public T NewValue { get; }
	}
}
