/*
 * Builds a report for one service contract template, with one row for each organizational unit
 * that holds active contracts using that template. Each unit's row gets the summed usage and the
 * summed total price of its contracts. Prices come from ServiceContractManager.GetTotalPrice, with
 * no template discount and the year after the current one as the start year.
 * ServiceContractManager.AddTotalSumRow then appends a closing sum row. Any exception goes into
 * the presentation object's error state instead of propagating.
 */
using System;
using QuanoLix;
using ITPlanSolution;

using AlfaCore;

namespace ITPlanSolution {
    [AlfaClass("PresentationObjectHandler")]
    public class SCONT_ServiceChargeReport : AlfaExecutable {
    #region Public Methods
        public SCONT_ServiceChargeReport() {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(PrideRen.AlfaPresentationDataSet anObject) { try {
            string sCurrency = Cntx.CustomUnitManager.MonetaryUnit;
            int nStartYear = DateTime.Today.Year + 1;

            AlfaSql scSql = new AlfaSql("ServiceContract", "Template,OrgaUnit,StartDate,Usage,FirstTimeUsage", "");
            scSql.Where = "(AND Template CONTAINS " + anObject.BaseReference.ToSqlString() + " Active = 1)";
            AlfaDataSet scDS = Cntx.GetDataSet(scSql);
            // The template row supplies the price columns that GetTotalPrice reads, so without it
            // no price can be computed and the report fails with an error.
            AlfaDataSet tmplDS = Cntx.GetDataSet(anObject.BaseReference, "Name,BasePrice,UsagePrice,OneTimeFee", "");
            if (tmplDS.Count == 0) {
                throw new AlfaSolutionException(SolTr.Translate("The template object has not been found."));
            }
            int nTemplateDiscount = 0;

            AlfaRefArray orgRefs = scDS.GetColumnRefArray("OrgaUnit");
            // Duplicates are removed so that several contracts of one unit give a single output
            // row.
            orgRefs.RemoveDuplications();
            AlfaDataSet orgDS = Cntx.GetDataSet(orgRefs, "Name", "Name");
            AlfaDataSet outDS = Cntx.CreateDataSet("", "");
            outDS.AddColumn("OrgaUnit", AlfaValueType.Reference, false);
            outDS.AddColumn("Usage", AlfaValueType.Integer, false);
            outDS.AddColumn("TotalPrice", AlfaValueType.Real, false);

            for (int i = 0; i < orgDS.Count; i++) {
                AlfaReference orgaUnitRef = orgDS[i].Reference;
                AlfaDataSetRowArray rows = scDS.FindRowsByValue("OrgaUnit", orgaUnitRef);

                int totalUsage = 0;
                double fTotalPrice = 0;
                for (int j = 0; j < rows.Count; j++) {
                    int index = scDS.Rows.IndexOfObject(rows[j]);
                    if (index != -1) {
                        int nR = scDS.GetInt(index, "Usage");
                        // A missing usage, read as int.MinValue, or a negative usage counts as
                        // zero. For example, usages 3, missing and -2 give a total of 3.
                        if (nR == int.MinValue || nR < 0) {
                            nR = 0;
                        }
                        int usage = 0;
                        usage = nR;
                        double totalPrice = ServiceContractManager.GetTotalPrice(scDS, index, tmplDS, nTemplateDiscount, nStartYear);
                        // double.MinValue marks a contract that could not be priced. It is left
                        // out of the price sum, but its usage still counts.
                        if (totalPrice != double.MinValue) {
                            fTotalPrice += totalPrice;
                        }
                        totalUsage += usage;
                    }
                }
                AlfaDataSetRow resRow = outDS.AddEmptyRow(orgaUnitRef);
                string orgaUnit = orgDS.GetString(i, "Name");
                // The OrgaUnit column is filled with the unit's name, while the row itself carries
                // the unit reference given to AddEmptyRow.
                resRow[outDS.Columns.IndexOf("OrgaUnit")].Set(orgaUnit);
                resRow[outDS.Columns.IndexOf("Usage")].Set(totalUsage);
                resRow[outDS.Columns.IndexOf("TotalPrice")].Set(fTotalPrice);
            }

            string sTotalPrice = SolTr.Translate("Total Price") + " (" + sCurrency + ")";
            outDS.Info = new AlfaDataSetInfo();
            outDS.Info.CreateColInfo(SolTr.Translate("Organization"), 0, 70);
            outDS.Info.CreateColInfo(SolTr.Translate("Usage"), 1, 8);
            outDS.Info.CreateColInfo(sTotalPrice, 2, 20);

            ServiceContractManager.AddTotalSumRow(outDS);

            ((PrideRen.PageableDataSetBasedPO)anObject).DataSet = outDS;
        } catch (Exception ex) { ((PrideRen.AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error); } }

    #endregion
    }
}
