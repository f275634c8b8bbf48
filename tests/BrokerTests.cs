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
      this.broker.Init();
      this.viewModel = new MainWindowViewModel(this.plugins, this.broker);
      return this.viewModel;
    }

    private ReadOnlyPluginCommand Queue(string deviceType, string device, string data)
    {
      string id = (string)Platform.QueueCommand(Token, new JObject
      {
        ["DisplayName"] = data,
        ["DeviceTypeName"] = deviceType,
        ["DeviceName"] = device,
        ["Data"] = data,
      })["Id"];
      this.viewModel.RefreshCommand.Execute(null);
      WaitUntil(() => { lock (this.changes) { return this.changes.Any(x => x.Id == id); } }, "the command to reach its plug-in");
      lock (this.changes)
      {
        return this.changes.First(x => x.Id == id);
      }
    }

    private DeviceCommandViewModel[] Listed(string deviceType, string device)
    {
      // Read as the GUI thread would, between the plug-ins' updates.
      DeviceCommandViewModel[] listed = null;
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

      var key = this.Queue("KeyCutterVingcard", "Encoder", "ROOM=101;CHECKOUT=2099-01-01T11:00;GUEST=Smith");
      var refused = this.Queue("KeyCutterVingcard", "Encoder", "CHECKOUT=2099-01-01T11:00");
      var printed = this.Queue("Printer", "No such printer", "Welcome to Hotel A");
      WaitUntil(() => key.IsRemoved && refused.State == PluginCommandState.Error && printed.State == PluginCommandState.Error, "the devices to answer");

      Assert.Equal(PluginCommandState.Executed, key.State);
      Assert.Equal("ERROR no room", refused.ClientSideErrorMessage);
      Assert.Contains("No such printer", printed.ClientSideErrorMessage);
      Assert.Equal(new[] { refused.Id }, this.Listed("KeyCutterVingcard", "Encoder").Select(x => x.Id));
      Assert.Equal(PluginCommandState.Error, this.Listed("Printer", "No such printer").Single().State);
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
      this.broker.Login();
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
      ConnectorSettings.Instance.ConnectorToken = "revoked-token";
      this.broker.ReloadSettings();

      vm.RefreshCommand.Execute(null);

      WaitUntil(() => requests > 0 && !vm.IsLoggedIn, "the refused download to log out and ask for a token");
      Assert.False(this.broker.IsLoggedIn);
    }

    [Fact]
    public void AChangedTokenClearsThePreviousConnectorsCommands()
    {
      var vm = this.Connect(Token);
      this.Queue("TestDevice", "Gate", "hold");
      Assert.Single(this.Listed("TestDevice", "Gate"));

      ConnectorSettings.Instance.ConnectorToken = OtherToken;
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
      WaitUntil(() => running.State == PluginCommandState.Executing && pending.State == PluginCommandState.Pending, "the first command to hold the worker");

      this.Listed("TestDevice", "Gate").Single(x => x.Id == pending.Id).CancelCommand.Execute(null);

      Assert.Equal(PluginCommandState.Cancelled, pending.State);
      Assert.Equal(new[] { running.Id }, this.Listed("TestDevice", "Gate").Select(x => x.Id));
      ((GatedTestPlugin)this.plugins.FindPluginByDeviceType("TestDevice")).Gate.Release();
    }
  }
}
