using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	/**
	 * Subclass of TreeControl to render BM folder structure
	 */
	public class BookmarkTreeControl : TreeControl
	{
		string nodePicture = "";
		public BookmarkTreeControl(IContentProvider anOwner, AlfaPresentationObject aPO, AlfaExplorer anExplorer,
			int aTreeId)
			: base(anOwner, aPO, anExplorer, aTreeId)
		{
			bHasSearch = false;
			ID = aPO.Id + "_expl";

			// Folder nodes use the picture configured for the shortcut folder class, falling back
			// to a fixed gallery icon when none is set.
			AlfaClassSettings cSetting = owner.App.ModelSource.Solution.GetClassSettings("ALFA_SHORTCUT_FOLDER");
            if (cSetting != null && cSetting.Picture != "")
                nodePicture = AlfaRunTimeEnv.GetGalleryIconFullPath(cSetting.Picture);   // We don't need an extension here
			else
                nodePicture = AlfaRunTimeEnv.GetGalleryIconFullPath("folder_22");   // We don't need an extension here
		}

		/// <summary>
		/// Every node in this tree gets the same folder icon, whatever the node.
		/// </summary>
		protected override string GetPicture1(AlfaExplNode aNode)
		{
			return nodePicture;
		}
	}

}
