/*
 * Opens or creates a current-user registry key for writing, passes it to the action, and disposes
 * it even if the action throws.
 */
namespace TelteRo.Utils
{
	using System;
	using Microsoft.Win32;

	public static class RegistryHelper
	{
		public static void AccessCurrentUserNodeForWrite(string subKeyPath, Action<RegistryKey> action)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKeyPath))
			{
				action(key);
			}
		}
	}
}
