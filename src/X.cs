namespace TelteRo
{
	using System;
	using System.Globalization;
	using System.Threading;

	public static class X
	{
		public static TResult FromNotNull<T, TResult>(this T self, Func<T, TResult> func)
		{
			if (self == null)
			{
				return default(TResult);
			}

			return func(self);
		}

		public static void ForNotNull<T>(this T self, Action<T> action)
		{
			if (self != null)
			{
				action(self);
			}
		}

		/// <summary>
		/// Creates the value once, stores it in the field and returns it on every later call.
		/// </summary>
		public static T NotNull<T>(ref T field, Func<T> factory)
			where T : class
		{
			if (field == null)
			{
				field = factory();
			}

			return field;
		}

		public static T NotNull<TSelf, T>(this TSelf self, ref T field, Func<T> factory)
			where T : class
		{
			return NotNull(ref field, factory);
		}

		public static T FromNull<TSelf, T>(this TSelf self, ref T field, Func<T> factory)
			where T : class
		{
			return NotNull(ref field, factory);
		}

		/// <summary>
		/// Runs the action unless it is already running on the same flag, so a call from inside the
		/// action returns at once.
		/// </summary>
		public static void FlaggedAction(ref int flag, Action action)
		{
			if (Interlocked.CompareExchange(ref flag, 1, 0) != 0)
			{
				return;
			}

			try
			{
				action();
			}
			finally
			{
				Interlocked.Exchange(ref flag, 0);
			}
		}

		public static void Raise(this EventHandler handler, object sender, EventArgs args)
		{
			handler?.Invoke(sender, args);
		}

		public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
		{
			handler?.Invoke(sender, args);
		}

		public static string ToInvariantFormat(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static string ToCurrentUIFormat(this string format, params object[] args)
		{
			return string.Format(CultureInfo.CurrentUICulture, format, args);
		}
	}
}
