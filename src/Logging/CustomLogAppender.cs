/*
 * Passes each log4net event, rendered by the layout and with its level, to the CustomLogger
 * singleton.
 */
using log4net.Appender;
using log4net.Core;

namespace TelteRo.Logging
{
	public class CustomLogAppender : AppenderSkeleton
	{
		protected override void Append(LoggingEvent loggingEvent)
		{
			CustomLogger.Instance.Log(loggingEvent.Level, RenderLoggingEvent(loggingEvent));
		}
	}
}
