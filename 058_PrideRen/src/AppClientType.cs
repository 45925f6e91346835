namespace PrideRen
{
	/// <summary>
	/// Kind of application client.
	/// </summary>
	public enum AppClientType
	{
		Standard = 1,
		Expand = 2,
		Stateless = 3,
		/// Client kinds of their own that the callers test for (new values).
		Teams = 5, Design = 6
	}
}
