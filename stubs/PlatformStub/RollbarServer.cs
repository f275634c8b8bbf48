// Stand-in for Rollbar's item API: keeps and prints the items posted to it.
namespace PlatformStub
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;

	using Newtonsoft.Json.Linq;

	public class RollbarServer : HttpStub
	{
		private readonly List<JObject> items = new List<JObject>();

		public RollbarServer(int port, TextWriter log)
			: base(port, log)
		{
		}

		public JObject[] Items
		{
			get
			{
				lock (this.items)
				{
					return this.items.ToArray();
				}
			}
		}

		protected override void Handle(HttpListenerContext context)
		{
			if (context.Request.Url.AbsolutePath != "/api/1/item/" || context.Request.HttpMethod != "POST")
			{
				ReplyJson(context, 404, "{\"err\":1,\"message\":\"Not found.\"}");
				return;
			}

			// Any item that has data.body is kept, whatever its access token, whereas Rollbar
			// refuses items without a valid project access token.
			JObject item = JObject.Parse(ReadBody(context));
			if (item["data"]?["body"] == null)
			{
				ReplyJson(context, 422, "{\"err\":1,\"message\":\"Item has no data.body.\"}");
				return;
			}

			lock (this.items)
			{
				this.items.Add(item);
			}

			this.Log.WriteLine("Rollbar item: {0}", item);
			string uuid = Guid.NewGuid().ToString("N");
			ReplyJson(context, 200, new JObject { ["err"] = 0, ["result"] = new JObject { ["uuid"] = uuid } }.ToString());
		}
	}
}
