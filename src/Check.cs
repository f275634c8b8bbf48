/*
 * Null-test helpers. Extension calls compile to static calls, so x.IsNull() works on a null
 * receiver and never throws.
 */
namespace TelteRo
{
	using System;

	public static class Check
	{
		public static bool IsNull(this object self)
		{
			return self == null;
		}

		public static bool IsNotNull(this object self)
		{
			return self != null;
		}

		public static void ThrowIfArgIsNull(object arg, string name)
		{
			if (arg == null)
			{
				throw new ArgumentNullException(name);
			}
		}
	}
}
