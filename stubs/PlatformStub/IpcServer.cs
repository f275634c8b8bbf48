// Stand-in for the app watcher's IPC server: sends every connected client the lines it is given,
// such as RestartApplication.
namespace PlatformStub
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading.Tasks;

	public class IpcServer : IDisposable
	{
		private readonly TcpListener listener;
		private readonly List<TcpClient> clients = new List<TcpClient>();

		public IpcServer(int port)
		{
			this.listener = new TcpListener(IPAddress.Loopback, port);
		}

		public int ClientCount
		{
			get
			{
				lock (this.clients)
				{
					return this.clients.Count;
				}
			}
		}

		public void Start()
		{
			this.listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					try
					{
						TcpClient client = await this.listener.AcceptTcpClientAsync();
						lock (this.clients)
						{
							this.clients.Add(client);
						}
					}
					catch (Exception)
					{
						return; // stopped
					}
				}
			});
		}

		public void Send(string line)
		{
			lock (this.clients)
			{
				foreach (TcpClient client in this.clients.ToArray())
				{
					try
					{
						var writer = new StreamWriter(client.GetStream());
						writer.WriteLine(line);
						writer.Flush();
					}
					catch (Exception)
					{
						this.clients.Remove(client);
					}
				}
			}
		}

		/// <summary>
		/// Stops listening and closes every client's connection.
		/// </summary>
		public void Dispose()
		{
			this.listener.Stop();
			lock (this.clients)
			{
				this.clients.ForEach(x => x.Close());
				this.clients.Clear();
			}
		}
	}
}
