// Stand-in for the Vingcard key-card encoder: a TCP line service. Each line is a key request,
// ROOM=<room>;CHECKOUT=<yyyy-MM-ddTHH:mm>[;GUEST=<name>], answered with OK <card number> or
// ERROR <reason>.
namespace PlatformStub
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using System.Threading.Tasks;

	public class VingcardEncoder : IDisposable
	{
		private readonly TcpListener listener;
		private readonly TextWriter log;
		private int lastCardNumber = 1000;

		public VingcardEncoder(int port, TextWriter log)
		{
			this.listener = new TcpListener(IPAddress.Loopback, port);
			this.log = log;
		}

		public void Start()
		{
			this.listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = await this.listener.AcceptTcpClientAsync();
					}
					catch (Exception)
					{
						return; // stopped
					}

					_ = Task.Run(() => this.Serve(client));
				}
			});
		}

		public void Dispose()
		{
			this.listener.Stop();
		}

		public string Encode(string request)
		{
			Dictionary<string, string> fields = (request ?? string.Empty)
				.Split(';')
				.Select(x => x.Split(new[] { '=' }, 2))
				.Where(x => x.Length == 2)
				.GroupBy(x => x[0].Trim().ToUpperInvariant())
				.ToDictionary(x => x.Key, x => x.First()[1].Trim());

			string room;
			if (!fields.TryGetValue("ROOM", out room) || room.Length == 0)
			{
				return "ERROR no room";
			}

			string checkoutText;
			DateTime checkout;
			if (!fields.TryGetValue("CHECKOUT", out checkoutText)
				|| !DateTime.TryParse(checkoutText, CultureInfo.InvariantCulture, DateTimeStyles.None, out checkout))
			{
				return "ERROR no valid checkout";
			}

			if (checkout <= DateTime.Now)
			{
				return "ERROR checkout has passed";
			}

			return "OK " + Interlocked.Increment(ref this.lastCardNumber);
		}

		private void Serve(TcpClient client)
		{
			try
			{
				using (client)
				using (var reader = new StreamReader(client.GetStream()))
				using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
				{
					string request;
					while ((request = reader.ReadLine()) != null)
					{
						string answer = this.Encode(request);
						this.log.WriteLine("Encoder: {0} -> {1}", request, answer);
						writer.WriteLine(answer);
					}
				}
			}
			catch (IOException)
			{
				// The connector hung up.
			}
		}
	}
}
