/*
 * The main window reacts to the application's restart requests with a cancellable 30-second
 * countdown, keeps the window in the tray instead of closing it, and opens the connector settings
 * dialog when the broker is not logged in. A System.Timers.Timer drives the countdown from a
 * thread-pool thread, so the shared counter and timer are created and reset under countdownLocker,
 * and the panel updates go through GuiSync.SyncCall. The view model's ConnectorTokenRequested
 * event and the window's own Loaded handler lead to the same login path.
 */
using TelteRo.Logging;
using TelteRo.Settings;
using TelteRo.DEV;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace TelteRo
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Guards creating and restarting the countdown timer so that two restart requests cannot both
    /// create a timer or reset the counter at the same time.
    /// </summary>
    private readonly object countdownLocker = new object();
    private int restartCountdown;
    private CustomLoggerWindow loggerWindow;
    private System.Timers.Timer restartCountdownTimer;
    /// <summary>
    /// Remembers Normal or Maximized, whichever the window had before being minimized, so a tray
    /// double-click restores that same state.
    /// </summary>
    private WindowState lastVisibleWindowState = WindowState.Normal;

    #region Constructors

    public MainWindow()
    {
      InitializeComponent();
      this.Title = ComposeWindowTitle();

      this.btnRestartCancelCountdown.Click += this.BtnRestartCancelCountdown_Click;
      this.Loaded += this.MainWindow_Loaded;
      this.Unloaded += this.MainWindow_Unloaded;
      this.Closing += this.MainWindow_Closing;
      this.DataContextChanged += this.MainWindow_DataContextChanged;

      this.RehookDependencyPropertyChangedEvent(WindowStateProperty, this.MainWindow_WindowStateChanged);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Moves the ConnectorTokenRequested subscription from the old view model to the new one;
    /// either side is skipped when it is not a MainWindowViewModel.
    /// </summary>
    private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      this.UnhookDataContext(e.OldValue as MainWindowViewModel);
      this.HookDataContext(e.NewValue as MainWindowViewModel);
    }

    private void HookDataContext(MainWindowViewModel dataContext)
    {
      if (dataContext == null)
        return;

      dataContext.ConnectorTokenRequested += DataContext_ConnectorTokenRequested;
    }

    private void UnhookDataContext(MainWindowViewModel dataContext)
    {
      if (dataContext == null)
        return;

      dataContext.ConnectorTokenRequested -= DataContext_ConnectorTokenRequested;
    }

    private void DataContext_ConnectorTokenRequested(object sender, EventArgs e)
    {
      this.TryLoginWithNewConnectorToken();
    }

    private void BtnRestartCancelCountdown_Click(object sender, RoutedEventArgs e)
    {
      // Only stops the ticks and hides the panel; the counter is left as it is and reset to 30 by
      // the next StartAppRestartCountdown.
      this.restartCountdownTimer.ForNotNull(x => x.Enabled = false);
      this.pnlRestartCountdown.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Appends " v" and the file version when the assembly has one. Otherwise the title is just
    /// TelteRo.
    /// </summary>
    private string ComposeWindowTitle()
    {
      return "TelteRo" + this.GetType().Assembly.GetCustomAttributes(false).OfType<AssemblyFileVersionAttribute>().Select(x => $" v{x.Version}").FirstOrDefault();
    }

    private void CurrentApp_RestartApplicationRequested(object sender, CancelEventArgs e)
    {
      // A request that another handler has already cancelled is left alone; otherwise this handler
      // cancels it and performs the restart itself once its countdown runs out.
      if (e.Cancel) return;

      e.Cancel = true;
      StartAppRestartCountdown();
    }

    private void IcoNotification_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
    {
      if (this.WindowState == WindowState.Minimized)
      {
        this.WindowState = this.lastVisibleWindowState;
      }
      this.Show();
      this.Activate();
    }

    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
      // Closing never closes the window, it only minimizes it; the window then drops out of the
      // taskbar and leaving the app goes through Close_Click.
      e.Cancel = true;
      this.WindowState = WindowState.Minimized;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      App.CurrentApp.RestartApplicationRequested += CurrentApp_RestartApplicationRequested;

      this.icoNotification.Icon = MainAppResources.App_16x16;
      this.icoNotification.TrayMouseDoubleClick += IcoNotification_TrayMouseDoubleClick;

      // Prompts for settings when no token is stored or the broker is not logged in, but only if
      // the window is not minimized.
      if (string.IsNullOrWhiteSpace(ConnectorSettings.Instance.ConnectorToken) || App.CurrentApp.Broker.IsLoggedIn == false)
      {
        this.TryLoginWithNewConnectorTokenIfCan();
      }
    }

    private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
    {
      App.CurrentApp.ForNotNull(app => app.RestartApplicationRequested -= CurrentApp_RestartApplicationRequested);
    }

    private void MainWindow_WindowStateChanged(object sender, EventArgs e)
    {
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      var currentState = this.WindowState;
      // Minimized hides the taskbar button, leaving the tray icon; any other state is stored so a
      // later restore can return to it.
      if (this.WindowState == WindowState.Minimized)
      {
        this.ShowInTaskbar = false;
      }
      else
      {
        this.ShowInTaskbar = true;
        this.lastVisibleWindowState = currentState;
      }
    }

    private void RestartCountdownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // Started at 30, the first tick shows 29 and the thirtieth tick reaches 0, which triggers
      // RestartSync about 30 seconds after the request.
      this.restartCountdown--;
      if (restartCountdown < 1)
        App.CurrentApp.RestartSync();
      else
        GuiSync.SyncCall(() => {
          this.pnlRestartCountdown.Visibility = Visibility.Visible;
          this.txtRestartCountdown.Text = "After '{0}' seconds will be application restarted.".ToCurrentUIFormat(this.restartCountdown);
        });
    }

    private void ShowDevelopmentTools_Click(object sender, RoutedEventArgs e)
    {
      DevWindow devWindow = new DevWindow();
      devWindow.Show();
    }

    private void StartAppRestartCountdown()
    {
      lock (this.countdownLocker)
      {
        // While the countdown is running, a second request neither restarts nor extends it.
        if (this.restartCountdownTimer.IsNotNull() && this.restartCountdownTimer.Enabled == true)
          return;

        if (this.restartCountdownTimer.IsNull())
        {
          // The timer is created once with a 1000 ms interval and reused, so the Elapsed handler
          // is attached only once.
          this.restartCountdownTimer = new System.Timers.Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);
          this.restartCountdownTimer.Elapsed += RestartCountdownTimer_Elapsed;
        }
        this.restartCountdown = 30;
        this.restartCountdownTimer.Enabled = true;
      }
    }

    private void TryLoginWithNewConnectorTokenIfCan()
    {
      if (this.WindowState != WindowState.Minimized)
      {
        this.TryLoginWithNewConnectorToken();
      }
    }

    private void TryLoginWithNewConnectorToken()
    {
      if (App.CurrentApp.Broker.IsLoggedIn == false)
      {
        this.ChangeConnectorSettings();
      }
    }

    private void ChangeConnectorSettings()
    {
      var dialog = new ConnectorSettingsDialog { Owner = this };
      var result = dialog.ShowDialog();
      // ShowDialog returns true only when the dialog was saved; a cancel or a plain close leaves
      // the broker untouched.
      if (result == true)
      {
        App.CurrentApp.Broker.ReloadSettings();
        App.CurrentApp.Broker.Login();
      }
    }
    #endregion
    #region Events processing
    private void ConnectorSettings_Click(object sender, RoutedEventArgs e)
    {
      this.ChangeConnectorSettings();
    }

    private void Logs_Click(object sender, RoutedEventArgs e)
    {
      this.ShowLoggerWindow();
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
      // Opens the button's context menu on a normal left click.
      this.btn_Settings.ContextMenu.IsOpen = true;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      App.CurrentApp.Shutdown();
    }

    private void Logger_Click(object sender, RoutedEventArgs e)
    {
      this.ShowLoggerWindow();
    }

    private void ShowLoggerWindow()
    {
      var win = this.loggerWindow;
      // Only one logger window exists at a time; a second request brings the existing one to the
      // front.
      if (win.IsNull())
      {
        win = new CustomLoggerWindow();
        var viewModel = this.FromViewModel(x => x.CustomLoggerViewModel);
        win.DataContext = viewModel;
        win.Closed += (a, b) =>
          {
            // Clears the field only if it still refers to this window, so a newer window stored
            // there is not lost.
            if (win == this.loggerWindow)
            {
              this.loggerWindow = null;
            }
          };

        this.loggerWindow = win;

        win.Show();
      }
      else
      {
        win.RestoreIfRequiredAndActivate();
      }
    }

    private T FromViewModel<T>(Func<MainWindowViewModel, T> func)
    {
      // Returns default(T) when there is no selector or the DataContext is not a
      // MainWindowViewModel.
      if (func == null)
        return default(T);

      var dataContext = this.DataContext as MainWindowViewModel;

      if (dataContext == null)
        return default(T);

      return func(dataContext);
    }

    #endregion
  }
}
