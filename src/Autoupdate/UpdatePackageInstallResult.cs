/*
 * Immutable record of one package install: whether it succeeded and the package version it
 * concerned.
 */
namespace TelteRo.Autoupdate
{
	using System;

	public class UpdatePackageInstallResult
	{
		public UpdatePackageInstallResult(bool succeeded, Version packageVersion)
		{
			this.Succeeded = succeeded;
			this.PackageVersion = packageVersion;
		}

		public bool Succeeded { get; }

		public Version PackageVersion { get; }
	}
}
