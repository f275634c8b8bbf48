namespace TelteRo.Modularity
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	using global::log4net;

	using TelteRo.Modularity.Commands;

	/// <summary>
	/// Holds one instance of every plug-in class found in the loaded assemblies and routes commands
	/// to them by device type.
	/// </summary>
	public class PluginManager
	{
		private readonly List<PluginBase> plugins = new List<PluginBase>();

		public event EventHandler<ReadOnlyPluginCommandEventArgs> CommandsChanged;

		public event EventHandler CommandsCleared;

		private ILog Log => LogManager.GetLogger(this.GetType());

		/// <summary>
		/// Creates each concrete plug-in class once; a class that fails to load or be created adds
		/// one entry to the exceptions.
		/// </summary>
		public void DiscoverAndLoadAllPlugins(out IList<Exception> exceptions)
		{
			exceptions = new List<Exception>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException exc)
				{
					// Types that need assemblies missing here (WPF under Mono) are left out.
					types = exc.Types.Where(x => x != null).ToArray();
				}

				foreach (Type type in types.Where(IsPluginClass))
				{
					if (this.plugins.Any(x => x.GetType() == type))
					{
						continue;
					}

					try
					{
						var plugin = (PluginBase)Activator.CreateInstance(type);
						plugin.CommandsChanged += this.Plugin_CommandsChanged;
						this.plugins.Add(plugin);
					}
					catch (Exception exc)
					{
						exceptions.Add(exc);
					}
				}
			}
		}

		public PluginBase[] GetLoadedPlugins()
		{
			return this.plugins.ToArray();
		}

		public ReadOnlyPluginCommand[] GetCommands()
		{
			return this.plugins.SelectMany(x => x.GetCommands()).ToArray();
		}

		public PluginBase FindPluginByDeviceType(string deviceTypeName)
		{
			return this.plugins.FirstOrDefault(x => x.DeviceTypeName == deviceTypeName);
		}

		public void AddCommands(params ReadOnlyPluginCommand[] commands)
		{
			foreach (IGrouping<string, ReadOnlyPluginCommand> group in commands.GroupBy(x => x.DeviceTypeName))
			{
				PluginBase plugin = this.FindPluginByDeviceType(group.Key);
				if (plugin == null)
				{
					this.Log.Warn(new LogMessage(
						"{3D0A4E59-6C11-4A0B-9E0D-2F6B1C8A7E42}",
						"No plugin for device type '{0}'; its commands are skipped.".ToInvariantFormat(group.Key)));
					continue;
				}

				plugin.AddCommands(group.ToArray());
			}
		}

		public void ClearCommands()
		{
			foreach (PluginBase plugin in this.plugins)
			{
				plugin.ClearCommands();
			}

			this.CommandsCleared.Raise(this, EventArgs.Empty);
		}

		private static bool IsPluginClass(Type type)
		{
			try
			{
				return typeof(PluginBase).IsAssignableFrom(type) && !type.IsAbstract;
			}
			catch (TypeLoadException)
			{
				// A type with WPF fields or bases cannot load under Mono; it is no plug-in.
				return false;
			}
		}

		private void Plugin_CommandsChanged(object sender, ReadOnlyPluginCommandEventArgs e)
		{
			this.CommandsChanged.Raise(this, e);
		}
	}
}
