/*
 * The states a plug-in command can be in over its life.
 */
namespace TelteRo.Modularity.Commands
{
	public enum PluginCommandState
	{
		PendingSend,
		Pending,
		Executing,
		Executed,
		Cancelled,
		Error,
		Ignored,
		IgnoredDuplicate,
	}
}
