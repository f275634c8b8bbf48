/*
 * Marks exceptions through their Data dictionary and logs them with log4net: at Warn when marked
 * by Warning, and at Error otherwise.
 */
namespace TelteRo
{
	using System;

	using global::log4net;

	public static class LogExtensions
	{
		// The marks travel in Exception.Data, where the Rollbar appender reads them.
		internal const string WarningKey = "TelteRo.Warning";
		internal const string FingerprintKey = "TelteRo.Fingerprint";

		public static void Exception(this ILog log, Exception exception)
		{
			// The bool type test means a missing key, or a value of another type under it, counts
			// as not a warning instead of throwing.
			if (exception.Data[WarningKey] is bool && (bool)exception.Data[WarningKey])
			{
				log.Warn(exception.Message, exception);
			}
			else
			{
				log.Error(exception.Message, exception);
			}
		}

		public static Exception Warning(this Exception exception)
		{
			exception.Data[WarningKey] = true;
			return exception;
		}

		public static Exception Fingerprint(this Exception exception, string fingerprint)
		{
			exception.Data[FingerprintKey] = fingerprint;
			return exception;
		}
	}
}
