/*
 * Renders an action bar as a single inline POToolBar child built for the presentation object.
 */
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	public class ActionBarControl : POControl
	{
		private AlfaPresentationActionBar poActionBar = null;

		public ActionBarControl(IContentProvider anOwner, AlfaPresentationActionBar anObj) : base(anOwner, anObj)
		{
			poActionBar = anObj;
		}

		public override void CreateContent(bool bInsertScript)
		{
			POToolBar aToolBar = new POToolBar(owner, PO);
			this.Controls.Add(aToolBar);
			// The tab index is passed in and read back after CreateContent, so later controls
			// continue numbering past the toolbar's items.
			aToolBar.TabIndex = tabIndex++;
			aToolBar.CreateContent(true);
			tabIndex = aToolBar.TabIndex;
			aToolBar.AddClass("po_toolbar_inline");
			aToolBar.Attributes["actbar"] = "true";
		}
	}
}
