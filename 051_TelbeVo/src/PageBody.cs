/*
 * A body-element control; its constructor uses the owner's GUI scheme when an owner exists, and
 * the current scheme otherwise.
 */
using QuanoLix;
using ZendeLin;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class PageBody : GenericControl
	{
		public PageBody(IContentProvider anOwner)
			:base(anOwner, "body")
		{
			AlfaGuiScheme aScheme = AlfaGuiScheme.CurrentScheme;
			if (owner != null) aScheme = owner.GuiScheme;

		}	
	}
}
