/*
 * Drives the CommandsGrid view models: CommandListViewModel, which mirrors the commands held by a
 * PluginManager, and CommandViewModelList with its Sort order. The first test uses the
 * GatedTestPlugin loaded through PluginTests.LoadPlugins. Its Gate holds the worker on the running
 * command, so the test can release one command at a time and watch rows being added, refreshed in
 * place and removed. The second test builds rows directly and checks their order and which rows
 * can remove themselves.
 */
using System.Collections.Generic;
using System.Linq;
using TelteRo.Collections;
using TelteRo.CommandsGrid;
using TelteRo.Modularity.Commands;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  public class CommandsGridTests
  {
    [Fact]
    public void GridAddsRefreshesAndRemovesCommandsByTheMergeRulesInComparerOrder()
    {
      var plugins = PluginTests.LoadPlugins();
      var gated = (GatedTestPlugin)plugins.FindPluginByDeviceType("TestDevice");
      var grid = new CommandListViewModel(plugins);

      // "blocker" has sequence 0 and goes first. Waiting until it is Executing makes sure the
      // worker is held at the gate before the other commands arrive, so those stay queued in the
      // grid.
      var blocker = Command("blocker", "TestDevice", "Gate", PluginCommandState.PendingSend, 0);
      blocker.CreatedUtc = "2026-11-01T10:00:00";
      plugins.AddCommands(blocker);
      WaitUntil(() => blocker.State == PluginCommandState.Executing, "the first command to hold the worker");

      var late = Command("late", "TestDevice", "Gate", PluginCommandState.PendingSend, 1);
      late.CreatedUtc = "2026-12-02T10:00:00";
      var early = Command("early", "TestDevice", "Gate", PluginCommandState.PendingSend, 2);
      var failing = Command("failing", "TestDevice", "Gate", PluginCommandState.PendingSend, 3);
      failing.CreatedUtc = "2026-11-30T10:00:00";
      failing.Data = "fail";
      plugins.AddCommands(late, early, failing);
      // Grid order comes from the row comparer, not from the order in which commands were added or
      // from their sequence numbers.
      Assert.Equal(new[] { "blocker", "failing", "early", "late" }, grid.Items.Select(x => x.Id));

      var lateChanges = new List<string>();
      grid.Items.Single(x => x.Id == "late").PropertyChanged += (s, e) => lateChanges.Add(e.PropertyName);
      // One release lets "blocker" finish, and its row leaves the grid.
      gated.Gate.Release();
      // The worker goes on by sequence number, so "late" runs next; its row is refreshed in place.
      WaitUntil(() => lateChanges.Contains(string.Empty), "the running command's row to refresh");
      // "late" keeps its position after being refreshed, so an update does not re-sort or re-add
      // the row.
      Assert.Equal(new[] { "failing", "early", "late" }, grid.Items.Select(x => x.Id));

      // Three releases let the remaining commands run. The one whose Data is "fail" ends in Error,
      // and it leaves the grid as well.
      gated.Gate.Release(3);
      WaitUntil(() => grid.Items.Count == 0, "executed and failed commands to leave the grid");
      Assert.Equal(PluginCommandState.Error, failing.State);
      // After the run the plug-in itself holds no commands.
      Assert.Empty(gated.GetCommands());
    }

    [Fact]
    public void RowsSortByTheComparerRulesAndLeaveWhenTheirRemoveButtonIsPressed()
    {
      var noTime = Command("b", "Printer", "P", PluginCommandState.Cancelled, 9);
      // A CreatedUtc that cannot be read as a time must not make sorting throw.
      noTime.CreatedUtc = "not a time";
      var laterSequence = Command("a", "Printer", "P", PluginCommandState.Error, 2);
      // "B2" and "b1" share sequence 1, and the expected order puts "b1" before "B2".
      var sameSequence = Command("B2", "Printer", "P", PluginCommandState.Ignored, 1);
      var firstById = Command("b1", "Printer", "P", PluginCommandState.Pending, 1);
      var duplicate = Command("z", "Printer", "P", PluginCommandState.IgnoredDuplicate, 5);
      var rows = new CommandViewModelList();
      rows.AddRange(new[] { laterSequence, sameSequence, noTime, firstById, duplicate }.Select(x => new CommandViewModel(x)));

      // Sort takes no comparer here, so the order comes from the row type itself.
      rows.Sort();

      Assert.Equal(new[] { "z", "b", "b1", "B2", "a" }, rows.Select(x => x.Id));
      // rows[2] is "b1", the only Pending row, and its remove button is disabled. Rows in
      // Cancelled, Error, Ignored and IgnoredDuplicate states can remove themselves.
      Assert.False(rows[2].RequestRemoveCommand.CanExecute(null));
      // ToArray takes a copy first, because each Execute removes a row from the list being looped
      // over.
      foreach (var row in rows.Where(x => x.Id != "b1").ToArray())
      {
        Assert.True(row.RequestRemoveCommand.CanExecute(null));
        row.RequestRemoveCommand.Execute(null);
      }

      Assert.Equal(new[] { "b1" }, rows.Select(x => x.Id));
    }
  }
}
