/*
 * Event payload carrying one exception to the event's handlers.
 */
namespace TelteRo
{
	using System;

	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception)
		{
			this.Exception = exception;
		}

		public Exception Exception { get; }
	}
}
