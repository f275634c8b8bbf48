/*
 * Holds one process-wide set of connector settings in memory. LoadOrReset fills it from the XML
 * file or from reset values, callers change the properties, and Save writes all three back,
 * creating the folder first. Nothing is loaded on first access, so the properties stay null or
 * zero until LoadOrReset or a setter runs.
 */
namespace TelteRo
{
	using System;
	using System.Configuration;
	using System.Globalization;
	using System.IO;
	using System.Xml.Linq;

	/// <summary>
	/// The connector's settings, kept as XML in %APPDATA%\TelteRo\ConnectorSettings.xml.
	/// </summary>
	public class ConnectorSettings
	{
		private ConnectorSettings()
		{
		}

		public static ConnectorSettings Instance { get; } = new ConnectorSettings();

		public string ConnectorToken { get; set; }

		public string PlatformAddress { get; set; }

		/// <summary>
		/// Milliseconds between two command downloads.
		/// </summary>
		public double RefreshInterval { get; set; }

		private static string FilePath => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			"TelteRo",
			"ConnectorSettings.xml");

		public void LoadOrReset()
		{
			try
			{
				XElement root = XDocument.Load(FilePath).Root;
				this.ConnectorToken = (string)root.Element("ConnectorToken");
				this.PlatformAddress = (string)root.Element("PlatformAddress");
				// An explicit double cast of a missing element throws, while a missing string
				// element just gives null. A file without RefreshInterval therefore lands in the
				// catch and resets all three values, including a token already read.
				this.RefreshInterval = (double)root.Element("RefreshInterval");
			}
			catch (Exception)
			{
				// A missing or broken file gives the reset values.
				this.ConnectorToken = string.Empty;
				// The address is read from appSettings in the application config, and a missing
				// key gives null.
				this.PlatformAddress = ConfigurationManager.AppSettings["PlatformAddress"];
				this.RefreshInterval = 15000;
			}
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			// Null values are saved as empty elements, so they load back as empty strings, not
			// null. The interval is written in invariant form, which the XML double cast in
			// LoadOrReset reads regardless of the machine's culture.
			new XDocument(new XElement(
				"ConnectorSettings",
				new XElement("ConnectorToken", this.ConnectorToken ?? string.Empty),
				new XElement("PlatformAddress", this.PlatformAddress ?? string.Empty),
				new XElement("RefreshInterval", this.RefreshInterval.ToString(CultureInfo.InvariantCulture))))
				.Save(FilePath);
		}
	}
}
