namespace TelteRo.Autoupdate
{
	using System;
	using System.IO;
	using System.Linq;

	using TelteRo.InstallUtil;

	public static class VersionHelper
	{
		/// <summary>
		/// The newest version-named folder under the application root that holds TelteRo.exe, or
		/// null when there is none.
		/// </summary>
		public static Version FindNewestInstalledVersion()
		{
			string root = InstallationDirectory.GetExplicitApplicationRootDirectory();
			if (!Directory.Exists(root))
			{
				return null;
			}

			return Directory.GetDirectories(root)
				.Where(x => File.Exists(Path.Combine(x, "TelteRo.exe")))
				.Select(x =>
				{
					Version version;
					return Version.TryParse(Path.GetFileName(x), out version) ? version : null;
				})
				.Where(x => x != null)
				.Max();
		}
	}
}
