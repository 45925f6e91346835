/*
 * Placeholder for presentation objects that have no dedicated renderer: it shows an inline-block
 * span with the object's runtime type name followed by "not yet implemented.", and sets overflow
 * to auto in both view modes.
 */
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class UnknownHtmlControl : POControl
	{
		public UnknownHtmlControl(IContentProvider anOwner, AlfaPresentationObject anObj)
			: base(anOwner, anObj)
		{
			if (viewMode != ObjectViewMode.ContentArea)
			{
				Style["overflow"] = "auto";
			}
			else
				Style["overflow"] = "auto";

		}

		public override void CreateContent(bool bInsertscript)
		{
			GenericControl divCont = new GenericControl(owner, "span");
			Controls.Add(divCont);
			divCont.Style["margin"] = "20px";
			divCont.Style["display"] = "inline-block";
			divCont.InnerText = presObj.GetType().ToString() + " not yet implemented.";
		}
	}
}
