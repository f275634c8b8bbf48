// Stand-in for the update server: the feed and the newest TelteRo-<version>.zip of a folder.
namespace PlatformStub
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;

	using Newtonsoft.Json.Linq;

	public class UpdateServer : HttpStub
	{
		private const string Prefix = "TelteRo-";
		private readonly string folder;

		public UpdateServer(int port, string folder, TextWriter log)
			: base(port, log)
		{
			this.folder = folder;
		}

		protected override void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (path == "/feed")
			{
				// The newest package by version, not by name: 1.10 is newer than 1.9.
				var newest = Directory.GetFiles(this.folder, Prefix + "*.zip")
					.Select(x => Path.GetFileNameWithoutExtension(x).Substring(Prefix.Length))
					.Select(x => { Version version; return Version.TryParse(x, out version) ? version : null; })
					.Where(x => x != null)
					.Max();
				if (newest == null)
				{
					ReplyJson(context, 404, "{}");
					return;
				}

				string url = "http://127.0.0.1:" + this.Port + "/packages/" + Prefix + newest + ".zip";
				ReplyJson(context, 200, new JObject { ["Version"] = newest.ToString(), ["PackageUrl"] = url }.ToString());
			}
			else if (path.StartsWith("/packages/", StringComparison.Ordinal))
			{
				string file = Path.Combine(this.folder, Path.GetFileName(path));
				if (!File.Exists(file))
				{
					ReplyJson(context, 404, "{}");
					return;
				}

				this.Log.WriteLine("Serving {0}.", file);
				Reply(context, 200, "application/zip", File.ReadAllBytes(file));
			}
			else
			{
				ReplyJson(context, 404, "{}");
			}
		}
	}
}
