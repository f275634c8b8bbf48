using System;
using System.Collections.Generic;
using System.Linq;
using Modules.KeyCutterVingcardModule;
using Modules.PrintingModule;
using TelteRo.CommandsGrid;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  public class PluginTests
  {
    public static PluginManager LoadPlugins()
    {
      var plugins = new PluginManager();
      IList<Exception> errors;
      plugins.DiscoverAndLoadAllPlugins(out errors);
      Assert.Empty(errors);
      return plugins;
    }

    [Fact]
    public void ManagerLoadsBothModulesAndRoutesCommandsByDeviceType()
    {
      var plugins = LoadPlugins();
      Assert.Single(plugins.GetLoadedPlugins().OfType<PrintingPlugin>());
      Assert.Single(plugins.GetLoadedPlugins().OfType<KeyCutterVingcardModule>());

      var printed = Command("p", "Printer", "No such printer", PluginCommandState.PendingSend);
      var tested = Command("t", "TestDevice", "Gate", PluginCommandState.PendingSend);
      var unknown = Command("u", "Fax", "Fax 1", PluginCommandState.PendingSend);
      plugins.AddCommands(printed, tested, unknown);
      // A command the plug-in already holds is not taken again.
      plugins.AddCommands(Command("t", "TestDevice", "Gate", PluginCommandState.PendingSend));

      Assert.Same(printed, plugins.FindPluginByDeviceType("Printer").GetCommands().Single());
      Assert.Same(tested, plugins.FindPluginByDeviceType("TestDevice").GetCommands().Single());
      Assert.DoesNotContain(unknown, plugins.GetCommands());

      bool cleared = false;
      plugins.CommandsCleared += (s, e) => cleared = true;
      plugins.ClearCommands();
      Assert.True(cleared);
      Assert.Empty(plugins.GetCommands());
      ((GatedTestPlugin)plugins.FindPluginByDeviceType("TestDevice")).Gate.Release();
    }

    [Fact]
    public void GridAddsRefreshesAndRemovesCommandsByTheMergeRulesInComparerOrder()
    {
      var plugins = LoadPlugins();
      var gated = (GatedTestPlugin)plugins.FindPluginByDeviceType("TestDevice");
      var grid = new CommandListViewModel(plugins);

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
      Assert.Equal(new[] { "blocker", "failing", "early", "late" }, grid.Items.Select(x => x.Id));

      var lateChanges = new List<string>();
      grid.Items.Single(x => x.Id == "late").PropertyChanged += (s, e) => lateChanges.Add(e.PropertyName);
      gated.Gate.Release();
      // The worker goes on by sequence number, so "late" runs next; its row is refreshed in place.
      WaitUntil(() => lateChanges.Contains(string.Empty), "the running command's row to refresh");
      Assert.Equal(new[] { "failing", "early", "late" }, grid.Items.Select(x => x.Id));

      gated.Gate.Release(3);
      WaitUntil(() => grid.Items.Count == 0, "executed and failed commands to leave the grid");
      Assert.Equal(PluginCommandState.Error, failing.State);
      Assert.Same(failing, gated.GetCommands().Single());
    }
  }
}
