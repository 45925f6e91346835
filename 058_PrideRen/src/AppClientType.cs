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
		/// Names that the callers use for Standard (the ordinary web or desktop client).
		Full = Standard, Desktop = Standard, Web = Standard, WebCommon = Standard,
		/// Names that the callers use for Expand and Stateless.
		WebExpand = Expand, ExpandDesigner = Expand, WebStateless = Stateless,
		/// Client kinds of their own that the callers test for (new values).
		Mobile = 4, CommonMobile = Mobile, Teams = 5, Design = 6
	}
}
