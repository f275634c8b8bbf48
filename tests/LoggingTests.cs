/*
 * Exercises the logging path. log4net, set up by the Stubs helper, feeds CustomLogger, whose
 * messages CustomLoggerViewModel shows. Errors and warnings also go to Rollbar through
 * RestRollbarClient, and they are checked as JSON items collected by a PlatformStub RollbarServer.
 * xUnit builds a new instance for each test, so ConfigureLog4net runs before every test.
 * CustomLogger.Instance is shared, so tests read its LastLoggedMessage right after logging. The
 * Rollbar checks pick their item by a matching field instead of by position.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using global::log4net;
using global::log4net.Core;
using Newtonsoft.Json.Linq;
using TelteRo.Logging;
using TelteRo.RestRollbar;
using Xunit;
using static TelteRo.Tests.Stubs;

namespace TelteRo.Tests
{
  public class LoggingTests
  {
    private readonly ILog log = LogManager.GetLogger("TelteRo.App");

    public LoggingTests()
    {
      ConfigureLog4net();
    }

    [Fact]
    public void LoggedEventsReachTheLogWindowNewestFirstUpToTheCap()
    {
      var viewModel = new CustomLoggerViewModel();
      // Logging 310 messages against a cap of 300 drops the ten oldest, and the newest sits at
      // index 0.
      for (int i = 0; i < 310; i++)
      {
        this.log.Info("message " + i);
      }

      Assert.Equal(300, viewModel.Messages.Count);
      Assert.Contains("message 309", viewModel.Messages[0].Message);
      Assert.Same(viewModel.Messages[0], viewModel.LastMessage);
      // AllMessages joins the messages newest first, separated by newlines.
      Assert.StartsWith(viewModel.Messages[0].Message + Environment.NewLine + viewModel.Messages[1].Message, viewModel.AllMessages);
    }

    [Fact]
    public void AWorkerThatLogsWhileTheGuiThreadLogsTooGoesOnAndBothMessagesArrive()
    {
      var viewModel = new CustomLoggerViewModel();
      Dispatcher dispatcher = null;
      // A background thread running a dispatcher loop plays the GUI thread, and GuiSync is pointed
      // at its dispatcher.
      var gui = new Thread(() =>
      {
        dispatcher = Dispatcher.CurrentDispatcher;
        Dispatcher.Run();
      }) { IsBackground = true };
      gui.Start();
      WaitUntil(() => dispatcher != null, "the GUI thread's dispatcher");
      GuiSync.ChangeGuiDispatcher(dispatcher);
      try
      {
        // The GUI thread logs while the worker's message is still in log4net's appender.
        dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
        {
          Thread.Sleep(300);
          this.log.Info("from the GUI thread");
        }));
        var worker = new Thread(() => this.log.Info("from a worker")) { IsBackground = true };
        worker.Start();
        Assert.True(worker.Join(TimeSpan.FromSeconds(5)), "The worker waited for the GUI thread.");
        // Messages is locked while it is counted, because it is changed from the GUI thread.
        WaitUntil(() => { lock (viewModel.Messages) { return viewModel.Messages.Count(x => x.Message.Contains("from ")) == 2; } }, "both messages in the log window");
      }
      finally
      {
        // GuiSync is reset so that later tests do not marshal to this test's dispatcher thread.
        GuiSync.ChangeGuiDispatcher(null);
      }
    }

    [Fact]
    public void ErrorsReachRollbarWithTheirFingerprintAndPersonAndTheLogWindow()
    {
      var rollbar = Rollbar;
      RestRollbarClient.InitDefaultNotifier("test-access-token");
      RestRollbarClient.InitDefaultPerson(p =>
      {
        p.Id = "1";
        p.Username = "Hotel A/PC-01";
      });

      // As DevWindow's buttons log them.
      this.log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "tagged error"));
      // The LogMessage's first argument comes back as the Rollbar item's fingerprint and its
      // second as the message body.
      Assert.Equal(Level.Error, CustomLogger.Instance.LastLoggedMessage.Level);
      Assert.Contains("tagged error", CustomLogger.Instance.LastLoggedMessage.Message);
      // Fingerprint attaches the given fingerprint to the exception, and that fingerprint comes
      // back on the trace item.
      var exc = new Exception("fingerprinted exception").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
      this.log.Error(exc.Message, exc);

      // Message items and trace items have different body shapes. The ?[ operator yields null for
      // items of the other shape instead of throwing.
      JObject tagged = WaitForItem(rollbar, x => (string)x["data"]["body"]["message"]?["body"] == "tagged error");
      Assert.Equal("test-access-token", (string)tagged["access_token"]);
      Assert.Equal("error", (string)tagged["data"]["level"]);
      Assert.Equal("{DA2B2C69-7BBC-47BE-A083-426037863B23}", (string)tagged["data"]["fingerprint"]);
      // The person fields come from InitDefaultPerson.
      Assert.Equal("1", (string)tagged["data"]["person"]["id"]);
      Assert.Equal("Hotel A/PC-01", (string)tagged["data"]["person"]["username"]);

      JObject traced = WaitForItem(rollbar, x => (string)x["data"]["body"]["trace"]?["exception"]["message"] == "fingerprinted exception");
      Assert.Equal("System.Exception", (string)traced["data"]["body"]["trace"]["exception"]["class"]);
      Assert.Equal("{4AAC44D5-733A-4568-8965-E4646FFC45B5}", (string)traced["data"]["fingerprint"]);
    }

    [Fact]
    public void InfoStaysInTheLogWindowAndAnExceptionMarkedAsWarningArrivesAsWarning()
    {
      var rollbar = Rollbar;
      string info = "info " + Guid.NewGuid();
      this.log.Info(info);
      Assert.Contains(info, CustomLogger.Instance.LastLoggedMessage.Message);

      // Warning() marks the exception so that it is logged at Warn level and arrives at Rollbar
      // with level "warning".
      this.log.Exception(new ApplicationException("My sample warning exception.").Warning());
      Assert.Equal(Level.Warn, CustomLogger.Instance.LastLoggedMessage.Level);

      JObject warning = WaitForItem(rollbar, x => (string)x["data"]["body"]["trace"]?["exception"]["message"] == "My sample warning exception.");
      Assert.Equal("warning", (string)warning["data"]["level"]);
      // The Guid makes the info text unique, and the short wait gives a wrongly sent item time to
      // arrive before the check that none did.
      Thread.Sleep(200);
      Assert.DoesNotContain(rollbar.Items, x => x.ToString().Contains(info));
    }

    /// <summary>
    /// Waits until some item matches, then returns the last matching item, which is the most recent
    /// one.
    /// </summary>
    private static JObject WaitForItem(PlatformStub.RollbarServer rollbar, Func<JObject, bool> match)
    {
      WaitUntil(() => rollbar.Items.Any(match), "the item at the Rollbar stand-in");
      return rollbar.Items.Last(match);
    }
  }
}
