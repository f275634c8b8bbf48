/*
 * Runs AutoUpdateManager against an UpdateServer that serves zip files written into a temporary
 * folder for each test, then checks what lands in the application root. Install outcomes are
 * collected from InstallEnded into results. Dispose stops the timer and server, deletes the
 * package folder and removes every 9.* version folder under the root, so test versions start with
 * 9 to be found by that pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using global::log4net.Core;
using PlatformStub;
using TelteRo.Autoupdate;
using TelteRo.InstallUtil;
using TelteRo.IO;
using TelteRo.Logging;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  public class AutoUpdateTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for each test, and the GUID gives each instance its own package
    /// folder.
    /// </summary>
    private readonly string packages = IOHelper.GetTempPath("TelteRo.Tests", Guid.NewGuid().ToString());
    private readonly string root = InstallationDirectory.GetExplicitApplicationRootDirectory();
    private readonly UpdateServer server;
    private readonly AutoUpdateManager manager = new AutoUpdateManager();
    private readonly List<UpdatePackageInstallResult> results = new List<UpdatePackageInstallResult>();

    public AutoUpdateTests()
    {
      ConfigureLog4net();
      // UpdateServer scans the folder on every feed request, so packages written later in a test
      // are still offered.
      this.server = new UpdateServer(18081, this.packages, TextWriter.Null);
      this.server.Start();

      // As App.StartAutoUpdate sets it up.
      this.manager.Installer.ApplicationRootDirectoryPath = InstallationDirectory.GetExplicitApplicationRootDirectory();
      this.manager.Installer.DownloadDirectoryPath = IOHelper.GetTempPath("TelteRo", "AutoUpdate", "Download");
      this.manager.Installer.InstallEnded += (s, e) => this.results.Add(e.Result);
    }

    public void Dispose()
    {
      this.manager.StopTasks();
      this.server.Dispose();
      Directory.Delete(this.packages, true);
      // Only 9.* folders are deleted, so any other version in the root is left alone.
      foreach (string dir in Directory.GetDirectories(this.root, "9.*"))
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void ANewerVersionIsInstalledOnATimerTickWithTheInstallingFlagOnMeanwhile()
    {
      using (ZipArchive zip = ZipFile.Open(Path.Combine(this.packages, "TelteRo-9.1.0.0.zip"), ZipArchiveMode.Create))
      {
        zip.CreateEntry("TelteRo.exe");
        // Large enough that extracting it takes a while to watch.
        using (Stream data = zip.CreateEntry("data.bin", CompressionLevel.Fastest).Open())
        {
          // 48 << 20 is 50,331,648 zero bytes, which extraction must write back out, so the
          // install stays in progress long enough for the watcher to see the flag.
          data.Write(new byte[48 << 20], 0, 48 << 20);
        }
      }

      bool flagSeen = false;
      var stop = new CancellationTokenSource();
      // Polls the flag as fast as it can. flagSeen only ever goes from false to true, and the Join
      // below makes its final value visible to the test thread.
      var watcher = new Thread(() =>
      {
        while (!stop.IsCancellationRequested)
        {
          flagSeen |= InstallHelper.IsInstallingFlagOn(this.root);
        }
      });
      watcher.Start();
      // 50 ms ticks fire several times during the long install. The assertions expect a single
      // result, so a tick during a running install must not start a second one.
      this.manager.PollingTimer.Interval = 50;
      this.manager.PollingTimer.Start();
      WaitUntil(() => this.results.Count > 0, "the install to end");
      this.manager.StopTasks();
      stop.Cancel();
      watcher.Join();

      // Single() also fails if more than one install ended.
      Assert.True(this.results.Single().Succeeded);
      Assert.Equal(new Version(9, 1, 0, 0), this.results.Single().PackageVersion);
      Assert.True(File.Exists(Path.Combine(this.root, "9.1.0.0", "data.bin")));
      Assert.Equal(new Version(9, 1, 0, 0), VersionHelper.FindNewestInstalledVersion());
      Assert.True(flagSeen);
      Assert.False(InstallHelper.IsInstallingFlagOn(this.root));
    }

    [Fact]
    public void AnOlderOrBrokenPackageOrAnUnreachableFeedInstallsNothing()
    {
      Directory.CreateDirectory(Path.Combine(this.root, "9.1.0.0"));
      File.WriteAllText(Path.Combine(this.root, "9.1.0.0", "TelteRo.exe"), string.Empty);
      // Its contents do not matter: because it is older, it must produce no result and no folder.
      using (ZipFile.Open(Path.Combine(this.packages, "TelteRo-9.0.0.0.zip"), ZipArchiveMode.Create))
      {
      }

      // The assertions follow the call at once, so they rely on RequestCheckForUpdate finishing
      // the check and any install before it returns.
      this.manager.FeedDownloader.RequestCheckForUpdate();
      Assert.Empty(this.results);
      Assert.False(Directory.Exists(Path.Combine(this.root, "9.0.0.0")));

      File.WriteAllText(Path.Combine(this.packages, "TelteRo-9.2.0.0.zip"), "not a zip");
      this.manager.FeedDownloader.RequestCheckForUpdate();
      Assert.False(this.results.Single().Succeeded);
      Assert.Equal(new Version(9, 2, 0, 0), this.results.Single().PackageVersion);
      Assert.False(Directory.Exists(Path.Combine(this.root, "9.2.0.0")));
      Assert.False(InstallHelper.IsInstallingFlagOn(this.root));
      Assert.Equal(new Version(9, 1, 0, 0), VersionHelper.FindNewestInstalledVersion());

      // With the server closed, the feed request fails, and the check must log a warning rather
      // than throw.
      this.server.Dispose();
      this.manager.FeedDownloader.RequestCheckForUpdate();
      Assert.Equal(Level.Warn, CustomLogger.Instance.LastLoggedMessage.Level);
      Assert.Contains("Checking for an update failed", CustomLogger.Instance.LastLoggedMessage.Message);
    }
  }
}
