/*
 * Backs the main window: holds the device command list and a plugin command catalogue, tracks the
 * broker's login and download state, and turns broker and plugin events into list updates.
 * Changing the Broker moves event subscriptions from the old broker to the new one and reloads
 * every command from the loaded plugins. Event handlers hand their work to GuiSync so bound
 * properties change on the UI side. A failed login is passed on as ConnectorTokenRequested, and a
 * cancel request on a command view model goes to the plugin matching its device type.
 */
namespace TelteRo
{
	using System;
	using System.Linq;
	using System.Windows.Input;
	using TelteRo.CommandList;
	using TelteRo.CommandsGrid;
	using TelteRo.Linq;
	using TelteRo.Logging;
	using TelteRo.Modularity;
	using TelteRo.Modularity.Commands;
	using TelteRo.MVVM;



	public class MainWindowViewModel : ViewModelBase
	{
		public event EventHandler ConnectorTokenRequested;

		private readonly CommandListViewModel commands;
		private readonly DeviceCommandListViewModel commandList;

		private Broker broker;
		private CustomLoggerViewModel customLoggerViewModel;

		private bool devControlsVisible;

		private bool isLoggedIn;
		private bool isDownloadingCommands;
		private ICommand refreshCommand;


		/// <summary>
		/// The command list is built before Broker is assigned because the Broker setter reloads
		/// commands into it; IsLoggedIn is then seeded from the broker since only later changes
		/// arrive by event.
		/// </summary>
		public MainWindowViewModel(PluginManager pluginManager, Broker broker)
		{
			Check.ThrowIfArgIsNull(pluginManager, nameof(pluginManager));
			Check.ThrowIfArgIsNull(broker, nameof(broker));

			this.commandList = new DeviceCommandListViewModel();

			this.Broker = broker;
			this.IsLoggedIn = this.Broker.IsLoggedIn;

			this.commands = new CommandListViewModel(pluginManager);
		}

		private void Broker_IsLoggedInChanged(object sender, ValueChangeEventArgs<bool> e)
		{
			GuiSync.SyncCall(() => this.IsLoggedIn = e.NewValue);
		}

		private void Broker_IsDownloadingCommandsChanged(object sender, EventArgs e)
		{
			// The flag is read here, on the thread raising the event, and the captured value is
			// what gets applied through GuiSync.
			bool isDownloading = this.broker.IsDownloadingCommands;
			GuiSync.SyncCall(() => this.IsDownloadingCommands = isDownloading);
		}

		private void CommandVM_CancelCommandRequested(object sender, EventArgs args)
		{
			var commandVM = (DeviceCommandViewModel)sender;
			var plugin = this.Broker.Plugins.FindPluginByDeviceType(commandVM.DeviceTypeName);
			if (plugin != null)
			{
				plugin.TryCancelCommand(commandVM.Id);
			}
		}

		private void Plugins_CommandsChanged(object sender, ReadOnlyPluginCommandEventArgs e)
		{
			GuiSync.SyncCall(() =>
			{
				this.UpdateOrCreateCommands(e.Commands);
			});
		}

		private void RefreshCommands()
		{
			// Gathers the commands of every loaded, non-null plugin into one array; the list is
			// cleared first so commands no longer reported do not linger.
			var commands = this.Broker.Plugins.FromNotNull(
					pm => pm.GetLoadedPlugins()
								.IgnoreNulls()
								.SelectMany(x => x.GetCommands())
								.ToArray());

			// Reload
			this.CommandList.Clear();
			this.UpdateOrCreateCommands(commands);
		}

		private void Plugins_CommandsCleared(object sender, EventArgs e)
		{
			this.RefreshCommands();
		}

		private void RefreshCommandsDeep()
		{
			this.RefreshCommands();

			// The local reload happens first, then the broker is asked to download commands anew.
			this.Broker.ForceDownloadCommands();
		}

