namespace TelteRo.Modularity
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using global::log4net;

	using TelteRo.Modularity.Commands;

	/// <summary>
	/// A device plug-in: holds the commands of its device type and runs the pending ones, one at a
	/// time in sequence order, through the subclass's device call.
	/// </summary>
	public abstract class PluginBase
	{
		private readonly List<ReadOnlyPluginCommand> commands = new List<ReadOnlyPluginCommand>();
		private readonly object syncRoot = new object();
		private bool isWorking;

		public event EventHandler<ReadOnlyPluginCommandEventArgs> CommandsChanged;

		public abstract string DeviceTypeName { get; }

		private ILog Log => LogManager.GetLogger(this.GetType());

		public ReadOnlyPluginCommand[] GetCommands()
		{
			lock (this.syncRoot)
			{
				return this.commands.ToArray();
			}
		}

		/// <summary>
		/// Takes the commands and queues them as Pending for the worker; a command whose id is
		/// already held is ignored.
		/// </summary>
		public void AddCommands(params ReadOnlyPluginCommand[] newCommands)
		{
			ReadOnlyPluginCommand[] added;
			lock (this.syncRoot)
			{
				added = newCommands.Where(x => this.commands.All(y => y.Id != x.Id)).ToArray();
				this.commands.AddRange(added);
			}

			// Reported as received before the worker can see them, so that no change of theirs
			// is reported ahead of their arrival.
			this.OnCommandsChanged(added);

			lock (this.syncRoot)
			{
				foreach (ReadOnlyPluginCommand command in added)
				{
					command.State = PluginCommandState.Pending;
				}

				if (added.Length > 0 && !this.isWorking)
				{
					this.isWorking = true;
					Task.Factory.StartNew(this.RunPendingCommands, TaskCreationOptions.LongRunning);
				}
			}

			this.OnCommandsChanged(added);
		}

		/// <summary>
		/// Only a command still Pending can be cancelled; it becomes Cancelled and is removed.
		/// </summary>
		public bool TryCancelCommand(string id)
		{
			ReadOnlyPluginCommand command;
			lock (this.syncRoot)
			{
				command = this.commands.FirstOrDefault(x => x.Id == id && x.State == PluginCommandState.Pending);
				if (command == null)
				{
					return false;
				}

				command.State = PluginCommandState.Cancelled;
				command.IsRemoved = true;
				this.commands.Remove(command);
			}

			this.OnCommandsChanged(command);
			return true;
		}

		public void ClearCommands()
		{
			lock (this.syncRoot)
			{
				this.commands.Clear();
			}
		}

		/// <summary>
		/// Does on the device what the command's Data says; an exception ends the command in Error.
		/// </summary>
		protected abstract void ExecuteCommand(ReadOnlyPluginCommand command);

		private void RunPendingCommands()
		{
			while (true)
			{
				ReadOnlyPluginCommand command;
				lock (this.syncRoot)
				{
					command = this.commands
						.Where(x => x.State == PluginCommandState.Pending)
						.OrderBy(x => x.SequenceNumber)
						.FirstOrDefault();
					if (command == null)
					{
						this.isWorking = false;
						return;
					}

					command.State = PluginCommandState.Executing;
				}

				this.OnCommandsChanged(command);

				try
				{
					this.ExecuteCommand(command);
					lock (this.syncRoot)
					{
						command.State = PluginCommandState.Executed;
						command.IsRemoved = true;
						this.commands.Remove(command);
					}
				}
				catch (Exception exc)
				{
					this.Log.Warn(exc.Message, exc);
					lock (this.syncRoot)
					{
						// Leaves the plug-in, as an Executed one does; IsRemoved stays false, so the
						// list shows the error until the user dismisses it.
						command.ClientSideErrorMessage = exc.Message;
						command.State = PluginCommandState.Error;
						this.commands.Remove(command);
					}
				}

				this.OnCommandsChanged(command);
			}
		}

		private void OnCommandsChanged(params ReadOnlyPluginCommand[] changed)
		{
			if (changed.Length > 0)
			{
				this.CommandsChanged.Raise(this, new ReadOnlyPluginCommandEventArgs(changed));
			}
		}
	}
}
