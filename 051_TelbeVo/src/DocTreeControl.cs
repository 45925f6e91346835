/*
 * Builds the document desktop's folder tree with search turned off and an ID made of the
 * presentation object's id plus "_expl". It shows a drive icon for the root node and a folder icon
 * for every other node.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using ZendeLin;
using AlfaCore;
using System.Web.UI.WebControls.WebParts;

namespace TelbeVo
{
    public class DocTreeControl : TreeControl
	{
		public DocTreeControl(IContentProvider anOwner, AlfaPresentationObject aPO, AlfaExplorer anExplorer, int aTreeId)
			: base(anOwner, aPO, anExplorer, aTreeId)
		{
			bHasSearch = false;
			((AlfaHtmlControlCommonBase)this).ID = aPO.Id + "_expl";
			bHasSearch = false;
		}

		protected override string GetPicture1(AlfaExplNode aNode)
		{
			// A node with no parent is the tree root, so only the top level gets the drive icon.
			if (aNode.Parent == null)
				return AlfaRunTimeEnv.GetGalleryIconFullPath("drive_22", AlfaIconType.Unknown);
			else
				return AlfaRunTimeEnv.GetGalleryIconFullPath("folder_22", AlfaIconType.Unknown);
		}
	}
}
