/*
 * A div control that only stores the start page given to it and creates no content.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class ApplicationMenu : GenericControl
	{
		private GPStartPage page = null;

		public ApplicationMenu(IContentProvider anOwner, GPStartPage aPage) : base(anOwner, "div")
		{
			page = aPage;
		}
	}
}
