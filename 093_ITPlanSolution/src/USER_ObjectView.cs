/*
 * Chooses the view's base object: the referenced object if it is a Person, otherwise the current
 * user's reference.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class USER_ObjectView : ArtifactObjectView
  {
    public USER_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnGetBaseReference")]
    public virtual AlfaReference OnGetBaseReference(AlfaObjectView anObjView)
    {
      if (Cntx.IsA(anObjView.BaseReference, "Person"))
        return anObjView.BaseReference;
      else
        return Cntx.ModelSource.User.Reference;
    }

  }
}
