/*
 * Starts the WPF application and keeps a companion watcher process alive. The App constructor
 * reads the /debug and /dev flags, sets up log4net with Rollbar reporting, and hooks the startup,
 * exit and unhandled-exception events. OnAppStartup then binds GuiSync to the dispatcher, starts
 * hourly update polling, makes sure the watcher runs, connects the IPC server in the background,
 * loads plugins into the Broker and shows MainWindow. An unhandled UI exception shuts down
 * directly, while a finished update or an IPC "RestartApplication" message goes through
 * RequestRestart, whose handlers may cancel it. AppWatcherManager waits on the watcher process in
 * a background task and starts it again after it exits, unless auto-start is off or the install
 * flag is on.
 */
namespace TelteRo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Threading;

	using global::log4net;
	using global::log4net.Config;
	using global::log4net.Filter;
	using global::log4net.Layout;
	using global::log4net.Repository.Hierarchy;
	using Microsoft.Win32;

	using TelteRo.Autoupdate;
	using TelteRo.log4net.RestRollbar;
	using TelteRo.MainApp.IPC;
	using TelteRo.Modularity;
	using TelteRo.RestRollbar;
	using TelteRo.Utils;

	using TelteRo.InstallUtil;
	using TelteRo.IO;

	using Modules.KeyCutterVingcardModule;
	using Modules.PrintingModule;

	public partial class App : Application
	{
		private const string ConnectorTokenKey = "ConnectorToken";

        private readonly AppWatcherManager appWatcher = new AppWatcherManager();
        private readonly AutoUpdateManager autoUpdate = new AutoUpdateManager();

		private readonly Broker broker = new Broker();
		/// <summary>
		/// Set only by the /dev flag; it shows developer controls and skips writing the Run
		/// registry entry at startup.
		/// </summary>
		private bool devControlsEnabled;
		private readonly IPCServerConnector ipcServer = new IPCServerConnector();
		/// <summary>
		/// Filled by InitConnector from plugin discovery; may stay null or empty when every plugin
		/// loads.
		/// </summary>
		private IList<Exception> pluginLoadExceptions;

		private readonly PluginManager plugins = new PluginManager();

		public App()
		{
			if (CmdHelper.HasFlag("/debug"))
			{
				if (!Debugger.IsAttached)
				{
					Debugger.Launch();
				}
			}

			if (CmdHelper.HasFlag("/dev"))
			{
				this.devControlsEnabled = true;
			}

			// Logging is configured before any handler is hooked, so exceptions raised from here
			// on can be logged.
			this.InitializeLoging();

			this.Startup += this.OnAppStartup;
			this.Exit += this.OnAppExit;
			this.DispatcherUnhandledException += this.App_DispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

			this.TouchReferencedAssemblies();
		}

		public event EventHandler<CancelEventArgs> RestartApplicationRequested;

		public static App CurrentApp => (App)Current;

		public Broker Broker => this.broker;

		public bool DevControlsEnabled => this.devControlsEnabled;

		public ILog Log => LogManager.GetLogger(this.GetType());

        internal AutoUpdateManager AutoUpdate => this.autoUpdate;

		public Version FindCurrentVersion()
		{
			// Reads the file version attribute of the assembly holding App, not the entry
			// assembly.
			AssemblyFileVersionAttribute attr = this.GetType().Assembly.GetCustomAttributes(false)
				.OfType<AssemblyFileVersionAttribute>()
				.FirstOrDefault();

			if (Check.IsNull(attr))
			{
				return null;
			}

			Version version;
			Version.TryParse(attr.Version, out version);
			return version;
		}

		public string GetStartDirPath()
		{
			string execPath = Assembly.GetEntryAssembly().Location;
			return Path.GetDirectoryName(execPath);
		}

		/// <summary>
		/// Handlers of RestartApplicationRequested can set Cancel to veto the restart, and the
		/// result is false then; otherwise the restart runs and the result is true.
		/// </summary>
		public bool RequestRestart()
		{
			CancelEventArgs args = new CancelEventArgs();
			this.OnRestartApplicationRequested(args);
			if (args.Cancel) { return false; }

			this.RestartSync();
			return true;
		}

		/// <summary>
		/// Shuts down with exit code 1; nothing here launches a new instance of the process.
		/// </summary>
		public void Restart()
		{
			this.Log.Info("Restarting application.");
			this.Shutdown(1);
		}

		public void RestartSync()
		{
			// Hands Restart to GuiSync.SyncCall, which OnAppStartup bound to this application's
			// dispatcher, so Shutdown is issued through the GUI side even from the IPC, installer
			// or timer callbacks that call it.
			GuiSync.SyncCall(this.Restart);
		}

		protected virtual void OnRestartApplicationRequested(CancelEventArgs args)
		{
			this.RestartApplicationRequested.Raise(this, args);
		}

		private string AddPathQuotationIfRequired(string path)
		{
			// Strips any quotes already present before adding one pair, so both C:\a b\x.exe and
			// "C:\a b\x.exe" become "C:\a b\x.exe" and never get doubled quotes.
			return "\"{0}\"".ToInvariantFormat(path.Trim('"'));
		}

		private void AddStartupKeyToRegistry(string launcherFilePath, string cmdArguments)
		{
			string path = this.AddPathQuotationIfRequired(launcherFilePath);
			if (string.IsNullOrWhiteSpace(path)) { return; }

			string finalValue = path;

			// Arguments follow the quoted path after one space, e.g. "C:\root\TelteRoLauncher.exe"
			// /startup.
			if (!string.IsNullOrWhiteSpace(cmdArguments))
			{
				finalValue += " " + cmdArguments;
			}

			// Writes the value named "TelteRo" under the current user's Run key, overwriting an
			// earlier value, so each start refreshes the path.
			RegistryHelper.AccessCurrentUserNodeForWrite(
				@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
				node => node.SetValue("TelteRo", finalValue));
		}

		private void EnsureApplicationStartOnSystemStartup()
		{
			string execPath = Assembly.GetEntryAssembly().Location;
			string binPath = Path.GetDirectoryName(execPath);
			if (binPath == null) { return; }

			// The launcher sits one level above the bin directory. For an exe in
			// <root>\<dir>\TelteRo.exe it is <root>\TelteRoLauncher.exe.
			string winX86Path = Path.GetDirectoryName(binPath);
			if (winX86Path == null) { return; }

			string launcherPath = Path.Combine(winX86Path, "TelteRoLauncher.exe");

			// The /startup argument is what InitConnector later checks to open the main window
			// minimized.
			this.AddStartupKeyToRegistry(launcherPath, "/startup");
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// An exception already handled by another handler is left alone.
			if (e.Handled) { return; }

			this.Log.Exception(e.Exception);
			// Handled, so the exception does not also end the process and reach
			// CurrentDomain_UnhandledException; the restart shuts down with exit code 1.
			e.Handled = true;
			this.RestartSync();
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject can be a non-Exception object; in that case nothing is logged.
			Exception exc = e.FromNotNull(x => x.ExceptionObject as Exception);
			if (Check.IsNull(exc)) { return; }

			this.Log.Exception(exc);
		}

		private void OnAppExit(object sender, ExitEventArgs e)
		{
			this.StopsOtherTasks();
		}

		private void OnAppStartup(object sender, StartupEventArgs e)
		{
			// Must run first: later calls to RestartSync from other threads rely on GuiSync
			// knowing this dispatcher and UI thread.
			GuiSync.ChangeGuiDispatcher(this.Dispatcher);
			GuiSync.MarkThisThreadAsUI();

			this.StartAutoUpdate();

			this.appWatcher.AutoStartProcessAfterExit = true;
			// Setting AutoStartProcessAfterExit before the watch starts makes the exit handler
			// restart the watcher from its first exit on.
			if (!this.appWatcher.TryWatchOrStart())
			{
				this.Log.Warn("App watcher can not be watched nor started.");
			}

			this.RehookIpcServer();
			// The task is created unstarted, so Start is required; connecting then retries on a
			// pool thread without blocking startup.
			this.TryConnectIpcServerAsync().Start();

			this.InitConnector();

			if (!this.DevControlsEnabled)
			{
				// Developer runs started with /dev do not register themselves to start with
				// Windows.
				this.EnsureApplicationStartOnSystemStartup();
			}
		}

		private void OnAutoUpdateInstallerInstallEnded(object sender, UpdatePackageInstallResultEventArgs e)
		{
			UpdatePackageInstallResult result = e.Result;
			if (Check.IsNull(result))
			{
				CurrentApp.Log.Warn("Installing ended but has NULL result.");
				return;
			}

			if (!result.Succeeded)
			{
				CurrentApp.Log.Warn("Installing package '{0}' failed.".ToInvariantFormat(result.PackageVersion));
				return;
			}

			CurrentApp.Log.Info("Installing package '{0}' finished.".ToInvariantFormat(result.PackageVersion));

			// Check whether after installing with this process is being used the newest software.
			Version installedNewestVersion = VersionHelper.FindNewestInstalledVersion();
			if (Check.IsNull(installedNewestVersion))
			{
				CurrentApp.Log.Warn(new LogMessage(
					"{9C587D27-AB63-40AA-A4E0-8C67D70212E9}",
					"After install ended the newest installed version was found. Installed package version: '{0}'"
						.ToInvariantFormat(result.PackageVersion)));
				return;
			}

			Version currentVersion = this.FindCurrentVersion();
			if (Check.IsNull(currentVersion))
			{
				CurrentApp.Log.Warn(new LogMessage(
					"{799DDF41-0793-40E6-86BC-27FC5FE5E347}",
					"After install ended the currently running version was found. Installed package version: '{0}'"
						.ToInvariantFormat(result.PackageVersion)));
				return;
			}

			if (currentVersion < installedNewestVersion)
			{
				this.RequestRestart();
			}
		}

		private void OnIpcServerErrorOccured(object sender, ExceptionEventArgs e)
		{
			this.Log.Exception(e.Exception);
		}

		private void OnIpcServerMessageReceived(object sender, ValueEventArgs<string> e)
		{
			// The message text must match exactly, case included; any other message is ignored.
			if (e.Value == "RestartApplication")
			{
				this.RequestRestart();
			}
		}

		private void InitConnector()
		{
			this.plugins.DiscoverAndLoadAllPlugins(out this.pluginLoadExceptions);
			if (this.pluginLoadExceptions != null && this.pluginLoadExceptions.Count > 0)
			{
				foreach (Exception exc in this.pluginLoadExceptions)
				{
					this.Log.Exception(exc);
				}
			}

			// Plugins and the login handler are attached before LoadOrReset and Init, so the
			// broker has them when it initializes.
			this.broker.Plugins = this.plugins;
			this.broker.LoginSucceeded += this.Broker_LoginSucceeded;
			ConnectorSettings.Instance.LoadOrReset();
			this.broker.Init();

			MainWindowViewModel mainWinVM = new MainWindowViewModel(this.plugins, this.broker);
			mainWinVM.DevControlsVisible = this.DevControlsEnabled;

			MainWindow mainWin = new MainWindow
			{
				DataContext = mainWinVM
			};

			// Set before Show so a start from the Run entry never opens the window at normal size
			// first.
			if (CmdHelper.HasFlag("/startup"))
			{
				mainWin.WindowState = WindowState.Minimized;
			}

			mainWin.Show();
		}

		private void Broker_LoginSucceeded(object sender, ValueEventArgs<LoginData> e)
		{
			string enterpriseId = null;
			string enterpriseName = null;

			// With a null login value the Rollbar person gets a null Id and the plain machine
			// name.
			e.Value.ForNotNull(x =>
			{
				enterpriseId = x.EnterpriseId;
				enterpriseName = x.EnterpriseName;
			});

			RestRollbarClient.InitDefaultPerson(p =>
			{
				p.Id = enterpriseId;
				if (string.IsNullOrWhiteSpace(enterpriseName))
				{
					p.Username = Environment.MachineName;
				}
				else
				{
					// E.g. enterprise "Front" on machine "DESK1" gives the username "Front/DESK1".
					p.Username = "{0}/{1}".ToInvariantFormat(enterpriseName, Environment.MachineName);
				}
			});
		}

		private void InitializeLoging()
		{
			Type rollbarAppenderCheck = typeof(RestRollbarAppender);
			RestRollbarClient.InitDefaultNotifier("YOUR_ROLLBAR_ACCESS_TOKEN");
			RestRollbarClient.InitDefaultPerson(p => p.Username = Environment.MachineName);

			// Set before XmlConfigurator.Configure so the log layout can read AppVersion; it is
			// null when the version cannot be found.
			GlobalContext.Properties["AppVersion"] = this.FindCurrentVersion();

			XmlConfigurator.Configure();
		}

		private void RehookAutoUpdate()
		{
            // Removing before adding keeps exactly one subscription even if this runs more than
            // once.
            this.autoUpdate.Installer.InstallEnded -= this.OnAutoUpdateInstallerInstallEnded;
            this.autoUpdate.Installer.InstallEnded += this.OnAutoUpdateInstallerInstallEnded;
		}

		private void RehookIpcServer()
		{
			this.ipcServer.MessageReceived -= this.OnIpcServerMessageReceived;
			this.ipcServer.MessageReceived += this.OnIpcServerMessageReceived;

			this.ipcServer.ErrorOccured -= this.OnIpcServerErrorOccured;
			this.ipcServer.ErrorOccured += this.OnIpcServerErrorOccured;
		}

		private void StartAutoUpdate()
		{
			this.RehookAutoUpdate();

            this.autoUpdate.Installer.ApplicationRootDirectoryPath = InstallationDirectory.GetExplicitApplicationRootDirectory();
            this.autoUpdate.Installer.DownloadDirectoryPath = IOHelper.GetTempPath("TelteRo", "AutoUpdate", "Download");

            // Polls hourly; the Task.Run below asks for a first check at once, off the UI thread,
            // instead of waiting an hour.
            this.autoUpdate.PollingTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
            this.autoUpdate.PollingTimer.Start();
            Task.Run(() => this.autoUpdate.FeedDownloader.RequestCheckForUpdate());
		}

		private void StopsOtherTasks()
		{
            this.autoUpdate.StopTasks();
		}

		private Assembly[] TouchReferencedAssemblies()
		{
			// Prevent XML configurator to throw an exception that assembly is not loaded.
			Type[] referencedTypes = new[]
			{
				typeof(PrintingPlugin),
				typeof(KeyCutterVingcardModule),
			};

			// Prevent the C# compiler optimization for removing these variables.
			return referencedTypes.Select(t => t.Assembly).ToArray();
		}

		private bool TryConnectIpcServer()
		{
			// Ten attempts with a five-second pause after each failure, including the last, so a
			// failing server takes about 50 seconds of sleep before the warning.
			return this.TryConnectIpcServer(10, TimeSpan.FromSeconds(5));
		}

		private bool TryConnectIpcServer(int maxAttempts, TimeSpan sleepTime)
		{
			for (int i = 0; i < maxAttempts; i++)
			{
				try
				{
					this.ipcServer.Connect();
					return true;
				}
				catch (Exception exc)
				{
					this.Log.Exception(exc);
				}

				System.Threading.Thread.Sleep(sleepTime);
			}

			this.Log.Warn("TryConnectIPCServer failed.");
			return false;
		}

		private Task TryConnectIpcServerAsync()
		{
			// Returned unstarted; the caller owns starting it, and the bool result is not read.
			return new Task<bool>(this.TryConnectIpcServer);
		}
	}

	public class AppWatcherManager
	{
		private Process watchedProcess;
		private readonly object syncRoot = new object();

		/// <summary>
		/// Subscribing its own handler makes the restart logic run on every exit raised by
		/// HandleExitedProcess.
		/// </summary>
		public AppWatcherManager()
		{
			this.WatchedProcessExited += this.AppWatcherManager_WatchedProcessExited;
		}

		public event EventHandler WatchedProcessExited;

		public ILog Log => LogManager.GetLogger(this.GetType());

		public bool IsWatching
		{
			get
			{
				// The field is read once into a local so a concurrent reset to null between the
				// two checks cannot cause a null dereference.
				Process process = this.watchedProcess;
				if (Check.IsNotNull(process) && !process.HasExited)
				{
					return true;
				}

				return false;
			}
		}

		public bool AutoStartProcessAfterExit { get; set; }

		public bool TryWatchOrStart()
		{
			lock (this.syncRoot)
			{
				if (this.TryWatch()) { return true; }

				return this.TryStartAndWatch();
			}
		}

		public bool TryWatch()
		{
			// The PID comes from the /appWatcherPid argument; a missing or non-numeric value makes
			// this return false.
			string pidString = CmdHelper.GetValue("/appWatcherPid");

			int pid;
			if (!int.TryParse(pidString, out pid)) { return false; }

			return this.TryWatch(pid);
		}

		public bool TryWatch(int processId)
		{
			Process process;
			try
			{
				// GetProcessById throws when no such process runs; that is logged at Info level
				// and treated as not watchable.
				process = Process.GetProcessById(processId);
			}
			catch (Exception exc)
			{
				App.CurrentApp.Log.Info(exc);
				process = null;
			}

			if (Check.IsNull(process)) { return false; }

			return this.TryWatch(process);
		}

		public bool TryWatch(Process process)
		{
			Check.ThrowIfArgIsNull(process, "process");

			lock (this.syncRoot)
			{
				if (process.HasExited) { return false; }

				this.watchedProcess = process;

				// Checked again after the assignment: if the process exits in between,
				// HandleExitedProcess clears the field at once instead of leaving a dead process
				// stored.
				if (process.HasExited)
				{
					this.HandleExitedProcess(process);
					return false;
				}

				// The waiting task blocks a pool thread until the watcher exits, then raises
				// WatchedProcessExited from that thread.
				Task.Factory.StartNew(() =>
				{
					try
					{
						process.WaitForExit();
						this.HandleExitedProcess(process);
					}
					catch (Exception exc)
					{
						this.Log.Exception(exc);
					}
				});

				return true;
			}
		}

		public bool TryStartAndWatch()
		{
			ILog log = App.CurrentApp.Log;
			log.Info("Starting app watcher from main app.");

			string execPath = this.GetAppWatcherExeFilePath();
			if (!File.Exists(execPath))
			{
				log.Warn(new LogMessage(
					"{E343AD91-5C34-4A6B-B2BC-5FB8ACF4F7B7}",
					"App watcher file '{0}' does not exists.".ToInvariantFormat(execPath)));
				return false;
			}

			string arguments = this.GetAppWatcherCommandLineArguments();

			try
			{
				log.Info("Starting AppWatcher: " + execPath + " " + arguments);
				Process proc = Process.Start(execPath, arguments);
				if (this.TryWatch(proc)) { return true; }
			}
			catch (Exception exc)
			{
				// Start failures such as a bad path or access denied are logged and end as false.
				log.Error(exc.Message, exc);
			}

			return false;
		}

		public bool ShouldAutoStartProcessAfterExit()
		{
			// The install flag wins over AutoStartProcessAfterExit, so no restart happens while an
			// install is running.
			bool isInstalling = this.IsInstallingFlagOn();
			if (isInstalling) { return false; }

			if (this.AutoStartProcessAfterExit) { return true; }

			return false;
		}

		public bool IsInstallingFlagOn()
		{
			string appDir = App.CurrentApp.GetStartDirPath();
			// The flag is looked up in the parent of the start directory, the same directory that
			// holds the launcher; lookup errors count as flag off.
			string x86 = Path.GetDirectoryName(appDir);

			bool flagOn;
			try
			{
				flagOn = InstallHelper.IsInstallingFlagOn(x86);
			}
			catch (Exception exc)
			{
				this.Log.Error(exc);
				flagOn = false;
			}

			return flagOn;
		}

		protected virtual void OnWatchedProcessExited(EventArgs args)
		{
			this.WatchedProcessExited.Raise(this, args);
		}

		private void HandleExitedProcess(Process process)
		{
			lock (this.syncRoot)
			{
				// A waiter left over from an earlier process that was replaced by a newer one must
				// not clear or announce the newer one.
				if (this.watchedProcess != process)
				{
					return;
				}

				this.watchedProcess = null;
				// The event is raised while syncRoot is held, so the restart loop runs under the
				// lock; its own TryWatch calls re-enter it on the same thread, but TryWatchOrStart
				// from other threads waits.
				this.OnWatchedProcessExited(EventArgs.Empty);
			}
		}

		private void AppWatcherManager_WatchedProcessExited(object sender, EventArgs e)
		{
			this.Log.Warn("App watcher process exited.");

			// Retries every five seconds on the waiting task's thread until a start succeeds or
			// the install flag or auto-start setting stops the loop.
			while (this.ShouldAutoStartProcessAfterExit())
			{
				if (this.TryStartAndWatch())
				{
					return;
				}

				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
			}
		}

		private string GetAppWatcherExeFilePath()
		{
			string dirPath = App.CurrentApp.GetStartDirPath();
			return Path.Combine(dirPath, "TelteRoWatcher.exe");
		}

		private string GetAppWatcherCommandLineArguments()
		{
			string pid = "{0}".ToInvariantFormat(Process.GetCurrentProcess().Id);
			// The watcher gets this process's arguments without the executable path, with
			// /mainAppPid set to this PID and any /appWatcherPid removed.
			string[] args = CmdHelper.ReplaceOrAddValue(
				Environment.GetCommandLineArgs().Skip(1).ToArray(),
				"/mainAppPid",
				pid);
			args = CmdHelper.RemoveValue(args, "/appWatcherPid");

			return CmdHelper.ToString(args);
		}
	}
}
