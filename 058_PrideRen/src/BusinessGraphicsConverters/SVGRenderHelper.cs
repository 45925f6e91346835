/*
 * Adds an HTML-encoded SVG title child so a tooltip shows on hover; nothing is added when the text
 * is empty after invalid XML characters are removed.
 */
using System.Web;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen.Html;

namespace PrideRen.BusinessGraphicsConverters
{
	internal static class SVGRenderHelper
	{
		internal static void CreateToolTip(HtmlGenericControl aParent, string aToolTip)
		{
			string tooltip = aToolTip.CleanInvalidXmlChars();
			if (tooltip.IsEmptyOrNull())
			{
				return;
			}
			var text = "<title>" + HttpUtility.HtmlEncode(tooltip) + "</title>";

			aParent.Controls.Add(new LiteralControl(text));
		}
	}
}
