namespace TelteRo
{
	using System;
	using System.Threading;
	using System.Windows.Threading;

	/// <summary>
	/// Runs calls on the GUI thread once a dispatcher is registered; before that, and on the GUI
	/// thread itself, calls run at once.
	/// </summary>
	public static class GuiSync
	{
		private static readonly object syncRoot = new object();
		private static Dispatcher guiDispatcher;
		private static int uiThreadId = -1;

		public static void ChangeGuiDispatcher(Dispatcher dispatcher)
		{
			guiDispatcher = dispatcher;
		}

		public static void MarkThisThreadAsUI()
		{
			uiThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public static void SyncCall(Action action)
		{
			Dispatcher dispatcher = guiDispatcher;
			if (Thread.CurrentThread.ManagedThreadId == uiThreadId)
			{
				action();
				return;
			}

			if (dispatcher == null)
			{
				// With no GUI thread yet, the lock still runs the calls one at a time, as that
				// thread would.
				lock (syncRoot)
				{
					action();
				}

				return;
			}

			// Posted, not waited for: a caller that holds a lock (log4net holds its appender's)
			// would otherwise wait for a GUI thread that may be waiting for that lock.
			dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
		}
	}
}
