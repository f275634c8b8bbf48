/*
 * Exercises DeviceCommandListViewModel, which groups the commands passed to UpdateOrCreateCommand
 * into device types, then devices, then command rows, in the order each first appears. Several
 * tests change a command object and pass the same object in again, so the view model has to find
 * and update the existing row instead of adding a second one. The tests cover removal once a
 * command reaches a final state, the error flag rising from a device to its type, and what a row's
 * CancelCommand does for a pending command versus a failed one.
 */
using System.Linq;
using TelteRo.CommandList;
using TelteRo.Modularity.Commands;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  public class CommandListTests
  {
    [Fact]
    public void CommandsShowGroupedByDeviceTypeAndDevice()
    {
      var list = new DeviceCommandListViewModel();
      list.UpdateOrCreateCommand(Command("1", "Printer", "Front desk", PluginCommandState.Pending));
      list.UpdateOrCreateCommand(Command("2", "Printer", "Back office", PluginCommandState.Pending));
      list.UpdateOrCreateCommand(Command("3", "KeyCutterVingcard", "Encoder", PluginCommandState.Pending));
      // Id "4" joins the existing "Front desk" device after "1", so rows are grouped by device
      // type and device name and then kept in arrival order.
      list.UpdateOrCreateCommand(Command("4", "Printer", "Front desk", PluginCommandState.Executing));

      // Types keep the order they first appeared in: Printer from command "1", then
      // KeyCutterVingcard from "3", even though "4" arrives later as another printer.
      Assert.Equal(new[] { "Printer", "KeyCutterVingcard" }, list.DeviceTypes.Select(x => x.Name));
      var printers = list.DeviceTypes[0].Devices;
      Assert.Equal(new[] { "Front desk", "Back office" }, printers.Select(x => x.Name));
      Assert.Equal(new[] { "1", "4" }, printers[0].Commands.Select(x => x.Id));
      // The second row keeps the Executing state it was created with.
      Assert.Equal(PluginCommandState.Executing, printers[0].Commands[1].State);
    }

    [Fact]
    public void ExecutedAndCancelledCommandsLeaveWithTheDeviceAndTypeTheyEmpty()
    {
      var list = new DeviceCommandListViewModel();
      var executed = Command("1", "Printer", "Front desk", PluginCommandState.Pending);
      var cancelled = Command("2", "Printer", "Front desk", PluginCommandState.Pending);
      list.UpdateOrCreateCommand(executed);
      list.UpdateOrCreateCommand(cancelled);

      executed.State = PluginCommandState.Executed;
      executed.IsRemoved = true;
      // The executed row "1" goes, but "Front desk" and "Printer" stay because row "2" still uses
      // them.
      list.UpdateOrCreateCommand(executed);
      Assert.Equal(new[] { "2" }, list.DeviceTypes.Single().Devices.Single().Commands.Select(x => x.Id));

      // The state alone removes it, even before the plug-in marks it removed.
      cancelled.State = PluginCommandState.Cancelled;
      list.UpdateOrCreateCommand(cancelled);
      // Removing the last row also removes the emptied device and then the emptied type.
      Assert.Empty(list.DeviceTypes);
    }

    [Fact]
    public void AnErrorStaysAndMarksItsDeviceAndTypeUntilDismissed()
    {
      var list = new DeviceCommandListViewModel();
      var failing = Command("1", "Printer", "Front desk", PluginCommandState.Pending);
      // The returned row view model is kept so that its CancelCommand can be invoked later.
      var errorVM = list.UpdateOrCreateCommand(failing);
      list.UpdateOrCreateCommand(Command("2", "Printer", "Back office", PluginCommandState.Pending));
      var type = list.DeviceTypes.Single();
      // Pending commands leave HasErrors false.
      Assert.False(type.HasErrors);

      failing.State = PluginCommandState.Error;
      list.UpdateOrCreateCommand(failing);
      Assert.True(type.Devices[0].HasErrors);
      Assert.False(type.Devices[1].HasErrors);
      // The type's HasErrors is true when any of its devices has errors, while "Back office" stays
      // false.
      Assert.True(type.HasErrors);

      bool cancelRequested = false;
      errorVM.CancelCommandRequested += (s, e) => cancelRequested = true;
      // For a command in Error, cancelling dismisses the row locally without raising
      // CancelCommandRequested. "Front desk" then empties and leaves, which clears the type's
      // error flag.
      errorVM.CancelCommand.Execute(null);

      Assert.False(cancelRequested);
      Assert.Equal(new[] { "Back office" }, type.Devices.Select(x => x.Name));
      Assert.False(type.HasErrors);
    }

    [Fact]
    public void CancellingAPendingCommandAsksForItsCancellationAndKeepsIt()
    {
      var list = new DeviceCommandListViewModel();
      var commandVM = list.UpdateOrCreateCommand(Command("1", "Printer", "Front desk", PluginCommandState.Pending));
      object sender = null;
      commandVM.CancelCommandRequested += (s, e) => sender = s;

      // For a pending command, cancelling only raises CancelCommandRequested with the row as
      // sender. The row stays until a later state change removes it.
      commandVM.CancelCommand.Execute(null);

      Assert.Same(commandVM, sender);
      Assert.Same(commandVM, list.DeviceTypes.Single().Devices.Single().Commands.Single());
    }
  }
}
