/*
 * Process-wide singleton that turns each appender call into a message, keeps it as the latest, and
 * raises an event for subscribers.
 */
using System;
using log4net.Core;
using TelteRo.Linq;

namespace TelteRo.Logging
{
	public sealed class CustomLogger
	{
		private static CustomLogger instance;
		private static object syncRoot = new Object();

		private CustomLogger() { }

		public event EventHandler<ValueEventArgs<CustomLoggerMessage>> MessageLogged;

		public static CustomLogger Instance
		{
			get
			{
				var result = instance;

				if (Check.IsNotNull(result))
				{
					return result;
				}

				// The lock-free check returns an existing instance; reading the field again under
				// the lock means racing threads create just one.
				lock (syncRoot)
				{
					result = instance;

					if (Check.IsNull(result))
					{
						instance = result = new CustomLogger();
					}
				}

				return result;
			}
		}

		public CustomLoggerMessage LastLoggedMessage { get; private set; }

		public void Log(Level level, string logMessage)
		{
			var message = new CustomLoggerMessage(level, logMessage);

			// The property is set before the event fires, so handlers see the new message.
			LastLoggedMessage = message;

			OnMessageLogged(new ValueEventArgs<CustomLoggerMessage>(message));
		}

		private void OnMessageLogged(ValueEventArgs<CustomLoggerMessage> args)
		{
			MessageLogged.Raise(this, args);
		}
	}
}
