/*
 * Each test connects through Connect, which writes the shared ConnectorSettings.Instance, points
 * the broker at the loaded plug-ins, records logins and every command the plug-ins report as
 * changed, and then builds the main view model. Post queues a command on Platform, and Download
 * triggers a refresh and waits until each posted id has been reported. Listed reads the view
 * model's list on the GUI thread. Because ConnectorSettings.Instance is process-wide, Connect
 * overwrites the token, address and interval before each test.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TelteRo.CommandList;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  /// <summary>
  /// The broker, plug-ins and main view model joined as App.InitConnector joins them, against the
  /// platform and encoder stand-ins.
  /// </summary>
  public class BrokerTests
  {
    private readonly PluginManager plugins = PluginTests.LoadPlugins();
    private readonly Broker broker = new Broker();
    private readonly List<LoginData> logins = new List<LoginData>();
    /// <summary>
    /// Written in the CommandsChanged handler and read by the test thread, so every access locks
    /// it.
    /// </summary>
    private readonly List<ReadOnlyPluginCommand> changes = new List<ReadOnlyPluginCommand>();
    private MainWindowViewModel viewModel;

    private MainWindowViewModel Connect(string token)
    {
      var encoder = Encoder;
      ConnectorSettings.Instance.ConnectorToken = token;
      ConnectorSettings.Instance.PlatformAddress = "http://127.0.0.1:" + Platform.Port + "/";
      // Downloads here come from RefreshCommand, not from the timer.
      ConnectorSettings.Instance.RefreshInterval = 3600000;

      this.broker.Plugins = this.plugins;
      this.broker.LoginSucceeded += (s, e) => this.logins.Add(e.Value);
      this.plugins.CommandsChanged += (s, e) => { lock (this.changes) { this.changes.AddRange(e.Commands); } };
      // The handlers are attached before Init, so a login made during Connect is recorded. The
      // first test expects exactly one.
      this.broker.Init();
      this.viewModel = new MainWindowViewModel(this.plugins, this.broker);
      return this.viewModel;
    }

    private string Post(string deviceType, string device, string data)
    {
      // Returns the Id taken from the platform's reply to QueueCommand. DisplayName and Data carry
      // the same text.
      return (string)Platform.QueueCommand(Token, new JObject
      {
        ["DisplayName"] = data,
        ["DeviceTypeName"] = deviceType,
        ["DeviceName"] = device,
        ["Data"] = data,
      })["Id"];
    }

    // One refresh, which also reloads the list from the plug-ins, for all the posted commands.
    private ReadOnlyPluginCommand[] Download(params string[] ids)
    {
      this.viewModel.RefreshCommand.Execute(null);
      // The wait checks for each id, not for a count, so commands reported by earlier downloads
      // cannot satisfy it.
      WaitUntil(() => { lock (this.changes) { return ids.All(id => this.changes.Any(x => x.Id == id)); } }, "the commands to reach their plug-ins");
      lock (this.changes)
      {
        // The tests later wait on these commands' State and IsRemoved, so they rely on the
        // returned objects reflecting later changes.
        return ids.Select(id => this.changes.First(x => x.Id == id)).ToArray();
      }
    }

    private ReadOnlyPluginCommand Queue(string deviceType, string device, string data)
    {
      return this.Download(this.Post(deviceType, device, data)).Single();
    }

    private DeviceCommandViewModel[] Listed(string deviceType, string device)
    {
      // Read as the GUI thread would, between the plug-ins' updates.
      DeviceCommandViewModel[] listed = null;
      // listed is assigned inside the lambda and returned after the call, so SyncCall must run the
      // lambda before it returns.
      GuiSync.SyncCall(() => listed = this.viewModel.CommandList.DeviceTypes.Where(x => x.Name == deviceType)
        .SelectMany(x => x.Devices).Where(x => x.Name == device)
        .SelectMany(x => x.Commands).ToArray());
      return listed;
    }

    [Fact]
    public void AGoodTokenLogsInAndQueuedCommandsRunOnTheirDevices()
    {
      var vm = this.Connect(Token);
      Assert.True(this.broker.IsLoggedIn);
      Assert.True(vm.IsLoggedIn);
      Assert.Equal("1", this.logins.Single().EnterpriseId);
      Assert.Equal("Hotel A", this.logins.Single().EnterpriseName);

      // One refresh brings three commands: a valid key request, one without ROOM that the encoder
      // refuses, and one for a printer that is not installed, which PrintingPlugin rejects before
      // printing anything.
      var queued = this.Download(
        this.Post("KeyCutterVingcard", "Encoder", "ROOM=101;CHECKOUT=2099-01-01T11:00;GUEST=Smith"),
        this.Post("KeyCutterVingcard", "Encoder", "CHECKOUT=2099-01-01T11:00"),
        this.Post("Printer", "No such printer", "Welcome to Hotel A"));
      var key = queued[0];
      var refused = queued[1];
      var printed = queued[2];
      WaitUntil(() => key.IsRemoved && refused.State == PluginCommandState.Error && printed.State == PluginCommandState.Error, "the devices to answer");

      Assert.Equal(PluginCommandState.Executed, key.State);
      // KeyCutterVingcardModule throws with the encoder's reply as the message, so the error text
      // is exactly that reply.
      Assert.Equal("ERROR no room", refused.ClientSideErrorMessage);
      Assert.Contains("No such printer", printed.ClientSideErrorMessage);
      // The executed key has left the list, so only the refused command remains on the Encoder
      // device.
      Assert.Equal(new[] { refused.Id }, this.Listed("KeyCutterVingcard", "Encoder").Select(x => x.Id));
      Assert.Equal(PluginCommandState.Error, this.Listed("Printer", "No such printer").Single().State);

      // A dismissed error stays dismissed: the refresh does not list it again.
      this.Listed("KeyCutterVingcard", "Encoder").Single().CancelCommand.Execute(null);
      vm.RefreshCommand.Execute(null);
      Assert.Empty(this.Listed("KeyCutterVingcard", "Encoder"));
      Assert.DoesNotContain(refused, this.plugins.GetCommands());
    }

    [Fact]
    public void AWrongOrBlankTokenRequestsANewToken()
    {
      var vm = this.Connect("wrong-token");
      Assert.False(vm.IsLoggedIn);
      int requests = 0;
      vm.ConnectorTokenRequested += (s, e) => requests++;

      // As MainWindow does after the settings dialog.
      this.broker.ReloadSettings();
      // Each ReloadSettings and Login pair must raise ConnectorTokenRequested once: first for the
      // wrong token, then for a blank one.
      this.broker.Login();
      // A token of a single space must count as blank, as the second request shows.
      ConnectorSettings.Instance.ConnectorToken = " ";
      this.broker.ReloadSettings();
      this.broker.Login();

      Assert.Equal(2, requests);
      Assert.Empty(this.logins);
      Assert.False(vm.IsLoggedIn);
    }

    [Fact]
    public void ADownloadThePlatformRefusesLogsOutAndRequestsANewToken()
    {
      var vm = this.Connect(Token);
      int requests = 0;
      vm.ConnectorTokenRequested += (s, e) => requests++;
      // The token changes while the connector is logged in, so the next download uses a token the
      // platform refuses.
      ConnectorSettings.Instance.ConnectorToken = "revoked-token";
      this.broker.ReloadSettings();

      vm.RefreshCommand.Execute(null);

      // The logout follows the refused download and can happen after RefreshCommand returns, hence
      // the wait.
      WaitUntil(() => requests > 0 && !vm.IsLoggedIn, "the refused download to log out and ask for a token");
      Assert.False(this.broker.IsLoggedIn);
    }

    [Fact]
    public void AChangedTokenClearsThePreviousConnectorsCommands()
    {
      var vm = this.Connect(Token);
      // Gate is released at the end of the test so the plug-in's worker is not left blocked.
      this.Queue("TestDevice", "Gate", "hold");
      Assert.Single(this.Listed("TestDevice", "Gate"));

      ConnectorSettings.Instance.ConnectorToken = OtherToken;
      // Reloading with a different token must drop the old connector's commands at once, with no
      // download in between.
      this.broker.ReloadSettings();

      Assert.Empty(vm.CommandList.DeviceTypes);
      Assert.Empty(this.plugins.GetCommands());
      ((GatedTestPlugin)this.plugins.FindPluginByDeviceType("TestDevice")).Gate.Release();
    }

    [Fact]
    public void APendingCommandCancelledFromTheListIsCancelledByItsPluginAndLeaves()
    {
      this.Connect(Token);
      var running = this.Queue("TestDevice", "Gate", "hold");
      var pending = this.Queue("TestDevice", "Gate", "cancel me");
      // The first command occupies the plug-in's worker, so the second waits as Pending and can
      // still be cancelled.
      WaitUntil(() => running.State == PluginCommandState.Executing && pending.State == PluginCommandState.Pending, "the first command to hold the worker");

      // The state is checked right after this call without a wait, so cancelling from the list
      // must reach the plug-in synchronously.
      this.Listed("TestDevice", "Gate").Single(x => x.Id == pending.Id).CancelCommand.Execute(null);

      Assert.Equal(PluginCommandState.Cancelled, pending.State);
      Assert.Equal(new[] { running.Id }, this.Listed("TestDevice", "Gate").Select(x => x.Id));
      ((GatedTestPlugin)this.plugins.FindPluginByDeviceType("TestDevice")).Gate.Release();
    }
  }
}
