// Stands in for the app watcher, the separate program that keeps the connector running. The
// connector starts it as: TelteRoWatcher.exe <the connector's arguments> /mainAppPid=<pid>
// It waits for that connector to end. Exit code 1 (App.Restart) starts TelteRo.exe again, from the
// newest installed version folder or else from beside this file, and watches that one in turn;
// any other exit code ends the watcher.
namespace TelteRoWatcher
{
	using System;
	using System.Diagnostics;
	using System.IO;

	using TelteRo.Autoupdate;
	using TelteRo.InstallUtil;
	using TelteRo.Utils;

	public static class Program
	{
		public static void Main(string[] args)
		{
			int pid;
			if (!int.TryParse(CmdHelper.GetValue("/mainAppPid"), out pid))
			{
				Console.WriteLine("No /mainAppPid=<pid> given.");
				return;
			}

			// A connector started here watches this watcher instead of starting another one.
			string arguments = CmdHelper.ToString(CmdHelper.ReplaceOrAddValue(
				CmdHelper.RemoveValue(args, "/mainAppPid"), "/appWatcherPid", Process.GetCurrentProcess().Id.ToString()));

			Process connector;
			try
			{
				connector = Process.GetProcessById(pid);
				// On Windows the exit code of a process not started here is read only through a
				// handle taken while it runs.
				_ = connector.Handle;
			}
			catch (Exception exc)
			{
				Console.WriteLine("Connector {0} can not be watched: {1}", pid, exc.Message);
				return;
			}

			while (true)
			{
				Console.WriteLine("Watching connector {0}.", connector.Id);
				connector.WaitForExit();
				Console.WriteLine("Connector {0} ended with exit code {1}.", connector.Id, connector.ExitCode);
				if (connector.ExitCode != 1)
				{
					Console.WriteLine("Watcher ends.");
					return;
				}

				Version newest = VersionHelper.FindNewestInstalledVersion();
				string directory = newest == null
					? AppDomain.CurrentDomain.BaseDirectory
					: Path.Combine(InstallationDirectory.GetExplicitApplicationRootDirectory(), newest.ToString());
				string path = Path.Combine(directory, "TelteRo.exe");
				Console.WriteLine("Starting {0} {1}", path, arguments);
				connector = Process.Start(path, arguments);
			}
		}
	}
}
