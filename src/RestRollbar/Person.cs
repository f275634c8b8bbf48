namespace TelteRo.RestRollbar
{
	/// <summary>
	/// Who the reported items belong to.
	/// </summary>
	public class Person
	{
		public string Id { get; set; }

		public string Username { get; set; }
	}
}
