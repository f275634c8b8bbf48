namespace TelteRo.Modularity.Commands
{
	/// <summary>
	/// A command for one device. The plug-in that holds it keeps this one instance and reports it
	/// on every change, so views match it by reference.
	/// </summary>
	public class ReadOnlyPluginCommand
	{
		public string Id { get; internal set; }

		public string DisplayName { get; internal set; }

		public string DeviceName { get; internal set; }

		public string DeviceTypeName { get; internal set; }

		public int SequenceNumber { get; internal set; }

		public string CreatedUtc { get; internal set; }

		/// <summary>
		/// What the device is to do.
		/// </summary>
		public string Data { get; internal set; }

		public PluginCommandState State { get; internal set; }

		public bool IsRemoved { get; internal set; }

		public string ClientSideErrorMessage { get; internal set; }
	}
}
