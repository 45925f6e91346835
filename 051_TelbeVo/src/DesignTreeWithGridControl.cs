/*
 * A DesignerControlBase for design-tree presentations: it adds the dsgn_tree_w_grd class, copies
 * ExplorerWidth into the inherited treeWidth, and overrides AddEmbededScripts to emit no script.
 */
using PrideRen;
using PrideRen.Html;
using System.Runtime.Serialization.Json;
using System.Web;

namespace TelbeVo
	{
	public class DesignTreeWithGridControl : DesignerControlBase
		{
		public DesignTreeWithGridControl(IContentProvider anOwner, AlfaPresentationDesignTree anObj)
		  : base(anOwner, anObj)
		{
			AddClass("dsgn_tree_w_grd");

			treeWidth = ((AlfaPresentationDesignTree)anObj).ExplorerWidth;
		}

		protected override void AddEmbededScripts()
		{
		}
	}
}
