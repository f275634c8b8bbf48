using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using global::log4net.Config;
using PlatformStub;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;
using Xunit;

// The connector's settings, logger and log4net configuration are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelteRo.Tests
{
  /// <summary>
  /// The stand-ins at the ports of this folder's App.config, started once for all tests.
  /// </summary>
  public static class Stubs
  {
    public const string Token = "token-hotel-a";
    public const string OtherToken = "token-hotel-b";

    private static readonly Lazy<PlatformServer> platform = new Lazy<PlatformServer>(() => Started(
      new PlatformServer(18080, new Dictionary<string, string> { [Token] = "Hotel A", [OtherToken] = "Hotel B" }, TextWriter.Null)));
    private static readonly Lazy<RollbarServer> rollbar = new Lazy<RollbarServer>(() => Started(new RollbarServer(18082, TextWriter.Null)));
    private static readonly Lazy<VingcardEncoder> encoder = new Lazy<VingcardEncoder>(() =>
    {
      var result = new VingcardEncoder(18090, TextWriter.Null);
      result.Start();
      return result;
    });
    private static readonly Lazy<bool> log4netConfigured = new Lazy<bool>(() =>
    {
      // As App does, from the application's own configuration; what it sends to Rollbar lands
      // at the stand-in.
      _ = rollbar.Value;
      XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDirectory, "TelteRo.exe.config")));
      return true;
    });

    public static PlatformServer Platform => platform.Value;

    public static RollbarServer Rollbar => rollbar.Value;

    public static VingcardEncoder Encoder => encoder.Value;

    public static string AppDirectory => Path.GetDirectoryName(typeof(Broker).Assembly.Location);

    public static void ConfigureLog4net() => _ = log4netConfigured.Value;

    public static void WaitUntil(Func<bool> condition, string what)
    {
      var deadline = DateTime.UtcNow.AddSeconds(10);
      while (!condition())
      {
        Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for: " + what);
        Thread.Sleep(20);
      }
    }

    public static ReadOnlyPluginCommand Command(string id, string deviceType, string device, PluginCommandState state, int sequenceNumber = 0, bool isRemoved = false)
    {
      return new ReadOnlyPluginCommand
      {
        Id = id,
        DisplayName = "Command " + id,
        DeviceTypeName = deviceType,
        DeviceName = device,
        State = state,
        SequenceNumber = sequenceNumber,
        IsRemoved = isRemoved,
        CreatedUtc = "2026-12-01T10:00:00",
      };
    }

    private static T Started<T>(T stub) where T : HttpStub
    {
      stub.Start();
      return stub;
    }
  }

  /// <summary>
  /// A device whose commands wait for the test to open the gate, so that a command can be caught
  /// while it is Pending. Found by PluginManager like the real modules.
  /// </summary>
  public class GatedTestPlugin : PluginBase
  {
    public SemaphoreSlim Gate { get; } = new SemaphoreSlim(0);

    public override string DeviceTypeName => "TestDevice";

    protected override void ExecuteCommand(ReadOnlyPluginCommand command)
    {
      if (!this.Gate.Wait(TimeSpan.FromSeconds(10)))
      {
        throw new TimeoutException("The test never opened the gate.");
      }

      if (command.Data == "fail")
      {
        throw new InvalidOperationException("The test device failed.");
      }
    }
  }
}
