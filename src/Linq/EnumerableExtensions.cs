namespace TelteRo.Linq
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class EnumerableExtensions
	{
		public static IEnumerable<T> IgnoreNulls<T>(this IEnumerable<T> source)
		{
			return source.Where(x => x != null);
		}

		/// <summary>
		/// Lazy: the action runs for each item only as the result is enumerated.
		/// </summary>
		public static IEnumerable<T> Each<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (T item in source)
			{
				action(item);
				yield return item;
			}
		}

		public static void Go<T>(this IEnumerable<T> source)
		{
			using (IEnumerator<T> enumerator = source.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
				}
			}
		}
	}
}
