using TorlafenCore;
using QuanoLix;

namespace PrideRen
{
  /// <summary>
  /// A tree explorer that holds a selection and builds context menu items for object operations.
  /// </summary>
  public interface ITorlafenExplorer 
	{
		string Name { get; set; }
		ITorlafenExplNode RootNode { get; }
		/// <summary>
		/// A whole reference array, so more than one node can be selected at once.
		/// </summary>
		TorlafenRefArray Selection { get; set; }
		ErrorState ErrorState { get; }
		string Parameters { get; }
		TorlafenGlobalVars Globals { get; }

		/// <summary>
		/// Each CreateMenuItem method gets the menu item passed in and returns a menu item, one
		/// method per operation.
		/// </summary>
		TorlafenAppMenuItem CreateMenuItemCreate(TorlafenAppMenuItem aMenuItem, string aClassName);
		/// <summary>
		/// Create methods take a class name because no object exists yet, while the others act on
		/// an existing reference.
		/// </summary>
		TorlafenAppMenuItem CreateMenuItemCreateAsCopy(TorlafenAppMenuItem aMenuItem, string aClassName);
		TorlafenAppMenuItem CreateMenuItemDuplicate(TorlafenAppMenuItem aMenuItem, TorlafenReference aRef);
		TorlafenAppMenuItem CreateMenuItemDelete(TorlafenAppMenuItem aMenuItem, TorlafenReference aRef);
		TorlafenAppMenuItem CreateMenuItemDetach(TorlafenAppMenuItem aMenuItem, TorlafenReference aRef);
		TorlafenAppMenuItem CreateMenuItemEdit(TorlafenAppMenuItem aMenuItem, TorlafenReference aRef);
		TorlafenAppMenuItem CreateMenuItemRights(TorlafenAppMenuItem aMenuItem, TorlafenReference aRef);
	}
}
