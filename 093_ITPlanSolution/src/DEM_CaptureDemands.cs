/*
 * Lists the demands that the current authorization is responsible for, choosing the query by the
 * class of the Authorization reference on the context object. That reference may be a Person, a
 * user group or, with class id 0, a case where the current user's deputy demands are listed.
 * OnGetData also keeps a lazily created DemandManager to update the create button, and
 * OnBeforeEdit lets the two edit actions bypass the base handling.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_CaptureDemands : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first OnGetData call and reused by later calls.
        /// </summary>
        private DemandManager       demMngr;
        public DEM_CaptureDemands()
        {
            // Clipboard support from the base class is turned off for this view.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }
                demMngr.UpdateCreateButton(anObject, "");
                ReadDefinition(anObject);
                string show = vx.GetClassShowProps("Demand");
                // The fallback columns and sort order apply when the view definition gives none
                // for Demand.
                if (show == "")
                {
                    show = "ID,Name,Status,Priority,Classification,TargetDate";
                }
                string sort = vx.GetClassSortProps("Demand");
                if (sort == "")
                {
                    sort = "ID,Name,Status,Priority,TargetDate";
                }


                AlfaReference userRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
                // With no authorization reference, the method returns with the data set left null.
                if (userRef.IsEmpty)
                    return;
                AlfaDataSet ds = null;
                if (userRef.ClassId == Cntx.GetClassId("Person"))
                {
                    AlfaSql demSql = new AlfaSql("Demand", show, sort);
                    demSql.Where = "ResponsibleUser Contains '" + userRef + "'";
                    // Each demand query is limited by the current user's mandate mask.
                    demSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(demSql);
                }
                // A class id of 0 switches to the logged-in user and finds demands through Deputy
                // records whose Object is a Demand and whose Deputy contains that user. With no
                // such demand, the method returns with no data.
                if (userRef.ClassId == 0)
                {
                    // Get user representation.
                    userRef = Cntx.GetCurrentUser().Reference;
                    AlfaSql depSql = new AlfaSql("Deputy", "Object");
                    depSql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Demand") +
                               "' Deputy Contains '" + userRef + "')";
                    depSql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet depDs = Cntx.GetDataSet(depSql);
                    AlfaRefArray objIds = depDs.GetColumnRefArray("Object");
                    objIds.RemoveDuplications();
                    if (objIds.Count == 0)
                        return;
                    AlfaSelectSql demSsql = new AlfaSelectSql("Demand", objIds, show, sort);
                    ds = Cntx.GetDataSet(demSsql);
                }
                // This test runs against userRef after the deputy branch may have replaced it with
                // the current user's reference.
                if (userRef.ClassId == Cntx.GetClassId("UserGroup"))
                {
                    AlfaSql demSql = new AlfaSql("Demand", show, sort);
                    demSql.Where = "ResponsibleUserGroups Contains '" + userRef + "'";
                    demSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(demSql);
                }

                // Translate the Statuses
                CommonUtil.TranslateStereotype(Cntx, ds);
                vx.CreateDataSetInfo(ds, null);

                anObject.DataSet = ds;
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // Both edit actions skip the base class's pre-edit handling; any other action
                    // goes through it.
                    case "&Edit":
                    case "&EditSimple":
                        break;
                    default:
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }
    } // End of class DEM_CaptureDemands
} // End of namespace ITPlanSolution
