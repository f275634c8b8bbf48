/*
 * Event payload that carries a single value of any type.
 */
namespace TelteRo
{
	using System;

	public class ValueEventArgs<T> : EventArgs
	{
		public ValueEventArgs(T value)
		{
			this.Value = value;
		}

		public T Value { get; }
	}
}
