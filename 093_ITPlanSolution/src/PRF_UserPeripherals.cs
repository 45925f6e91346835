/*
 * Default handler for peripheral relation lists. OnGetData lists peripherals for a UserGroup base
 * object, matched through ResponsibleUserGroups, or for the person known to the rights manager,
 * matched through ResponsibleUser. When there is no such person, the query has no Where clause and
 * lists every peripheral within the user's mandates. The "MyObjectsFlag" boolean on the context
 * instance is mirrored into the "SetPropagation" button and toggled by the action of the same
 * name. The create and delete hooks wrap the base behaviour so that failures land in ErrorState,
 * and PRF_CapturePeripherals replaces OnGetData.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRF_UserPeripherals : ObjectRelationDataSet
    {
        public PRF_UserPeripherals()
        {
            // Clipboard use is switched off for this list and for subclasses that use this
            // constructor, such as PRF_CapturePeripherals.
            bAllowClipboard = false;
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                ReadDefinition(anObject);
                AlfaReference oPersonRef = AlfaReference.Empty;
                // RightsManager may be null. The person reference then stays empty and the query
                // below gets no Where clause.
                if (Cntx.RightsManager != null)
                {
                    oPersonRef = Cntx.RightsManager.PersonRef;
                }
                // Reading the flag on every load keeps the button's checked state in step with the
                // context after SetPropagation has toggled it.
                bool bMyObjectsFilter = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                AlfaButton oButton = anObject.FindButtonByName("SetPropagation");
                if (oButton != null)
                {
                    oButton.Checked = bMyObjectsFilter;
                }
                AlfaDataSet oDS = null;
                if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
                {
                    AlfaSql oSql = new AlfaSql("Peripheral", vx.GetDataSetColumns(), vx.SortProps);
                    // The base object is a user group, so peripherals are matched through their
                    // ResponsibleUserGroups by the group's reference, quoted as text.
                    oSql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference?.ToString() + "'";
                    oSql.Mandates = Cntx.UserMandateMask;
                    oDS = Cntx.GetDataSet(oSql);
                }
                else
                {
                    AlfaSql oSql = new AlfaSql("Peripheral", vx.GetDataSetColumns(), vx.SortProps);
                    if (!oPersonRef.IsEmpty)
                    {
                        oSql.Where = "ResponsibleUser Contains '" + oPersonRef + "'";
                    }
                    oSql.Mandates = Cntx.UserMandateMask;
                    oDS = Cntx.GetDataSet(oSql);
                }
                vx.CreateDataSetInfo(oDS, null);
                anObject.DataSet = oDS;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // "&MultiEdit" needs at least one row. The whole current dataset is stored in
                    // Globals under "MultiEditDataSet" for the multi-edit step. When the list has
                    // no base object, a temporary "CntxDummy" instance is given to the action as
                    // its instance.
                    case "&MultiEdit":
                        AlfaDataSet ds = anObject.DataSet;
                        if (ds == null || ds.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
                        }
                        // in the case of on-the-fly creation of the collection, create dummy collection instance
                        if (anObject.BaseReference.IsEmpty)
                        {
                            AlfaInstance oGatekeeper = Cntx.CreateTmpInstance("CntxDummy");
                            anInfo.Instance = oGatekeeper;
                        }
                        // store the dataset for multi editing purposes 
                        anObject.Globals["MultiEditDataSet"] = ds;
                        break;
                    // "&MultiEdit2" only supplies the temporary instance when there is no base
                    // object. Unlike "&MultiEdit", it neither checks nor stores the dataset.
                    case "&MultiEdit2":
                        if (anObject.BaseReference.IsEmpty)
                        {
                            AlfaInstance oGatekeeper = Cntx.CreateTmpInstance("CntxDummy");
                            anInfo.Instance = oGatekeeper;
                        }
                        break;
                    // "&Edit" and "&EditSimple" return without calling the base handler, so its
                    // default pre-edit behaviour is skipped for them.
                    case "&Edit":
                        break;
                    case "&EditSimple":
                        break;
                    default:
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShiftTime":
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                        break;
                    // Inverts "MyObjectsFlag" on the context instance and asks the view to refresh
                    // from the context. For example, false becomes true, and the next OnGetData
                    // shows the button as checked.
                    case "SetPropagation":
                        bool bMyObjectsFilter = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                        Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !bMyObjectsFilter);
                        anObject.View.UpdateContextInstance();
                        break;
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
