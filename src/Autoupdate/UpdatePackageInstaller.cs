namespace TelteRo.Autoupdate
{
	using System;
	using System.IO;
	using System.IO.Compression;

	using global::log4net;

	using TelteRo.InstallUtil;

	/// <summary>
	/// Extracts a downloaded package to &lt;root&gt;\&lt;version&gt;\ with the installing flag on.
	/// </summary>
	public class UpdatePackageInstaller
	{
		public event EventHandler<UpdatePackageInstallResultEventArgs> InstallEnded;

		public string ApplicationRootDirectoryPath { get; set; }

		public string DownloadDirectoryPath { get; set; }

		private ILog Log => LogManager.GetLogger(this.GetType());

		internal void Install(Version version, string packageFilePath)
		{
			bool succeeded = false;
			string flagPath = Path.Combine(this.ApplicationRootDirectoryPath, InstallHelper.InstallingFlagFileName);
			string targetPath = Path.Combine(this.ApplicationRootDirectoryPath, version.ToString());
			try
			{
				// The flag keeps the app watcher from restarting the app in the middle.
				File.WriteAllText(flagPath, string.Empty);
				if (Directory.Exists(targetPath))
				{
					Directory.Delete(targetPath, true);
				}

				ZipFile.ExtractToDirectory(packageFilePath, targetPath);
				succeeded = true;
			}
			catch (Exception exc)
			{
				this.Log.Warn("Installing package '{0}' failed: {1}".ToInvariantFormat(version, exc.Message), exc);
				if (Directory.Exists(targetPath))
				{
					// A half-extracted version must not count as installed.
					Directory.Delete(targetPath, true);
				}
			}
			finally
			{
				File.Delete(flagPath);
			}

			this.InstallEnded.Raise(this, new UpdatePackageInstallResultEventArgs(new UpdatePackageInstallResult(succeeded, version)));
		}
	}
}
