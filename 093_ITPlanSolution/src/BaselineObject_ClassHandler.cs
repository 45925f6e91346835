/*
 * Derives instance access rights from the owning project. The project is found through Project, or
 * through Requestor if Project is empty, and a ResourcePlan is followed one step to its own
 * Project. Anything that does not end at a Project gets Read only.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class BaselineObject_ClassHandler: Artifact_ClassHandler
    {
        public BaselineObject_ClassHandler() : base() { }

        #region Event and function

        [AlfaMethod("ClassHandler", "OnGetInstanceRights")]
        public virtual AccessRights OnGetInstanceRights(AlfaInstance anInst, AlfaReference aUserRef)
        {
            //* this requestor may be a ResourcePlan by IntegrityMonitor
            AlfaReference aRef = Cntx.GetRefValue(anInst, "Project");
            if (aRef.IsEmpty)
            {
                aRef = Cntx.GetRefValue(anInst, "Requestor");
            }          
            if (!aRef.IsEmpty)
            {
                // Only one hop is followed; after it the class must be Project, or the method
                // falls through to Read.
                if (Cntx.GetClassName(aRef) == "ResourcePlan")
                {
                    aRef = Cntx.GetRefValue(aRef, "Project");
                }

                if (!aRef.IsEmpty && Cntx.GetClassName(aRef) == "Project")
                {
                    //Baseline專案不能被修改, 除非要被刪
                    
                    string baselineStatus = Cntx.GetStrValue(aRef, "Type");
                    // A Baseline project gets only Delete, so the object can be removed but not
                    // changed.
                    if (baselineStatus == "Baseline")
                    {
                        return AlfaCore.AccessRights.Delete;
                    }

                    var prjRight = Cntx.RightsManager.GetInstanceRights(aRef);
                    /*Delete Right 只有專案經理有
                      ICT Object有Delete Right
                      Modify Right為PM與ICT Object owner 皆有
                      但MyTask這個List通過Request Staff物件進來需額外再給Modify的權限*/
                    if ((prjRight & AlfaCore.AccessRights.Create) != 0)
                    {
                        // A project-level Create right also grants Edit.
                        prjRight|=AlfaCore.AccessRights.Edit;
                    }                    
                   
                    if (anInst.Class.Name == "SkillRequest")
                    {
                        AlfaReference person = Cntx.GetRefValue(anInst, "Person");
                        // For a SkillRequest, the person named in it gets Create added to the
                        // project rights.
                        if (aUserRef.Equals(person))
                        {
                            prjRight |= AlfaCore.AccessRights.Create;/*先借用Create權限，還沒有設定給誰有*/
                        }
                    }
                    return prjRight;
                    
                }
            }

           
            
            // This fallback covers an empty reference and any target that is not a Project.
            return AlfaCore.AccessRights.Read;
        }

        #endregion
    }
}
