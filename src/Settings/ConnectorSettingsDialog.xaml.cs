/*
 * Edits the connector token, platform address and refresh interval through a
 * ConnectorSettingsViewModel. The view model is filled from ConnectorSettings.Instance on Loaded,
 * and Save writes the values back and persists them. Save then closes with DialogResult true,
 * which the owner window checks before reloading and logging in.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace TelteRo.Settings
{
  public partial class ConnectorSettingsDialog : Window
  {
    #region Constructors
    public ConnectorSettingsDialog()
    {
      this.InitializeComponent();
      this.Loaded += this.ConnectorSettingsDialog_Loaded;
      this.chkAdvancedSettings.HookDependencyPropertyChangedEvent(CheckBox.IsCheckedProperty, this.ChkAdvancedSettings_IsCheckedChanged);
    }
    #endregion

    #region Methods
    private void ChkAdvancedSettings_IsCheckedChanged(object sender, EventArgs args)
    {
      if (this.IsInDesignMode())
        return;

      // A null IsChecked counts as unchecked, so the advanced panel is collapsed.
      this.pnlAdvancedSettings.Visibility = this.chkAdvancedSettings.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ConnectorSettingsDialog_Loaded(object sender, RoutedEventArgs e)
    {
      if (this.IsInDesignMode())
        return;

      // The interval is stored in milliseconds and edited in seconds, so 30000 shows as 30.
      this.DataContext = new ConnectorSettingsViewModel
      {
        ConnectorToken = ConnectorSettings.Instance.ConnectorToken,
        ServerURL = ConnectorSettings.Instance.PlatformAddress,
        RefreshInterval = ConnectorSettings.Instance.RefreshInterval / 1000.0,
      };
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      var connectorToken = this.FromViewModel(x => x.ConnectorToken);
      ConnectorSettings.Instance.ConnectorToken = connectorToken;

      var platformAddress = this.FromViewModel(x => x.ServerURL);
      ConnectorSettings.Instance.PlatformAddress = platformAddress;

      var refreshInterval = this.FromViewModel(x => x.RefreshInterval);
      // The interval is clamped to at least 5 seconds; an entry of 2 is stored as 5000 ms.
      if (refreshInterval < 5)
      {
        refreshInterval = 5;
      }

      ConnectorSettings.Instance.RefreshInterval = refreshInterval * 1000;
      ConnectorSettings.Instance.Save();

      this.DialogResult = true;
      this.Close();
    }

    private T FromViewModel<T>(Func<ConnectorSettingsViewModel, T> func)
    {
      // Returns default(T) if the view model is not set yet, for example in design mode.
      var viewModel = this.DataContext as ConnectorSettingsViewModel;
      if (viewModel == null)
        return default(T);

      return func(viewModel);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }
    #endregion
  }
}
