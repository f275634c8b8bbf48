/*
 * Bindable settings values for the settings dialog. Each setter raises PropertyChanged only when
 * the value actually changes.
 */
namespace TelteRo.Settings
{
	using TelteRo.MVVM;

	public class ConnectorSettingsViewModel : ViewModelBase
	{
		private string connectorToken;
		private string serverURL;
		private double refreshInterval;

		public string ConnectorToken
		{
			get => this.connectorToken;
			set => this.SetPropertyField(ref this.connectorToken, value);
		}

		public string ServerURL
		{
			get => this.serverURL;
			set => this.SetPropertyField(ref this.serverURL, value);
		}

		/// <summary>
		/// Seconds; the dialog stores it in milliseconds.
		/// </summary>
		public double RefreshInterval
		{
			get => this.refreshInterval;
			set => this.SetPropertyField(ref this.refreshInterval, value);
		}
	}
}
