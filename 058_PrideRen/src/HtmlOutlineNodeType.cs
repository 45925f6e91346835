/*
 * Node kinds of an HTML outline, with Unknown as the default 0.
 */
namespace PrideRen
{
	public enum HtmlOutlineNodeType
	{
		Unknown = 0,
		Topic = 1,
		NavigationEntry = 2,
		AttributesGroup = 3,
		NameValueEntry = 4
	}
}
