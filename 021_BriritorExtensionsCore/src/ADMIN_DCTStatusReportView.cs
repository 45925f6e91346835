/*
 * Builds a tree report of data capture templates and their status records, and lets the user
 * download a status report as an Excel file. When presentation data is requested, the report
 * definition is read from the root control's XML in the view definition. The query's result rows
 * are then resolved to templates and status records, whichever of three classes the rows belong
 * to. Rows are nested as template class, then stereotype, then template, then status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ITPlanSolution;
using AlfaCore;
using QuanoLix;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.DCT;

namespace Briritor.Extensions.Core
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_DCTStatusReportView : CustomReport_ViewHandler {
        

        
        /// <summary>
        /// Overwritten on every GetReportData call with the definition read from the current view,
        /// so it only reflects the most recent request.
        /// </summary>
        DCTStatusViewReportDef reportDef;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView) {
            base.OnEnterView(aView);

        }
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject) {
            AlfaDataSet ds = GetReportData(anObject);
            // A null data set means the query rows were of an unrecognised class; the control then
            // keeps whatever data set it already had.
            if (ds == null) { return; }
            anObject.DataSet = ds;
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only the "ImportStatus" action is handled; the base handler is not called, so any
            // other action name does nothing here.
            if (anInfo.Name == "ImportStatus")
            {
                anInfo.ResultFile = DCTUtility.DownloadStatusReportExcel(Cntx, anInfo.Reference);
                anInfo.NextOperation = ButtonOperation.DownloadResultFile;
            }
           
        }

        private DCTStatusViewReportDef ReadReportDef(AlfaViewDef aViewDef) {
            // A null view definition gives null, but a missing root control or empty XML gives a
            // default-constructed definition instead.
            if (aViewDef == null) return null;
            AlfaControlDef rootCtrlDef = CommonUtils.GetRootControlDef(aViewDef.Controls);
            DCTStatusViewReportDef reportDef = new DCTStatusViewReportDef();
            if (rootCtrlDef != null && !string.IsNullOrEmpty(rootCtrlDef.XmlDef)) {
                reportDef = XmlHelper.XmlDeserialize<DCTStatusViewReportDef>(rootCtrlDef.XmlDef);
            }
            return reportDef;
        }

        private AlfaDataSet GetReportData(AlfaPresentationObject anObject) {
            AlfaDataSet resultDS = DataSetManager.CreateDCTPresentationDataSet(this.Cntx);

            // The definition and base artifact reference are re-read on each call, so query text
            // and context changes in the view take effect on the next refresh.
            reportDef = ReadReportDef(anObject.View.ViewDef);
            artifactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
            AlfaDataSet queryResult = CommonUtils.GetReportDataSet(this.wj
                , anObject
                , reportDef.Query
                , true
                , artifactRef
                , AlfaReference.Empty
                , this.Cntx);
            // A null query result or an empty reference list below yields the empty, shaped
            // data set.
            if (queryResult == null) { return resultDS; }

            AlfaRefArray references = queryResult.GetRowsReferences();
            if (references.Count == 0) { return resultDS; }
            
            List<string> lsDCT = new List<string>();
            List<string> lsRDCT = new List<string>();
            AlfaClass dctClass = Cntx.FindClassByName("ALFA_DATACAPTURETEMPLATE");
            AlfaClass runTimeDCTClass = Cntx.FindClassByName("ALFA_RUNTIME_DCT");
            AlfaClass statusClass = Cntx.FindClassByName("ALFA_DCT_STATUS");
            List<DataCaptureTemplate> dcts = new List<DataCaptureTemplate>();
            DCTStatusArray allStatus = new DCTStatusArray();
            // Only the first reference's class decides the branch, and every other reference is
            // treated as belonging to that same class.
            if (references[0].ClassId == dctClass.Id)
            {
                dcts = DBQuery.GetDCT(Cntx, references, false);
                allStatus = DBQuery.GetDCTStatusByDCT(Cntx, references);
            }
            else if (references[0].ClassId == runTimeDCTClass.Id)
            {
                // Each runtime instance contributes its own reference string and the reference
                // string of the template it points to, so both lists are filled pairwise.
                foreach(AlfaReference rdctRef in references)
                {
                    lsRDCT.Add(rdctRef.ToString());
                    lsDCT.Add(Cntx.GetRefValue(rdctRef, "DataCaptureTemplate").ToString());
                }
                // All templates are loaded and then cut down to the ones the runtime instances
                // point to; statuses are likewise kept only for the listed runtime instances.
                dcts = DBQuery.GetDCT(Cntx, true);
                dcts.RemoveAll(s => !lsDCT.Contains(s.RefStr));
                allStatus = DBQuery.GetDCTStatusByDCT(Cntx, references);
                allStatus.RemoveAll(s => !lsRDCT.Contains(s.RUNTIME_DCT_RefStr));
            }
            else if (references[0].ClassId == statusClass.Id)
            {
                // Status references are loaded first, and the templates they point to are then
                // fetched from each status's DCT reference.
                allStatus = DBQuery.GetDCTStatus(Cntx, references);
                AlfaRefArray dctRefs = new AlfaRefArray();
                dctRefs.AddRange(allStatus.Select(s => s.DCT).ToList());
                dcts = DBQuery.GetDCT(Cntx, dctRefs, false);
            }
            else
            {

                // Returning null rather than the empty data set tells OnGetPresentationData to
                // leave the control's data untouched.
                return null;
            }
            // Each distinct class gets one top-level row. For example, three templates of class A
            // with stereotypes X, X and Y give one A row, two stereotype rows, and two and one
            // template rows under them.
            foreach (string dctClassName in dcts.Select(s => s.Class).Distinct().ToList())
            {
                

                AlfaDataSetRow dctClassRow = resultDS.AddEmptyRow();
                // Values are written at fixed columns per level: 0 for class, 2 for stereotype, 3
                // and 4 for template name and async flag, and 5 to 8 for status data.
                dctClassRow.Values[0].Set(dctClassName);
                

                List<DataCaptureTemplate> templates = dcts.Where(s => s.Class.Equals(dctClassName)).ToList();
                foreach (string tempType in templates.Select(s => s.Stereotype).Distinct().ToList())
                {
                    AlfaDataSetRow tempTypeRow = dctClassRow.CreateSubRow();
                    tempTypeRow.Values[2].Set(tempType);

                    foreach (DataCaptureTemplate dct in templates.Where(s => s.Stereotype.Equals(tempType)).ToList())
                    {
                        AlfaDataSetRow templateRow = tempTypeRow.CreateSubRow();
                        templateRow.Values[3].Set(dct.Name);
                        templateRow.Values[4].Set(dct.Async);
                        templateRow.Reference = new AlfaReference(dct.RefStr);
                        // The Category string marks a row as a template or a status row, since
                        // both kinds of row carry a reference.
                        templateRow.Category = "Template";

                        List<DCTStatus> status = allStatus.Where(s => s.DCTRefStr.Equals(dct.RefStr))?.ToList();
                        if (status != null)
                        {
                            // Statuses under a template are listed newest first by creation date.
                            status = status.OrderByDescending(s => s.CREATION_DATE).ToList();
                            foreach (DCTStatus dctS in status)
                            {
                                AlfaDataSetRow statusRow = templateRow.CreateSubRow();
                                statusRow.Values[5].Set(dctS.CREATION_DATE);
                                statusRow.Values[6].Set(dctS.TOTAL_RECORDS);
                                statusRow.Values[7].Set(dctS.UPLOADED_RECORDS);
                                statusRow.Values[8].Set(dctS.DISCARDED_RECORDS);
                                statusRow.Reference = dctS.Reference;
                                statusRow.Category = "Status";
                            }

                        }
                    }
                }
            }
            return resultDS;
        }
    }
}
