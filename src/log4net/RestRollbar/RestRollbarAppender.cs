namespace TelteRo.log4net.RestRollbar
{
	using System;

	using global::log4net.Appender;
	using global::log4net.Core;

	using TelteRo.RestRollbar;

	/// <summary>
	/// log4net appender that reports each event it receives to Rollbar.
	/// </summary>
	public class RestRollbarAppender : AppenderSkeleton
	{
		protected override void Append(LoggingEvent loggingEvent)
		{
			Exception exception = loggingEvent.ExceptionObject;

			// The fingerprint groups occurrences into one item: a LogMessage's id, or the one
			// marked on the exception.
			string fingerprint = (loggingEvent.MessageObject as LogMessage)?.Id
				?? exception?.Data[LogExtensions.FingerprintKey] as string;

			string level = ToRollbarLevel(loggingEvent.Level);
			if (exception?.Data[LogExtensions.WarningKey] is bool)
			{
				level = "warning";
			}

			RestRollbarClient.Send(level, loggingEvent.RenderedMessage, exception, fingerprint);
		}

		private static string ToRollbarLevel(Level level)
		{
			if (level >= Level.Critical)
			{
				return "critical";
			}

			if (level >= Level.Error)
			{
				return "error";
			}

			if (level >= Level.Warn)
			{
				return "warning";
			}

			return level >= Level.Info ? "info" : "debug";
		}
	}
}
