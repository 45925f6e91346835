/*
 * Lists the IT master plan maps of the plan in the context, filtered by the context's
 * "Authorization" reference. A Person sees maps where they are the ResponsibleUser, and a
 * UserGroup sees maps listing it in ResponsibleUserGroups. A reference with class id 0 means the
 * current user, who sees the maps of the plan on which they are a Deputy. OnGetData stores the
 * plan reference in planRef; OnCreateInstance, OnDuplicateInstance and OnGetSelector read that
 * field and raise a translated error while it is empty.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_CaptureMaps : ObjectRelationDataSet
    {
        private AlfaReference planRef = AlfaReference.Empty;

        public ITMPM_CaptureMaps()
        {
            // Turns off the clipboard flag inherited from the base.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set and planRef are cleared first, so an early return below leaves no
                // old list and no old plan for the create, duplicate and selector handlers.
                anObject.DataSet = null;
                planRef = AlfaReference.Empty;

                ReadDefinition(anObject);

                AlfaReference userRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");

                if (userRef.IsEmpty)
                    return;

                planRef = Cntx.GetRefValue(anObject.ContextReference, "ITMasterPlan");

                if (planRef.IsEmpty)
                    return;

                AlfaDataSet ds = null;

                // Each query joins its conditions with AND and applies the user's mandate mask.
                if (userRef.ClassId == Cntx.GetClassId("Person"))
                {
                    AlfaSql sql = new AlfaSql("ITMasterPlanMap", vx.GetDataSetColumns(), vx.SortProps);
                    sql.Where = "(AND ResponsibleUser Contains '" + userRef + "' ITMasterPlan CONTAINS '" + planRef + "')";
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);
                }

                if (userRef.ClassId == 0)
                {
                    // A class id of 0 is replaced by the current user's reference before the
                    // Deputy lookup.
                    userRef = Cntx.GetCurrentUser().Reference;

                    AlfaSql sql = new AlfaSql("Deputy", "Object");
                    sql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("ITMasterPlanMap") + "' Deputy Contains '" + userRef + "')";
                    sql.Mandates = Cntx.UserMandateMask;

                    ds = Cntx.GetDataSet(sql);
                    AlfaRefArray maps = ds.GetColumnRefArray("Object");
                    // A map can appear in several Deputy rows, so duplicate references are
                    // removed; with none left, the list stays empty.
                    maps.RemoveDuplications();

                    if (maps.Count == 0)
                        return;

                    sql = new AlfaSql("ITMasterPlanMap", vx.GetDataSetColumns(), vx.SortProps);
                    sql.Where = "ITMasterPlan CONTAINS '" + planRef + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);

                    // Keeps only the plan's maps that are in the deputy list. The loop runs
                    // backwards so that RemoveAt does not shift rows that have not been checked
                    // yet.
                    for (int i = ds.Count - 1; i >= 0; i--)
                    {
                        if (!maps.Contains(ds[i].Reference))
                            ds.Rows.RemoveAt(i);
                    }
                }

                if (userRef.ClassId == Cntx.GetClassId("UserGroup"))
                {
                    AlfaSql sql = new AlfaSql("ITMasterPlanMap", vx.GetDataSetColumns(), vx.SortProps);
                    sql.Where = "(AND ResponsibleUserGroups Contains '" + userRef + "' ITMasterPlan CONTAINS '" + planRef + "')";
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);
                }

                // Each branch replaces ds, so the last branch that matches decides the result.
                vx.CreateDataSetInfo(ds, null);
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (planRef.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("The master plan is not selected."));

                // Each newly created map is linked to the selected plan.
                Cntx.AddRelation(anInfo.Reference, "ITMasterPlan", planRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aFromRef)
        {
            try
            {
                if (planRef.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("The master plan is not selected."));

                AlfaInstance sourceMap = Cntx.ModelSource.GetActualInstance(aFromRef);
                if (sourceMap == null)
                    throw new AlfaSolutionException(SolTr.Translate("The source instance has not been found."));

                AlfaInstance targetMap = anInfo.Instance;
                AlfaReference targetMapRef = anInfo.Reference;

                // Copies the source map's content into the new instance first, and then links the
                // copy to the current plan.
                ITMasterPlanManager.CreateMapAsCopy(Cntx, sourceMap, targetMap);
                Cntx.AddRelation(targetMapRef, "ITMasterPlan", planRef);
                return;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Has an empty body and does not call the base handler.
            return;
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Has an empty body, so no edit preparation is done here.
            return;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (planRef.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("The master plan is not selected."));

                anInfo.SelectorInfo.MultiSelect = false;
                anInfo.SelectorInfo.Caption = "Select IT Master Map";
                // The selector offers single selection of maps that belong to the current plan.
                anInfo.SelectorInfo.AddClassSql("ITMasterPlanMap", "ITMasterPlan Contains '" + planRef + "'");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }

}
