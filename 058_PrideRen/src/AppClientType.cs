namespace PrideRen
{
	/// <summary>
	/// Kind of application client.
	/// </summary>
	public enum AppClientType
	{
		Standard = 1,
		Expand = 2,
		Stateless = 3
	}
}
