namespace TelteRo.RestRollbar
{
	using System;
	using System.Configuration;
	using System.Diagnostics;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;

	using global::log4net.Util;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Posts items to Rollbar's item API at appSettings RollbarEndpoint.
	/// </summary>
	public static class RestRollbarClient
	{
		private static string accessToken;
		private static Person defaultPerson = new Person();

		public static void InitDefaultNotifier(string token)
		{
			accessToken = token;
		}

		/// <summary>
		/// Items sent from now on carry a new person that the action fills in.
		/// </summary>
		public static void InitDefaultPerson(Action<Person> init)
		{
			var person = new Person();
			init(person);
			defaultPerson = person;
		}

		/// <summary>
		/// Posts one item in the background: the exception's trace when there is one, else the
		/// message. A failed post is left to log4net's internal log, since logging it would report
		/// it again.
		/// </summary>
		public static void Send(string level, string message, Exception exception, string fingerprint)
		{
			JObject body = exception == null
				? new JObject { ["message"] = new JObject { ["body"] = message } }
				: new JObject { ["trace"] = CreateTrace(message, exception) };
			var item = new JObject
			{
				["access_token"] = accessToken,
				["data"] = new JObject
				{
					["environment"] = "production",
					["level"] = level,
					["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
					["platform"] = "windows",
					["language"] = "c#",
					["body"] = body,
					["person"] = new JObject { ["id"] = defaultPerson.Id, ["username"] = defaultPerson.Username },
					["fingerprint"] = fingerprint,
				},
			};
			string json = item.ToString(Formatting.None);
			string endpoint = ConfigurationManager.AppSettings["RollbarEndpoint"];

			Task.Run(() =>
			{
				try
				{
					using (var client = new WebClient { Encoding = Encoding.UTF8 })
					{
						client.Headers[HttpRequestHeader.ContentType] = "application/json";
						client.UploadString(endpoint, json);
					}
				}
				catch (Exception exc)
				{
					LogLog.Warn(typeof(RestRollbarClient), "Posting an item to Rollbar failed.", exc);
				}
			});
		}

		private static JObject CreateTrace(string message, Exception exception)
		{
			StackFrame[] frames = new StackTrace(exception, true).GetFrames() ?? new StackFrame[0];
			return new JObject
			{
				["frames"] = new JArray(frames.Select(x => new JObject
				{
					["filename"] = x.GetFileName() ?? x.GetMethod()?.DeclaringType?.FullName ?? "unknown",
					["lineno"] = x.GetFileLineNumber(),
					["method"] = x.GetMethod()?.Name,
				})),
				["exception"] = new JObject
				{
					["class"] = exception.GetType().FullName,
					["message"] = exception.Message,
					["description"] = message,
				},
			};
		}
	}
}
