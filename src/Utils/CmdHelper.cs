namespace TelteRo.Utils
{
	using System;
	using System.Linq;

	/// <summary>
	/// Reads and edits process arguments: flags such as /dev and values in the form /name=value.
	/// </summary>
	public static class CmdHelper
	{
		public static bool HasFlag(string flag)
		{
			return Environment.GetCommandLineArgs().Skip(1).Any(x => string.Equals(x, flag, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Null when the process has no such argument.
		/// </summary>
		public static string GetValue(string name)
		{
			string prefix = name + "=";
			return Environment.GetCommandLineArgs().Skip(1)
				.Where(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				.Select(x => x.Substring(prefix.Length))
				.FirstOrDefault();
		}

		public static string[] ReplaceOrAddValue(string[] args, string name, string value)
		{
			return RemoveValue(args, name).Concat(new[] { name + "=" + value }).ToArray();
		}

		public static string[] RemoveValue(string[] args, string name)
		{
			string prefix = name + "=";
			return args.Where(x => !x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToArray();
		}

		public static string ToString(string[] args)
		{
			return string.Join(" ", args.Select(x => x.Contains(" ") ? "\"" + x + "\"" : x));
		}
	}
}
