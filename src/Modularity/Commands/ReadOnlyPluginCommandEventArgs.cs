/*
 * Event payload carrying a batch of commands. The array is stored as given, not copied.
 */
namespace TelteRo.Modularity.Commands
{
	using System;

	public class ReadOnlyPluginCommandEventArgs : EventArgs
	{
		public ReadOnlyPluginCommandEventArgs(ReadOnlyPluginCommand[] commands)
		{
			this.Commands = commands;
		}

		public ReadOnlyPluginCommand[] Commands { get; }
	}
}
