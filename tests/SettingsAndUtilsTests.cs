/*
 * Covers ConnectorSettings persistence, CmdHelper argument editing and NotifyList.SilentAction.
 * The settings tests write the real settings file under the user's application data folder. So the
 * class snapshots the file's bytes when each instance is built, and xUnit's Dispose, run after
 * each test, restores those bytes or deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using TelteRo.Collections;
using TelteRo.Utils;
using Xunit;

namespace TelteRo.Tests
{
  public class SettingsAndUtilsTests : IDisposable
  {
    private static readonly string SettingsPath = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelteRo", "ConnectorSettings.xml");

    /// <summary>
    /// Null records that no settings file existed, so Dispose deletes whatever the test wrote.
    /// </summary>
    private readonly byte[] savedSettings = File.Exists(SettingsPath) ? File.ReadAllBytes(SettingsPath) : null;

    // The tests leave the settings file of this machine as they found it.
    public void Dispose()
    {
      if (this.savedSettings == null)
      {
        File.Delete(SettingsPath);
      }
      else
      {
        File.WriteAllBytes(SettingsPath, this.savedSettings);
      }
    }

    [Fact]
    public void SettingsAreSavedAndLoadedAgain()
    {
      var settings = ConnectorSettings.Instance;
      settings.ConnectorToken = "saved-token";
      settings.PlatformAddress = "http://127.0.0.1:1/";
      settings.RefreshInterval = 12500;
      settings.Save();
      // These changes after Save must be replaced by the saved values when LoadOrReset reads the
      // file.
      settings.ConnectorToken = "changed";
      settings.RefreshInterval = 1;

      settings.LoadOrReset();

      Assert.Equal("saved-token", settings.ConnectorToken);
      Assert.Equal("http://127.0.0.1:1/", settings.PlatformAddress);
      Assert.Equal(12500, settings.RefreshInterval);
    }

    [Fact]
    public void AMissingOrBrokenSettingsFileGivesTheResetValues()
    {
      var settings = ConnectorSettings.Instance;
      Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
      // Both a truncated XML file and a missing file must fall back to the reset values.
      foreach (bool broken in new[] { true, false })
      {
        if (broken)
        {
          File.WriteAllText(SettingsPath, "<ConnectorSettings><ConnectorToken>x");
        }
        else
        {
          File.Delete(SettingsPath);
        }

        // A non-default token makes the assertion prove that the reset really happened.
        settings.ConnectorToken = "x";
        settings.LoadOrReset();

        Assert.Equal(string.Empty, settings.ConnectorToken);
        Assert.Equal("http://127.0.0.1:18080/", settings.PlatformAddress);
        Assert.Equal(15000, settings.RefreshInterval);
      }
    }

    [Fact]
    public void WatcherArgumentsGetThisProcessIdAndLoseTheWatcherId()
    {
      // As AppWatcherManager builds the app watcher's command line.
      string[] args = CmdHelper.ReplaceOrAddValue(
        new[] { "/startup", "/mainAppPid=1", "/appWatcherPid=7", "/log=C:\\My Logs" }, "/mainAppPid", "42");
      args = CmdHelper.RemoveValue(args, "/appWatcherPid");

      // The old "/mainAppPid=1" is dropped and the new value is appended at the end, and ToString
      // quotes the argument that contains a space.
      Assert.Equal("/startup \"/log=C:\\My Logs\" /mainAppPid=42", CmdHelper.ToString(args));
    }

    [Fact]
    public void SilentActionRaisesOneResetInsteadOfAnEventPerChange()
    {
      var list = new NotifyList<int>(new ThreadSafeList<int>());
      var actions = new List<NotifyCollectionChangedAction>();
      list.CollectionChanged += (s, e) => actions.Add(e.Action);

      list.Add(1);
      // Only the outer SilentAction raises an event when it ends, as a single Reset. The list goes
      // from [1] to [1,3,2], then [3,2], then sorts to [2,3], and the earlier Add still raises its
      // own event.
      list.SilentAction(() =>
      {
        list.AddRange(new[] { 3, 2 });
        list.SilentAction(() => list.RemoveAt(0));
        list.Quicksort(Comparer<int>.Default);
      });

      Assert.Equal("Add Reset", string.Join(" ", actions));
      Assert.Equal(new[] { 2, 3 }, list);
    }
  }
}
