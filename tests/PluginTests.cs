/*
 * LoadPlugins, shared with CommandsGridTests, discovers and loads every plug-in and fails on any
 * load error. The test checks that the printing and key cutter modules are loaded and that
 * AddCommands hands each command to the plug-in for its device type. It also checks that unknown
 * types are dropped, that a second command with an already held Id is not taken, and that
 * ClearCommands empties all plug-ins and raises CommandsCleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modules.KeyCutterVingcardModule;
using Modules.PrintingModule;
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

      // No printer by this name exists, so the printer plug-in fails the command with a
      // client-side error that names it.
      var printed = Command("p", "Printer", "No such printer", PluginCommandState.PendingSend);
      var tested = Command("t", "TestDevice", "Gate", PluginCommandState.PendingSend);
      var unknown = Command("u", "Fax", "Fax 1", PluginCommandState.PendingSend);
      plugins.AddCommands(printed, tested, unknown);
      // A command the plug-in already holds is not taken again.
      plugins.AddCommands(Command("t", "TestDevice", "Gate", PluginCommandState.PendingSend));

      // Only the printer plug-in reports a missing printer; the failed command then leaves it.
      WaitUntil(() => printed.ClientSideErrorMessage?.Contains("No such printer") == true, "the printer plug-in to run it");
      // The gated plug-in still holds "t" because its gate is closed. Same shows that the later
      // object with the same Id was not taken.
      Assert.Same(tested, plugins.FindPluginByDeviceType("TestDevice").GetCommands().Single());
      // No loaded plug-in handles "Fax", so nothing holds that command.
      Assert.DoesNotContain(unknown, plugins.GetCommands());

      bool cleared = false;
      plugins.CommandsCleared += (s, e) => cleared = true;
      plugins.ClearCommands();
      Assert.True(cleared);
      Assert.Empty(plugins.GetCommands());
      ((GatedTestPlugin)plugins.FindPluginByDeviceType("TestDevice")).Gate.Release();
    }
  }
}
