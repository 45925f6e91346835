/*
 * Extension methods that ask the designer for the owner of an embedded definition, then pass the
 * definition, that owner and the model source to AlfaMMDesignManager to rename or delete it.
 */
namespace ZendeLin.Expand
{
  using System;
  using QuanoLix;
  using PrideRen.Expand;

  public static class ExpandDesignerHelpers
  {
    public static void RenameObject( this ExpandDesigner expandDesigner, IDefAttributes aDef, string oldName) 
    {
      Object owner = expandDesigner.GetEmbeddedObjectOwner(aDef);
      AlfaMMDesignManager.RenameObject(expandDesigner.ModelSource, aDef, oldName, owner);
    }

    public static void DeleteObject(this ExpandDesigner expandDesigner, IDefAttributes aDef) 
    {
      Object owner = expandDesigner.GetEmbeddedObjectOwner(aDef);
      AlfaMMDesignManager.DeleteObject(expandDesigner.ModelSource, aDef, owner);
    }
  }
}
