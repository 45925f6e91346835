/*
 * Lists text formatting kinds, and None is implicitly zero, the default value.
 */
namespace MibeNor.Model.Response.FormattedText
{
	public enum TextFormattingTypes
	{
		None,
		Bold,
		Italic,
		Underline,
		StrikeThrough
	}
}
