// Stand-in helper: the HTTP listener on 127.0.0.1 that the platform, update server and Rollbar
// stand-ins share.
namespace PlatformStub
{
	using System;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;

	public abstract class HttpStub : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		protected HttpStub(int port, TextWriter log)
		{
			this.Port = port;
			this.Log = log;
			this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public int Port { get; }

		protected TextWriter Log { get; }

		public void Start()
		{
			this.listener.Start();
			Task.Run(() => this.Serve());
		}

		public void Dispose()
		{
			this.listener.Close();
		}

		protected abstract void Handle(HttpListenerContext context);

		protected static string ReadBody(HttpListenerContext context)
		{
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		protected static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		protected static void ReplyJson(HttpListenerContext context, int status, string json)
		{
			Reply(context, status, "application/json", Encoding.UTF8.GetBytes(json));
		}

		private async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await this.listener.GetContextAsync();
				}
				catch (Exception)
				{
					return; // closed
				}

				try
				{
					this.Handle(context);
				}
				catch (Exception exc)
				{
					this.Log.WriteLine("{0}: {1}", this.GetType().Name, exc.Message);
					context.Response.StatusCode = 500;
				}
				finally
				{
					context.Response.Close();
				}
			}
		}
	}
}
