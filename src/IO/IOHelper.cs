namespace TelteRo.IO
{
	using System.IO;
	using System.Linq;

	public static class IOHelper
	{
		/// <summary>
		/// The folder made of the parts under the temp folder, created when missing.
		/// </summary>
		public static string GetTempPath(params string[] parts)
		{
			string path = Path.Combine(new[] { Path.GetTempPath() }.Concat(parts).ToArray());
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
