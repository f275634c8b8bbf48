/*
 * Wires one installer to a feed downloader and a timer whose every tick asks that downloader for a
 * check. The timer starts stopped, so callers set its Interval and call Start.
 */
namespace TelteRo.Autoupdate
{
	using System.Timers;

	public class AutoUpdateManager
	{
		public AutoUpdateManager()
		{
			this.Installer = new UpdatePackageInstaller();
			this.FeedDownloader = new UpdateFeedDownloader(this.Installer);
			this.PollingTimer = new Timer();
			this.PollingTimer.Elapsed += (sender, e) => this.FeedDownloader.RequestCheckForUpdate();
		}

		public UpdatePackageInstaller Installer { get; }

		public UpdateFeedDownloader FeedDownloader { get; }

		/// <summary>
		/// Each tick checks the feed.
		/// </summary>
		public Timer PollingTimer { get; }

		public void StopTasks()
		{
			this.PollingTimer.Stop();
		}
	}
}
