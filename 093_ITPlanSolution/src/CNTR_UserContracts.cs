/*
 * Lists contracts assigned either to a user group or to the current person, and handles copying,
 * successor creation, multi-editing and a toggle button for them. OnGetData picks its filter from
 * the class of the base reference and mirrors the context's MyObjectsFlag onto the SetPropagation
 * button. OnExecuteAction flips that flag and refreshes the context instance. Creation and
 * duplication are delegated to the base handler and ContractManager, while OnBeforeEdit prepares
 * the targets of the multi-edit actions.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

using CN = PrideRen.AlfaPresentationConstants;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class CNTR_UserContracts : ObjectRelationDataSet
{
    protected bool bInitialized;
   
    public CNTR_UserContracts() {		
        bAllowClipboard = false;
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            // The data set is cleared first, so a failure later in the call leaves no earlier
            // result in place.
            anObject.DataSet = null;
            ReadDefinition(anObject);

            AlfaReference refPerson = AlfaReference.Empty;
            if (Cntx.RightsManager != null) {
                refPerson = Cntx.RightsManager.PersonRef;
            }
            // The flag only sets the button's check state here, and neither query below reads it.
            bool bMyObjects = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");

            AlfaButton btn = anObject.FindButtonByName("SetPropagation");
            if (btn != null) {
                btn.Checked = bMyObjects;
            }

            AlfaDataSet ds = null;
            string className = Cntx.GetClassName(anObject.BaseReference);
            // For a UserGroup base, the query keeps contracts whose ResponsibleUserGroups contain
            // that group. Otherwise it keeps contracts whose ResponsibleUser contains the current
            // person. When no person is known, through a missing rights manager or an empty
            // reference, no filter is set and every contract within the mandate mask is listed.
            if (className == "UserGroup") {
                AlfaSql sql = new AlfaSql("Contract", vx.GetDataSetColumns(), vx.SortProps);
                sql.Where = "ResponsibleUserGroups ContainsOR" + " '" + anObject.BaseReference + "'";                
                sql.Mandates = Cntx.UserMandateMask;
                ds = Cntx.GetDataSet(sql);
            } else {
                AlfaSql sql = new AlfaSql("Contract", vx.GetDataSetColumns(), vx.SortProps);
                if (!refPerson.IsEmpty) {
                    sql.Where = "ResponsibleUser" + " " + "Contains" + " '" + refPerson + "'";
                }
                sql.Mandates = Cntx.UserMandateMask;
                ds = Cntx.GetDataSet(sql);
            }
            // Column info comes from the view definition, and stereotype values are translated
            // before the set is handed to the view.
            vx.CreateDataSetInfo(ds, null);
            CommonUtil.TranslateStereotype(Cntx, ds);
            anObject.DataSet = ds;
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try {
            // Failures of the base creation are routed to the error state instead of propagating.
            base.OnCreateInstance(anObject, anInfo); 
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject,
            AlfaActionInfo anInfo, AlfaReference aSrcRef) {
        try {
            // Both branches require the source to exist and fill the new instance through
            // ContractManager before the base duplication runs. Any other action name does
            // nothing.
            switch (anInfo.Name) {
                case "CreateAsCopy" : {  
                        AlfaInstance src = Cntx.GetInstance(aSrcRef);
                        if (src == null) {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        }
                        
                        ContractManager mgr = new ContractManager(Cntx);
                        mgr.CreateContractAsCopy(src, anInfo.Instance, true, "");
                        
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);   
                        break;
                    }
                    
                case "CreateSuccessor" :
                case "CreateSuccessorSelected" : {
                        AlfaInstance src = Cntx.GetInstance(aSrcRef);
                        if (src == null) {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        }
                        
                        ContractManager mgr = new ContractManager(Cntx);
                        mgr.CreateSuccessorContract(src, anInfo.Instance);
                        
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    }
            }
            
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
    
    /// <summary>
    /// The body is empty, so the base delete handling is not run for this list.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public override void OnBeforeEdit(
            AlfaPresentationDataSet anObject, AlfaActionInfo anInfo) {
        // &MultiEdit needs a non-empty data set and stores it under MultiEditDataSet in the
        // globals for the edit that follows. Both &MultiEdit and &MultiEdit2 use a temporary
        // CntxDummy instance as the edit target, but only when there is no base reference. &Edit
        // and &EditSimple skip the base handling, and all other names go to it.
        try {
            switch (anInfo.Name) {
                case "&MultiEdit" : {
                    AlfaDataSet dsch = anObject.DataSet;
                    if (dsch == null || dsch.Count == 0) {
                        throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
                    }

                    if (anObject.BaseReference.IsEmpty) {
                        AlfaInstance iDummy = Cntx.CreateTmpInstance("CntxDummy");
                        anInfo.Instance = iDummy;
                    }
                    anObject.Globals["MultiEditDataSet"] = dsch;
                    break;
                }
                    
                case "&MultiEdit2" : {
                    if (!anObject.BaseReference.IsEmpty) {
                        break;
                    }
                    AlfaInstance iDummy = Cntx.CreateTmpInstance("CntxDummy");
                    anInfo.Instance = iDummy;	
                    break;
                }
                    
                case "&Edit" : {
                        break;
                    }
                
                case "&EditSimple" : {
                        break;
                    }
                    
                default: {
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                    }
            }
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try {
            // Each SetPropagation action inverts MyObjectsFlag on the context instance, so the
            // next OnGetData shows the button in the new check state.
            if (anInfo.Name == "SetPropagation") {
                bool bMyObjects = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", 
                    !bMyObjects);
                anObject.View.UpdateContextInstance();
            } else {
                base.OnExecuteAction(anObject, anInfo);
            }
        } catch (System.Exception e) {
            anObject.ErrorState.Set(e);
        }
    }
}
}
