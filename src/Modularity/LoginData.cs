namespace TelteRo.Modularity
{
	/// <summary>
	/// The enterprise that a connector token belongs to, as the platform answers a login.
	/// </summary>
	public class LoginData
	{
		public string EnterpriseId { get; set; }

		public string EnterpriseName { get; set; }
	}
}
