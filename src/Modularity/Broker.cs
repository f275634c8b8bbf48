/*
 * Init reloads the settings, logs in synchronously and then starts the refresh timer, so set
 * Plugins before calling it, since every downloaded command goes to it. Login and Get share the
 * token and address that ReloadSettings stores. A successful login starts a background download,
 * and each timer tick downloads again while IsLoggedIn is true. All downloads are serialized by
 * downloadLock. A 401 answer resets IsLoggedIn and raises LoginFailed on the GUI thread.
 */
namespace TelteRo.Modularity
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;
	using System.Timers;

	using global::log4net;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using TelteRo.Modularity.Commands;

	/// <summary>
	/// Logs into the platform with the connector token and hands the commands it downloads to the
	/// plug-ins.
	/// </summary>
	public class Broker
	{
		private readonly Timer refreshTimer = new Timer();
		private string connectorToken;
		private string platformAddress;
		private bool isLoggedIn;
		private bool isDownloadingCommands;
		private readonly object downloadLock = new object();

		public event EventHandler<ValueChangeEventArgs<bool>> IsLoggedInChanged;

		public event EventHandler<ValueChangeEventArgs<bool>> IsDownloadingCommandsChanged;

		public event EventHandler<ValueEventArgs<LoginData>> LoginSucceeded;

		public event EventHandler LoginFailed;

		public PluginManager Plugins { get; set; }

		public bool IsLoggedIn
		{
			get => this.isLoggedIn;
			private set => this.SetAndRaise(ref this.isLoggedIn, value, this.IsLoggedInChanged);
		}

		public bool IsDownloadingCommands
		{
			get => this.isDownloadingCommands;
			private set => this.SetAndRaise(ref this.isDownloadingCommands, value, this.IsDownloadingCommandsChanged);
		}

		private ILog Log => LogManager.GetLogger(this.GetType());

		public void Init()
		{
			this.ReloadSettings();
			this.Login();

			// Removing the handler before adding it keeps a repeated Init from attaching it twice,
			// which would download twice per tick.
			this.refreshTimer.Elapsed -= this.RefreshTimer_Elapsed;
			this.refreshTimer.Elapsed += this.RefreshTimer_Elapsed;
			this.refreshTimer.Start();
		}

		public void ReloadSettings()
		{
			ConnectorSettings settings = ConnectorSettings.Instance;
			// On the first call the stored token is still null, so any configured token clears the
			// plug-ins. ForNotNull skips this while Plugins is unset.
			if (settings.ConnectorToken != this.connectorToken)
			{
				// The commands of the previous connector are not this connector's to run.
				this.Plugins.ForNotNull(x => x.ClearCommands());
			}

			this.connectorToken = settings.ConnectorToken;
			this.platformAddress = settings.PlatformAddress;
			// A zero or negative interval keeps the timer's previous interval.
			if (settings.RefreshInterval > 0)
			{
				this.refreshTimer.Interval = settings.RefreshInterval;
			}
		}

		/// <summary>
		/// Synchronous, so IsLoggedIn holds the outcome when it returns.
		/// </summary>
		public void Login()
		{
			LoginData loginData = null;
			// A blank token sends no request, so loginData stays null and the failure path runs.
			if (!string.IsNullOrWhiteSpace(this.connectorToken))
			{
				try
				{
					loginData = JsonConvert.DeserializeObject<LoginData>(this.Get("api/connector/login"));
				}
				catch (Exception exc)
				{
					this.Log.Warn("Login failed: " + exc.Message, exc);
				}
			}

			if (loginData == null)
			{
				this.IsLoggedIn = false;
				this.LoginFailed.Raise(this, EventArgs.Empty);
				return;
			}

			this.IsLoggedIn = true;
			this.LoginSucceeded.Raise(this, new ValueEventArgs<LoginData>(loginData));
			// The download runs on a thread-pool task, so Login returns without waiting for it.
			this.ForceDownloadCommands();
		}

		public void ForceDownloadCommands()
		{
			Task.Run(() => this.DownloadCommands());
		}

		private void DownloadCommands()
		{
			// One download at a time; a request while one runs waits for its turn, since the
			// running one may have asked the platform before the newest commands arrived there.
			lock (this.downloadLock)
			{
				this.IsDownloadingCommands = true;
				try
				{
					// A missing or null SequenceNumber becomes 0, which places that command ahead
					// of any positive sequence number in its plug-in's queue.
					ReadOnlyPluginCommand[] commands = JArray.Parse(this.Get("api/connector/commands"))
						.Select(x => new ReadOnlyPluginCommand
						{
							Id = (string)x["Id"],
							DisplayName = (string)x["DisplayName"],
							DeviceName = (string)x["DeviceName"],
							DeviceTypeName = (string)x["DeviceTypeName"],
							SequenceNumber = (int?)x["SequenceNumber"] ?? 0,
							CreatedUtc = (string)x["CreatedUtc"],
							Data = (string)x["Data"],
						})
						.ToArray();
					// A plug-in ignores ids it still holds, so each refresh can resend the full
					// list without duplicating held commands.
					this.Plugins.AddCommands(commands);
				}
				catch (WebException exc) when ((exc.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
				{
					this.Log.Warn("The platform refused the connector token.");
					this.IsLoggedIn = false;

					// The window asks for a new token in answer, which it can only do on its own
					// thread.
					GuiSync.SyncCall(() => this.LoginFailed.Raise(this, EventArgs.Empty));
				}
				catch (Exception exc)
				{
					this.Log.Warn("Downloading commands failed: " + exc.Message, exc);
				}
				finally
				{
					// This is reset in finally, so a failed download does not leave the flag on.
					this.IsDownloadingCommands = false;
				}
			}
		}

		private string Get(string path)
		{
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
			{
				client.Headers["ConnectorToken"] = this.connectorToken;
				// An address with or without a trailing '/' yields the same URL.
				return client.DownloadString(this.platformAddress.TrimEnd('/') + "/" + path);
			}
		}

		private void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// After a 401, ticks do nothing until a later Login succeeds. A tick during a running
			// download waits on the lock and then downloads again.
			if (this.IsLoggedIn)
			{
				this.DownloadCommands();
			}
		}

		private void SetAndRaise(ref bool field, bool value, EventHandler<ValueChangeEventArgs<bool>> changed)
		{
			// An unchanged value raises nothing, so listeners see only real transitions.
			if (field == value)
			{
				return;
			}

			bool oldValue = field;
			field = value;
			changed.Raise(this, new ValueChangeEventArgs<bool>(oldValue, value));
		}
	}
}
