namespace TelteRo.Autoupdate
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Net;

	using global::log4net;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Reads the update feed ({Version, PackageUrl}) and hands a newer package to the installer.
	/// </summary>
	public class UpdateFeedDownloader
	{
		private readonly UpdatePackageInstaller installer;
		private int checkFlag;

		public UpdateFeedDownloader(UpdatePackageInstaller installer)
		{
			this.installer = installer;
		}

		private ILog Log => LogManager.GetLogger(this.GetType());

		/// <summary>
		/// Never throws: it runs on timer ticks, where a failure is only logged. A request while a
		/// check runs is dropped.
		/// </summary>
		public void RequestCheckForUpdate()
		{
			X.FlaggedAction(ref this.checkFlag, () =>
			{
				try
				{
					using (var client = new WebClient())
					{
						JObject feed = JObject.Parse(client.DownloadString(ConfigurationManager.AppSettings["AutoUpdateFeedUrl"]));
						Version version = Version.Parse((string)feed["Version"]);
						Version installed = VersionHelper.FindNewestInstalledVersion();
						if (installed != null && version <= installed)
						{
							return;
						}

						string packagePath = Path.Combine(this.installer.DownloadDirectoryPath, "TelteRo-{0}.zip".ToInvariantFormat(version));
						client.DownloadFile((string)feed["PackageUrl"], packagePath);
						this.installer.Install(version, packagePath);
					}
				}
				catch (Exception exc)
				{
					this.Log.Warn("Checking for an update failed: " + exc.Message, exc);
				}
			});
		}
	}
}