		private void SubscribeBrokerAndPluginManagerEvents(Broker broker)
		{
			if (broker == null)
			{
				return;
			}

			broker.IsLoggedInChanged += Broker_IsLoggedInChanged;
			broker.IsDownloadingCommandsChanged += Broker_IsDownloadingCommandsChanged;
			broker.LoginFailed += Broker_LoginFailed;

			var plugins = broker.Plugins;
			if (plugins == null)
			{
				return;
			}

			plugins.CommandsChanged += Plugins_CommandsChanged;
			plugins.CommandsCleared += Plugins_CommandsCleared;
		}

		private void UnsubscribeBrokerAndPluginManagerEvents(Broker broker)
		{
			if (broker == null)
			{
				return;
			}

			broker.IsLoggedInChanged -= Broker_IsLoggedInChanged;
			broker.IsDownloadingCommandsChanged -= Broker_IsDownloadingCommandsChanged;
			broker.LoginFailed -= Broker_LoginFailed;

			var plugins = broker.Plugins;
			if (plugins == null)
			{
				return;
			}

			plugins.CommandsChanged -= Plugins_CommandsChanged;
			plugins.CommandsCleared -= Plugins_CommandsCleared;
		}

		private void Broker_LoginFailed(object sender, EventArgs e)
		{
			this.ConnectorTokenRequested.Raise(this, EventArgs.Empty);
		}

		private void UpdateOrCreateCommands(ReadOnlyPluginCommand[] commands)
		{
			foreach (var request in commands)
			{
				var commandVM = this.CommandList.UpdateOrCreateCommand(request);
				// Removed commands are still passed to the list so it can update them, but they
				// get no cancel handler.
				if (request.IsRemoved == false)
				{
					// Removing before adding keeps exactly one cancel handler when the same view
					// model is returned for a repeated update of a command.
					commandVM.CancelCommandRequested -= CommandVM_CancelCommandRequested;
					commandVM.CancelCommandRequested += CommandVM_CancelCommandRequested;
				}
			}
		}

		public CommandListViewModel Commands => this.commands;

		public Broker Broker
		{
			get => this.broker;
			set
			{
				// Assigning the same broker again does not refresh.
				if (this.broker == value)
				{
					return; // nothing to do
				}

				// Here broker is the field, so the handlers detach from the outgoing broker before
				// the new one is stored and hooked.
				this.UnsubscribeBrokerAndPluginManagerEvents(broker);
				this.broker = value;
				this.SubscribeBrokerAndPluginManagerEvents(value);

				this.RefreshCommands();
			}
		}

		public CustomLoggerViewModel CustomLoggerViewModel
		{
			get => this.FromNull(
				ref this.customLoggerViewModel,
				() => new CustomLoggerViewModel());
		}
		
		/// <summary>
		/// List of commands
		/// </summary>
		public DeviceCommandListViewModel CommandList => this.commandList;

		/// <summary>
		/// Visibility of dev controls
		/// </summary>
		public bool DevControlsVisible
		{
			get => this.devControlsVisible;
			set => this.SetPropertyField(ref this.devControlsVisible, value);
		}

		/// <summary>
		/// Whether user is logged in or not
		/// </summary>
		public bool IsLoggedIn
		{
			get => this.isLoggedIn;
			set => this.SetPropertyField(ref this.isLoggedIn, value);
		}

		/// <summary>
		/// Whether commands are currently downloaded or not
		/// </summary>
		public bool IsDownloadingCommands
		{
			get => this.isDownloadingCommands;
			set => this.SetPropertyField(ref this.isDownloadingCommands, value);
		}

		public ICommand RefreshCommand
		{
			get
			{
				// Created on first access and reused, so bindings see the same command instance.
				if (this.refreshCommand == null)
				{
					this.refreshCommand = new RelayCommand(this.RefreshCommandsDeep);
				}

				return this.refreshCommand;
			}
		}
	}
}
