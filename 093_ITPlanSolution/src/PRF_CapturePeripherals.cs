/*
 * Builds the peripherals list for a capture view, choosing rows by the class of the
 * "Authorization" reference on the context instance. A Person reference selects peripherals whose
 * ResponsibleUser contains it. A reference with class id 0 switches to the current user and lists
 * the peripherals for which that user is recorded as Deputy. A UserGroup reference selects
 * peripherals through ResponsibleUserGroups. Every query carries the user's mandate mask.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRF_CapturePeripherals : PRF_UserPeripherals
    {
        public PRF_CapturePeripherals()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The dataset is cleared first, so an early return or an exception leaves the view
                // empty rather than showing an earlier result.
                anObject.DataSet = null;
                ReadDefinition(anObject);
                AlfaDataSet oDS = null;
                AlfaReference oUserRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
                // With no authorization reference set, nothing is queried and the view stays
                // empty.
                if (oUserRef.IsEmpty)
                {
                    return;
                }
                if (oUserRef.ClassId == Cntx.GetClassId("Person"))
                {
                    AlfaSql oSql = new AlfaSql("Peripheral", vx.GetDataSetColumns(), vx.SortProps);
                    oSql.Where = "ResponsibleUser Contains '" + oUserRef + "'";
                    oSql.Mandates = Cntx.UserMandateMask;
                    oDS = Cntx.GetDataSet(oSql);
                }
                if (oUserRef.ClassId == 0)
                {
                    oUserRef = Cntx.GetCurrentUser().Reference;
                    AlfaSql oSql = new AlfaSql("Deputy", "Object");
                    oSql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Peripheral") + "' Deputy Contains '" + oUserRef + "')";
                    oDS = Cntx.GetDataSet(oSql);
                    // One peripheral can appear in several Deputy rows, so duplicates are removed
                    // before the peripherals are loaded by reference. An empty list ends the call
                    // with an empty view.
                    AlfaRefArray oObjectList = oDS.GetColumnRefArray("Object");
                    oObjectList.RemoveDuplications();
                    if (oObjectList.Count == 0)
                    {
                        return;
                    }
                    AlfaSelectSql oSelectSql = new AlfaSelectSql("Peripheral", oObjectList, vx.GetDataSetColumns(), vx.SortProps);
                    oSelectSql.Mandates = Cntx.UserMandateMask;
                    oDS = Cntx.GetDataSet(oSelectSql);
                }
                if (oUserRef.ClassId == Cntx.GetClassId("UserGroup"))
                {
                    AlfaSql oSql = new AlfaSql("Peripheral", vx.GetDataSetColumns(), vx.SortProps);
                    oSql.Where = "ResponsibleUserGroups Contains '" + oUserRef.ToString() + "'";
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
    }
}
