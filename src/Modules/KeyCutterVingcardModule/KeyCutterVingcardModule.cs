/*
 * A command counts as done only when the reply line begins with OK. Any other reply, or a
 * connection closed without one, becomes an InvalidOperationException whose message is the reply,
 * which fails the command. Each command opens and closes its own connection.
 */
namespace Modules.KeyCutterVingcardModule
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Net.Sockets;
	using System.Text;

	using TelteRo;
	using TelteRo.Modularity;
	using TelteRo.Modularity.Commands;

	/// <summary>
	/// Sends a command's Data as one line to the Vingcard encoder at appSettings
	/// VingcardEncoderAddress (host:port) and reads its one-line answer.
	/// </summary>
	public class KeyCutterVingcardModule : PluginBase
	{
		public override string DeviceTypeName => "KeyCutterVingcard";

		protected override void ExecuteCommand(ReadOnlyPluginCommand command)
		{
			string address = ConfigurationManager.AppSettings["VingcardEncoderAddress"];
			// The host is the text before the last colon and the port the text after it. Without a
			// colon, colon is -1 and Substring throws; a missing setting leaves address null and
			// LastIndexOf throws, both before any connection is made.
			int colon = address.LastIndexOf(':');

			// The writer uses UTF-8 without a byte-order mark, so the request line does not begin
			// with BOM bytes. AutoFlush sends the line before ReadLine starts waiting.
			using (var client = new TcpClient(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))))
			using (NetworkStream stream = client.GetStream())
			using (var reader = new StreamReader(stream, Encoding.UTF8))
			using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
			{
				writer.WriteLine(command.Data);
				string answer = reader.ReadLine();
				if (answer == null || !answer.StartsWith("OK", StringComparison.Ordinal))
				{
					throw new InvalidOperationException(answer ?? "The encoder closed the connection without an answer.");
				}
			}
		}
	}
}
