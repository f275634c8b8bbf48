// Starts every stand-in on 127.0.0.1 at the ports that src/App.config names:
//   mono PlatformStub.exe --token <token>=<enterprise name> [--token ...] [--updates <folder>]
// Each line typed afterwards is sent to the connected IPC clients (e.g. RestartApplication).
namespace PlatformStub
{
	using System;
	using System.Collections.Generic;

	public static class Program
	{
		public static void Main(string[] args)
		{
			var tokens = new Dictionary<string, string>();
			string updates = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--token")
				{
					string[] parts = args[i + 1].Split(new[] { '=' }, 2);
					tokens[parts[0]] = parts.Length > 1 ? parts[1] : parts[0];
				}
				else if (args[i] == "--updates")
				{
					updates = args[i + 1];
				}
			}

			var platform = new PlatformServer(5080, tokens, Console.Out);
			var rollbar = new RollbarServer(5082, Console.Out);
			var encoder = new VingcardEncoder(5090, Console.Out);
			var ipc = new IpcServer(5091);
			platform.Start();
			rollbar.Start();
			encoder.Start();
			ipc.Start();
			Console.WriteLine("Platform on http://127.0.0.1:5080/ with {0} token(s), Rollbar on http://127.0.0.1:5082/api/1/item/,", tokens.Count);
			Console.WriteLine("Vingcard encoder on 127.0.0.1:5090, IPC on 127.0.0.1:5091.");

			if (updates != null)
			{
				new UpdateServer(5081, updates, Console.Out).Start();
				Console.WriteLine("Update feed on http://127.0.0.1:5081/feed from {0}.", updates);
			}

			Console.WriteLine("Type a line to send it to the IPC clients; end with Ctrl+D.");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				ipc.Send(line);
				Console.WriteLine("Sent to {0} IPC client(s).", ipc.ClientCount);
			}
		}
	}
}
