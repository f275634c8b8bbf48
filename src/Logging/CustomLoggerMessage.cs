/*
 * Pairs a log4net level with its rendered text; both stay settable.
 */
using log4net.Core;

namespace TelteRo.Logging
{
	public class CustomLoggerMessage
	{
		public CustomLoggerMessage(Level level, string logMessage)
		{
			Level = level;
			Message = logMessage;
		}

		public Level Level { get; set; }
		public string Message { get; set; }
	}
}
