/*
 * Lists ICT objects for the Authorization reference on the context object, choosing the query by
 * that reference's class. A Person sees the ICT objects where it is ResponsibleUser, and a
 * UserGroup sees those where it is among ResponsibleUserGroups. A reference with class id 0 is
 * replaced by the current user, who sees the ICT objects where it appears as Deputy. The inherited
 * ReadDefinition runs before the columns and sort properties are taken from vx, and each query is
 * limited by the user's mandate mask.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Syncfusion.XlsIO;
using FlexCel.Core;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_CaptureICTObjects : ICTO_UserICTObjects
    {
        public ICTO_CaptureICTObjects()
        {
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The Technopedia button check runs only on the first call for this handler
                // instance.
                if (!bInitialized)
                {
                    this.bInitialized = true;
                    VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
                }
                anObject.DataSet = null;
                this.ReadDefinition(anObject);
                AlfaReference currentUserRef;
                currentUserRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
                // With no authorization, the view keeps the null data set assigned just above.
                if (currentUserRef.IsEmpty)
                {
                    return;
                }
                AlfaDataSet ds = null;
                if (currentUserRef.ClassId == Cntx.GetClassId("Person"))
                {
                    AlfaSql sql = new AlfaSql("ICTObject", vx.GetDataSetColumns(), vx.SortProps);
                    sql.Where = "ResponsibleUser Contains '" + currentUserRef + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);
                }
                if (currentUserRef.ClassId == 0)
                {
                    currentUserRef = Cntx.GetCurrentUser().Reference;
                    AlfaSql s1 = new AlfaSql("Deputy", "Object");
                    s1.Where = "(AND Object TypeOf '" + Cntx.GetClassId("ICTObject") + "' Deputy Contains '" + currentUserRef + "')";
                    s1.Mandates = this.Cntx.UserMandateMask;
                    ds = this.Cntx.GetDataSet(s1);
                    // Several Deputy rows can point at the same object, so duplicates are removed
                    // and each ICT object is selected once. If none remain, the method returns
                    // with no data set.
                    AlfaRefArray refs = ds.GetColumnRefArray("Object");
                    refs.RemoveDuplications();
                    if (refs.Count == 0)
                    {
                        return;
                    }
                    AlfaSelectSql sql = new AlfaSelectSql("ICTObject", refs, vx.GetDataSetColumns(), vx.SortProps);
                    ds = this.Cntx.GetDataSet(sql);
                }
                if (currentUserRef.ClassId == Cntx.GetClassId("UserGroup"))
                {
                    AlfaSql sql3 = new AlfaSql("ICTObject", vx.GetDataSetColumns(), vx.SortProps);
                    sql3.Where = "ResponsibleUserGroups Contains '" + currentUserRef + "'";
                    sql3.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql3);
                }
                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
                vx.CreateDataSetInfo(ds);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
