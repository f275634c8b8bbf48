namespace TelteRo.InstallUtil
{
	using System.IO;

	public static class InstallHelper
	{
		/// <summary>
		/// The installer keeps this file in the application root while it extracts a package.
		/// </summary>
		internal const string InstallingFlagFileName = "Installing.flag";

		public static bool IsInstallingFlagOn(string directoryPath)
		{
			return File.Exists(Path.Combine(directoryPath, InstallingFlagFileName));
		}
	}
}
