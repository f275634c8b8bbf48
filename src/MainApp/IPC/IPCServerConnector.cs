namespace TelteRo.MainApp.IPC
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading.Tasks;

	/// <summary>
	/// Client of the app watcher's IPC server on this machine: each line it sends is one message.
	/// </summary>
	public class IPCServerConnector
	{
		public event EventHandler<ValueEventArgs<string>> MessageReceived;

		public event EventHandler<ExceptionEventArgs> ErrorOccured;

		/// <summary>
		/// Throws when no server listens, so the caller can try again.
		/// </summary>
		public void Connect()
		{
			var client = new TcpClient();
			client.Connect(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["IpcServerPort"]));
			Task.Factory.StartNew(() => this.ReadMessages(client), TaskCreationOptions.LongRunning);
		}

		private void ReadMessages(TcpClient client)
		{
			try
			{
				using (client)
				using (var reader = new StreamReader(client.GetStream()))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						this.MessageReceived.Raise(this, new ValueEventArgs<string>(line));
					}
				}

				throw new IOException("The IPC server closed the connection.");
			}
			catch (Exception exc)
			{
				this.ErrorOccured.Raise(this, new ExceptionEventArgs(exc));
			}
		}
	}
}
