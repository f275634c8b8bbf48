/*
 * Event payload carrying one install result, as the installer's InstallEnded event hands it to
 * handlers.
 */
namespace TelteRo.Autoupdate
{
	using System;

	public class UpdatePackageInstallResultEventArgs : EventArgs
	{
		public UpdatePackageInstallResultEventArgs(UpdatePackageInstallResult result)
		{
			this.Result = result;
		}

		public UpdatePackageInstallResult Result { get; }
	}
}
