// Stand-in for the TelteRo platform: connector tokens from the command line, the connector's
// login and command calls, and a call that queues a command for a token.
namespace PlatformStub
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;

	using Newtonsoft.Json.Linq;

	public class PlatformServer : HttpStub
	{
		private readonly Dictionary<string, string> enterpriseNames;
		private readonly Dictionary<string, List<JObject>> queues = new Dictionary<string, List<JObject>>();
		private int lastSequenceNumber;

		/// <param name="enterpriseNames">Enterprise name by connector token.</param>
		public PlatformServer(int port, IDictionary<string, string> enterpriseNames, TextWriter log)
			: base(port, log)
		{
			this.enterpriseNames = new Dictionary<string, string>(enterpriseNames);
		}

		/// <summary>
		/// Queues a command until the token's connector downloads it; Id, SequenceNumber and
		/// CreatedUtc are filled in when missing.
		/// </summary>
		public JObject QueueCommand(string token, JObject command)
		{
			lock (this.queues)
			{
				if (!this.enterpriseNames.ContainsKey(token))
				{
					throw new ArgumentException("Unknown connector token.", nameof(token));
				}

				command["Id"] = command["Id"] ?? Guid.NewGuid().ToString();
				command["SequenceNumber"] = command["SequenceNumber"] ?? ++this.lastSequenceNumber;
				command["CreatedUtc"] = command["CreatedUtc"] ?? DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
				if (!this.queues.ContainsKey(token))
				{
					this.queues[token] = new List<JObject>();
				}

				this.queues[token].Add(command);
				return command;
			}
		}

		protected override void Handle(HttpListenerContext context)
		{
			string token = context.Request.Headers["ConnectorToken"];
			if (token == null || !this.enterpriseNames.ContainsKey(token))
			{
				ReplyJson(context, 401, "{\"error\":\"Unknown connector token.\"}");
				return;
			}

			string path = context.Request.Url.AbsolutePath;
			if (path == "/api/connector/login")
			{
				// The enterprise id is the token's place on the command line.
				string id = (this.enterpriseNames.Keys.ToList().IndexOf(token) + 1).ToString(CultureInfo.InvariantCulture);
				ReplyJson(context, 200, new JObject { ["EnterpriseId"] = id, ["EnterpriseName"] = this.enterpriseNames[token] }.ToString());
			}
			else if (path == "/api/connector/commands")
			{
				JObject[] commands;
				lock (this.queues)
				{
					// Each command is delivered once.
					commands = this.queues.ContainsKey(token) ? this.queues[token].ToArray() : new JObject[0];
					this.queues.Remove(token);
				}

				ReplyJson(context, 200, new JArray(commands).ToString());
			}
			else if (path == "/api/stub/commands" && context.Request.HttpMethod == "POST")
			{
				JObject command = this.QueueCommand(token, JObject.Parse(ReadBody(context)));
				this.Log.WriteLine("Queued command {0} for {1}.", command["Id"], this.enterpriseNames[token]);
				ReplyJson(context, 200, command.ToString());
			}
			else
			{
				ReplyJson(context, 404, "{}");
			}
		}
	}
}
