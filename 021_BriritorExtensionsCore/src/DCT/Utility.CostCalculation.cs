/*
 * Loads the source rows for a runtime data-capture template and narrows them to budget rows,
 * prefills a row's project cells, and, in an editor handler, turns combo-box choices into saved
 * filter-type values. GetBudgetReportDataWithParam picks the sample or the class filter settings
 * and loads rows from a report or from a query chosen by ProjectCostType. It then passes those
 * rows to a filter chosen by Stereotype. DCTArtifactEditorHandler works on the view's base
 * reference through Cntx, writing the same "All" and "Report" filter-type values the utility
 * switches on. It also shows or hides the action bar for report parameters and sets the Include
 * and Mandatory columns.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using FenmeTo;
using ITPlanSolution;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
        #region For Runtime DCT - Sprint10 #59666

        #region Cost Calculation

        /// <summary>
        /// Get and initialize the budget items based on provided query in dct
        /// </summary>
        private static AlfaDataSet GetBudgetReportDataWithParam(IAlfaContext aCntx, RuntimeDataCaptureTemplate rtTemplate, bool sample = false)
        {
            // rs stays null when the chosen filter type is neither "Report" nor "All", for example
            // after a None choice cleared it, and the method then returns null.
            AlfaDataSet rs = null;
            if (sample)
            {

                switch (rtTemplate.SampleFilterType)
                {
                    case "Report":
                        // The sample path reports on SampleRecord alone, while the class path
                        // below passes the whole template.
                        rs = GetReportDataSetWithParam(aCntx, rtTemplate.SampleRecord, (string)null, 60000);
                        break;
                    case "All":
                        // An unknown or empty ProjectCostType falls back to the same owner and
                        // monetary-type query as CostAccrual.
                        switch (rtTemplate.ProjectCostType)
                        {
                            case "BusinessCase": rs = DCTDBQuery.GetProjectsToCaptureCost(aCntx); break;
                            case "CostAccrual": rs = DCTDBQuery.GetBudgetOwnerANDMonetaryType(aCntx); break;
                            case "CashoutPlanning": rs = DCTDBQuery.GetCashOutOwnerANDMonetaryType(aCntx); break;
                            default: rs = DCTDBQuery.GetBudgetOwnerANDMonetaryType(aCntx); break;
                        }

                        break;
                }
            }
            else
            {
                switch (rtTemplate.ClassFilterType)
                {
                    case "Report":
                        rs = GetReportDataSetWithParam(aCntx, rtTemplate);
                        break;
                    case "All":
                        switch (rtTemplate.ProjectCostType)
                        {
                            case "BusinessCase": rs = DCTDBQuery.GetProjectsToCaptureCost(aCntx); break;
                            case "CostAccrual": rs = DCTDBQuery.GetBudgetOwnerANDMonetaryType(aCntx); break;
                            case "CashoutPlanning": rs = DCTDBQuery.GetCashOutOwnerANDMonetaryType(aCntx); break;
                            default: rs = DCTDBQuery.GetBudgetOwnerANDMonetaryType(aCntx); break;
                        }

                        break;
                }
            }
            // Even when rows were loaded, a Stereotype other than Cost or ProjectCost gives null.
            if (rs != null)
            {
                switch (rtTemplate.Stereotype)
                {
                    // Cost filters only with the template's DCTARGS.Budget, while ProjectCost
                    // receives the whole template.
                    case "Cost":
                        /* For calculation and previous/distribution fields*/
                        return GetBudgetByFilter(aCntx, rs, rtTemplate.DCTARGS.Budget);
                    case "ProjectCost":
                        /* For calculation and previous/distribution fields */
                        return GetProjectBudgetByFilter(aCntx, rs, rtTemplate);

                }
            }
            return null;
        }
        #endregion


        #region Common Utilities
        /// <summary>
        /// Modify the prefilled project property of cost calculation 
        /// </summary>
        private static void PreFillProjectProperty(AlfaDataSetRow oARow, AlfaDataSet dsReport, AlfaReference projReport)
        {
            // The cell infos of columns 7 and 9 are dropped before the row is rewritten; the info
            // of column 8 is kept and reused below.
            oARow.RemoveCellInfo(7);
            oARow.RemoveCellInfo(9);
            oARow.Values[7].Set("Report");
            AlfaDataSetCellInfo alfaDataSetCellInfo = oARow.GetCellInfo(8);
            // Builds a one-row range: an empty copy of the report gets only the row matching
            // projReport, so column 8 offers just that project.
            AlfaDataSet alfaDataSetNew = dsReport.CreateEmptyCopy(true);
            AlfaDataSetRow alfaDataSetRow = dsReport.Rows.FindRowByReference(projReport);
            alfaDataSetNew.Rows.Add(alfaDataSetRow);
            alfaDataSetCellInfo.Range = alfaDataSetNew;
            alfaDataSetCellInfo.Range.Select(projReport, true);
            // The value is set after the range is replaced, so it lies inside the new one-row
            // range.
            oARow.Values[8].Set(projReport);
        }
        #endregion
        #endregion
    }
    #region Sprint 6 #54208
    #region Custom QE Query
    [AlfaClass("EditorHandler")]
    public class DCTArtifactEditorHandler : ArtifactEditorHandler
    {
        public Extensions.Helpers.ExReportArray dctReportArray;

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Base handling runs first, then the combo choices are stored on the view's base
            // reference.
            base.OnExitView(aView, bRes);
            // A blank selection leaves the stored ClassFilterType and ClassFilter unchanged.
            string selectedClassValue = Extensions.Helpers.AlfaDataSetExtensions.GetSelectedValue(aView.GetControlDataSet("cbClassFilter"), 0, false);
            if (!string.IsNullOrWhiteSpace(selectedClassValue))
            {
                // All and None both clear ClassFilter; All saves the type "All", None removes the
                // type, and any other choice saves "Report" without writing ClassFilter here.
                if (selectedClassValue.Equals(CustomReport.All))
                {
                    Cntx.PutValue(aView.BaseReference, "ClassFilterType", "All");//For Saving
                    Cntx.ClearValue(aView.BaseReference, "ClassFilter");
                }
                else if (selectedClassValue.Equals(CustomReport.None))
                {
                    Cntx.ClearValue(aView.BaseReference, "ClassFilterType");//For Saving
                    Cntx.ClearValue(aView.BaseReference, "ClassFilter");
                }
                else
                {
                    Cntx.PutValue(aView.BaseReference, "ClassFilterType", "Report");//For Saving
                }
            }

            // The sample combo follows the same three cases, using SampleFilterType and
            // SampleRecord.
            string selectedSampleValue = Extensions.Helpers.AlfaDataSetExtensions.GetSelectedValue(aView.GetControlDataSet("cbSampleRecord"), 0, false);
            if (!string.IsNullOrWhiteSpace(selectedSampleValue))
            {
                if (selectedSampleValue.Equals(CustomReport.All))
                {
                    Cntx.PutValue(aView.BaseReference, "SampleFilterType", "All");//For Saving
                    Cntx.ClearValue(aView.BaseReference, "SampleRecord");

                }
                else if (selectedSampleValue.Equals(CustomReport.None))
                {
                    Cntx.ClearValue(aView.BaseReference, "SampleFilterType");//For Saving
                    Cntx.ClearValue(aView.BaseReference, "SampleRecord");

                }
                else
                {
                    Cntx.PutValue(aView.BaseReference, "SampleFilterType", "Report");//For Saving
                }
            }
        }

        /// <summary>
        /// Display the Report parameter in case the selected Filter is Report
        /// </summary>
        #region Sprint 18 #60243,66302
        public void DisplayReportParameter(IAlfaView aView)
        {
            AlfaReference reportRef = Cntx.GetRefValue(aView.BaseReference, "ClassFilter");

            // With no report chosen, the action bar is hidden.
            if (AlfaReference.IsNullOrEmpty(reportRef))
            {
                ((AlfaControl)aView.FindControl("poCtrlActionBar")).Visible = false;
                return;
            }
            AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(reportRef);
            // A reference that resolves to no report returns without touching the bar, so it keeps
            // its earlier visibility.
            if (report == null)
            {
                return;
            }
            // The bar is shown only when the report has at least one query parameter.
            if (report.GetQueryParamerterInfos(Cntx.ModelSource).Count > 0)
            {
                ((AlfaControl)aView.FindControl("poCtrlActionBar")).Visible = true;
                return;
            }
            else
            {
                ((AlfaControl)aView.FindControl("poCtrlActionBar")).Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// Include all the DCT
        /// </summary>
        public void UpdateIncludeAll(AlfaDataSet ds)
        {
            // A null dataset is ignored; otherwise the Include column is set to true, and
            // Mandatory is left as it is.
            ds?.SetColumnValue("Include", true);
        }

        /// <summary>
        /// Exclude all the DCT
        /// </summary>
        public void UpdateExcludeAll(AlfaDataSet ds)
        {
            // Excluding also clears Mandatory, so no row stays mandatory while excluded.
            ds?.SetColumnValue("Include", false);
            ds?.SetColumnValue("Mandatory", false);
        }
        #endregion
    }
    #endregion
}
