/*
 * Explorer contract: a named tree with a root node, a selection of references, an error state,
 * parameters, globals and the presentation object that shows it. Its menu item methods each take
 * an AlfaAppMenuItem and return one.
 */
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
  public interface IAlfaExplorer 
	{
		string Name { get; set; }
		IAlfaExplNode RootNode { get; }
		/// <summary>
		/// The selection is a reference array that can be set as well as read.
		/// </summary>
		AlfaRefArray Selection { get; set; }
		ErrorState ErrorState { get; }
		string Parameters { get; }
		AlfaGlobalVars Globals { get; }
		/// <summary>The presentation object that shows the explorer.</summary>
		AlfaPresentationObject PresentationObject { get; set; }

		/// <summary>
		/// The Create and CreateAsCopy items are keyed by a class name; the other five act on one
		/// existing reference.
		/// </summary>
		AlfaAppMenuItem CreateMenuItemCreate(AlfaAppMenuItem aMenuItem, string aClassName);
		AlfaAppMenuItem CreateMenuItemCreateAsCopy(AlfaAppMenuItem aMenuItem, string aClassName);
		AlfaAppMenuItem CreateMenuItemDuplicate(AlfaAppMenuItem aMenuItem, AlfaReference aRef);
		AlfaAppMenuItem CreateMenuItemDelete(AlfaAppMenuItem aMenuItem, AlfaReference aRef);
		AlfaAppMenuItem CreateMenuItemDetach(AlfaAppMenuItem aMenuItem, AlfaReference aRef);
		AlfaAppMenuItem CreateMenuItemEdit(AlfaAppMenuItem aMenuItem, AlfaReference aRef);
		AlfaAppMenuItem CreateMenuItemRights(AlfaAppMenuItem aMenuItem, AlfaReference aRef);
	}
}
