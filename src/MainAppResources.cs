namespace TelteRo
{
	using System.Drawing;

	public static class MainAppResources
	{
		private static Icon app16x16;

		/// <summary>
		/// The tray icon, a blank 16x16 placeholder embedded in the assembly.
		/// </summary>
		public static Icon App_16x16 => X.NotNull(
			ref app16x16,
			() => new Icon(typeof(MainAppResources).Assembly.GetManifestResourceStream("TelteRo.Resources.App_16x16.ico")));
	}
}
