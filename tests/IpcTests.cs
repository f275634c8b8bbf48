/*
 * Checks IPCServerConnector, the app's end of the link to the app watcher, against a PlatformStub
 * IpcServer on port 18091. Messages from the watcher arrive through MessageReceived. A closed
 * connection is reported through ErrorOccured instead of being thrown. Connect throws a
 * SocketException when nothing listens.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using PlatformStub;
using TelteRo.MainApp.IPC;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  public class IpcTests
  {
    [Fact]
    public void RestartRequestsArriveUntilTheWatcherClosesTheConnection()
    {
      var connector = new IPCServerConnector();
      var messages = new List<string>();
      var errors = new List<Exception>();
      connector.MessageReceived += (s, e) => messages.Add(e.Value);
      connector.ErrorOccured += (s, e) => errors.Add(e.Exception);

      using (var watcher = new IpcServer(18091))
      {
        watcher.Start();
        connector.Connect();
        WaitUntil(() => watcher.ClientCount == 1, "the watcher to accept the app");
        watcher.Send("RestartApplication");
        WaitUntil(() => messages.Count == 1, "the message");
        Assert.Equal("RestartApplication", messages[0]);
        Assert.Empty(errors);
      }

      // Disposing the server at the end of the using block closes the connection, which must show
      // up as exactly one error.
      WaitUntil(() => errors.Count == 1, "the closed connection to be reported");
    }

    [Fact]
    public void ConnectThrowsWhenNoWatcherListens()
    {
      Assert.ThrowsAny<SocketException>(() => new IPCServerConnector().Connect());
    }
  }
}
