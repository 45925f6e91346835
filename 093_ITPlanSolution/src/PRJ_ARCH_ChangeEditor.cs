/*
 * Copies the change category and comments of the first architecture object in the ARCH_REFS view
 * global onto every other object in that list when the view closes with bRes true. If the global
 * is null, the category and comment controls are disabled and the exit handler writes nothing.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_ARCH_ChangeEditor : AlfaExecutable
  {
		private AlfaRefArray archRefs = null;

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
				archRefs = (AlfaRefArray)aView.Globals["ARCH_REFS"];
				if(archRefs == null)
				{
					IAlfaControl ctrl = null;
					if((ctrl = aView.FindControl("cmbCategory")) != null)
						ctrl.Enabled = false;
					if((ctrl = aView.FindControl("txtComment")) != null)
						ctrl.Enabled = false;
				}
      }
      catch(Exception e)
      {
        aView.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if(!bRes)
        return;
			try
			{
				if(archRefs != null)
				{
					// Element 0 is the object being edited; if neither of its values is set,
					// nothing is copied.
					AlfaReference archRef = archRefs[0];
					AlfaValue changecategory = Cntx.GetValue(archRef, "ChangeCategory");
					AlfaValue changecomment = Cntx.GetValue(archRef, "ChangeComments");
					if(changecategory != null || changecomment != null)
					{
						AlfaInstRefArray instArrayRef = new AlfaInstRefArray(archRefs);
						instArrayRef.RemoveAt(0);		// Remove self
						// The remaining objects are loaded for update in one call; entries whose
						// Instance is still null afterwards are skipped, and each value is copied
						// only when it is set.
						Cntx.ModelSource.GetInstancesForUpdate(instArrayRef);
						foreach(AlfaInstRef instRef in instArrayRef)
						{
							if(instRef.Instance != null)
							{
								if(changecategory != null)
									instRef.Instance.PutValue("ChangeCategory", changecategory);
								if(changecomment != null)
									instRef.Instance.PutValue("ChangeComments", changecomment);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}
  }
}
