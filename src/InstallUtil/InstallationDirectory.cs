namespace TelteRo.InstallUtil
{
	using System.IO;

	public static class InstallationDirectory
	{
		/// <summary>
		/// The parent of the folder that holds TelteRo.exe: &lt;root&gt;\&lt;version&gt;\TelteRo.exe,
		/// with the launcher and every installed version under the root.
		/// </summary>
		public static string GetExplicitApplicationRootDirectory()
		{
			string binPath = Path.GetDirectoryName(typeof(InstallationDirectory).Assembly.Location);
			return Path.GetDirectoryName(binPath);
		}
	}
}
