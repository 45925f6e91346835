/*
 * Uses the current user's reference as the view's base object, or AlfaReference.Empty when there
 * is no user.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class WF_UserWorkflows_ObjectView : ArtifactObjectView
  {
    public WF_UserWorkflows_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnGetBaseReference")]
    public virtual AlfaReference OnGetBaseReference(AlfaObjectView anObjView)
    {
      if (Cntx.ModelSource.User != null)
        return Cntx.ModelSource.User.Reference;
      else
        return AlfaReference.Empty;
    }
  }
}
