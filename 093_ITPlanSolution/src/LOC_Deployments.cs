/*
 * Lists the Deployment records whose Locations relation contains the presentation's base object,
 * and adds or removes that relation when the user attaches or detaches a deployment. Each handler
 * catches its own exceptions and stores them in the presentation object's error state, so the UI
 * shows an error instead of the call failing.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Data;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class LOC_Deployments : AlfaCore.AlfaExecutable
    {
        public LOC_Deployments()
        {

        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that if the query throws, the view is left with no data rather
                // than the previous result.
                anObject.DataSet = null;

                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Deployment", "ID,Name,StartDate,EndDate,Status", "Name");

                // A null base reference becomes an empty string, and GetSqlString is applied
                // before the value is placed inside the quotes.
                sql.Where = "Locations ContainsOR '" + AlfaCore.AlfaSql.GetSqlString(anObject.BaseReference?.ToString() ?? "") + "'";

                AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

                ds.Info = new AlfaCore.AlfaDataSetInfo();

                // Column indexes 0 to 4 follow the order of the select list
                // ID,Name,StartDate,EndDate,Status; reordering that list without updating these
                // indexes would put the captions on the wrong columns.
                ds.Info.CreateColInfo(SolTr.Translate("ID"), 0, 10);
                ds.Info.CreateColInfo(SolTr.Translate("Deployment"), 1, 60);
                ds.Info.CreateColInfo(SolTr.Translate("Start Date"), 2, 10);
                ds.Info.CreateColInfo(SolTr.Translate("End Date"), 3, 10);
                ds.Info.CreateColInfo(SolTr.Translate("Status"), 4, 10);

                anObject.DataSet = ds;
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo, QuanoLix.AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Button.ClassName == "Deployment")
                {
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // The relation is written on the chosen deployment (anInfo.Reference), pointing
                // its Locations at the base location, which is the same relation the OnGetData
                // query filters on.
                Cntx.AddRelation(anInfo.Reference, "Locations", anObject.BaseReference);
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // Mirrors OnAddInstance, removing the same Locations link from the deployment to
                // the base location.
                Cntx.RemoveRelation(anInfo.Reference, "Locations", anObject.BaseReference);
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }
    }
}
