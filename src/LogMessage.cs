namespace TelteRo
{
	/// <summary>
	/// A log entry tagged with a GUID, so that Rollbar groups every occurrence of it into one item.
	/// </summary>
	public class LogMessage
	{
		public LogMessage(string id, string message)
		{
			this.Id = id;
			this.Message = message;
		}

		public string Id { get; }

		public string Message { get; }

		public override string ToString()
		{
			return this.Message;
		}
	}
}
