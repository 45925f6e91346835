/*
 * Lists the services provided by the base object and marks each with "x" when at least one
 * indicator without an aspect exists for it. It then attaches the table with "Business Service"
 * and "Evaluated" column headers and the first row selected.
 */
using System;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BServicesEvaluationDataSet : AlfaExecutable
    {
        public BServicesEvaluationDataSet()
            : base()
        {
        }

        /// <summary>
        /// Trybuluje ekran usług biznesowych - każda na osobnej zakładce.
        /// </summary>
        /// <param name="anObject">Utworzony ekran który realizuje zakładki.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // business service'y dostarczane przez target
                AlfaDataSet ds = BusinessServiceManager.GetObjectProvidedServices(Cntx,
                    anObject.BaseReference);
                ds.AddColumn("Evaluated", AlfaValueType.String, false);
                // Runs one indicator query per service, so the cost grows with the number of
                // services.
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaSql sql = new AlfaSql("Indicator", "");
                    sql.Where = "(AND Aspect IS NULL Object Contains '" + ds[i].Reference + "')";
                    // Any matching indicator counts; rows without one keep an empty "Evaluated"
                    // cell.
                    if (Cntx.GetDataSet(sql).Count > 0)
                    {
                        ds[i].Values[ds.GetColIndex("Evaluated")].Set("x");
                    }
                }
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Business Service"), ds.GetColIndex("Name"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Evaluated"), ds.GetColIndex("Evaluated"), 10);
                // Selects the first row.
                ds.Select(0, true);
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
