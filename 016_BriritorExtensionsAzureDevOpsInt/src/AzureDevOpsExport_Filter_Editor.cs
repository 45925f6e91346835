/*
 * Drives an editor view that maps a report onto the parameters and request body of a REST
 * operation taken from an OpenAPI document, and stores the result on an export resource in a
 * shared API context. Initialize takes that context from the view's Globals, or publishes its own
 * there, and seeds response mappings from whichever export entry is flagged as selected. The
 * control-data handlers fill dropdowns and preselect that entry's saved values. The presentation
 * handlers build dsPath (non-body parameters) and dsBody (a tree for the request body) once, then
 * merge both into dsAll, reapplying the saved report columns on every call. OnExitView reads these
 * data sets back into a ReportMapping and flattens the body tree with GetContentMapping, while
 * OnExecute records the chosen resource, operation and report in the shared ResMapData before a
 * response mapping is edited or deleted.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIIntegration;
using ITPlanSolution;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    /// <summary>
    /// The handler keeps data sets in fields between event calls, so a data set built once is
    /// reused by later calls instead of being rebuilt; each public method is bound to a view event
    /// through its AlfaMethod attribute.
    /// </summary>
    public class AzureDevOpsExport_Filter_Editor : ArtifactEditorHandler
    {
        #region Variables
        /// <summary>
        /// Shared session context holding the OpenAPI document, the response-process XML and the
        /// execution info with its resource lists; Initialize reads it from or writes it to the
        /// view's Globals, and OnExecute hands it on.
        /// </summary>
        private APICntx APICntx;
        /// <summary>
        /// Rows pairing non-body operation parameters with report columns; built by FillDataSet or
        /// OnGetFilterParamsDataSet and read back in OnExitView.
        /// </summary>
        private AlfaDataSet dsPath;
        /// <summary>
        /// Tree of request-body schema rows; OnExitView and ReFillDataSet use only its first row as
        /// the root.
        /// </summary>
        private AlfaDataSet dsBody;
        /// <summary>
        /// Presentation data set holding the dsPath rows followed by the dsBody rows; it is created
        /// once and refilled on each OnGetMappingDataSet call.
        /// </summary>
        private AlfaDataSet dsAll;
        /// <summary>
        /// Resource-name list, built on the first GetResources call and reused afterwards.
        /// </summary>
        private AlfaDataSet dsResource;
        private AlfaDataSet dsInputType;
        /// <summary>
        /// Report list, loaded on the first successful GetReports call and also passed to the body
        /// data set builder in FillDataSet.
        /// </summary>
        private AlfaDataSet dsReports;
        /// <summary>
        /// Response-mapping list for its grid, rebuilt from data on every OnResponseMappingDataSet
        /// call.
        /// </summary>
        private AlfaDataSet PO_ResMappings;
        /// <summary>
        /// Response mappings keyed by operation id, plus the current resource, operation, report
        /// and class; Initialize exposes it as APICntx.Temp and OnAfterEdit empties it.
        /// </summary>
        ResMapData data = new ResMapData();
        #endregion

        #region Request Mappings
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Initialize has to run before any other handler, because they all dereference APICntx
            // without a null check.
            base.OnEnterView(aView);
            Initialize(aView.Activator);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // When no resource is chosen, nothing is written and any existing export entry stays
            // as it was.
            string selectedResorce = aView.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResorce))
            {
                return;
            }

            // The GET operation of the chosen resource supplies the OperationId stored on the
            // export entry and later used as the key into data.ResMappings.
            OpenApiOperation op = RestApiUtilityManager.GetOperationByMethod(APICntx.OAS, selectedResorce, RestMethod.GET);
            // The mapping type is fixed to Report regardless of the cbInputType control, so the
            // Report branch below is the one that fills the entry.
            APIInputMappingType input = APIInputMappingType.Report;

            // Entries are matched by exact, case-sensitive name; when none matches, a new one is
            // appended, so repeated exits for the same resource update a single entry.
            APIExportResource selected = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(s => s.Name.Equals(selectedResorce));
            if (selected == null)
            {
                selected = new APIExportResource();
                APICntx.APIExecInfo.ExportResourceList.Add(selected);
            }
            selected.IsChanged = true;
            selected.Name = selectedResorce;
            selected.OperationId = op.OperationId;
            selected.APIInputMapType = input;

            // Class mapping keeps only parameter names for the path rows and a flat name/path pair
            // for each body row, with no report columns.
            if (input == APIInputMappingType.Class)
            {
                ClassMapping mapping = new ClassMapping();
                mapping.Class = aView.GetControlValue("cbClass", false);
                mapping.ContentMapping = new List<ContentMapping>();
                mapping.ParameterMapping = new List<ParameterMapping>();
                if (dsPath != null)
                {
                    for (int i = 0; i < dsPath.Count; i++)
                    {
                        ParameterMapping param = new ParameterMapping();
                        param.ParameterName = dsPath.GetString(i, "ParameterName", false);
                        mapping.ParameterMapping.Add(param);
                    }
                }

                for (int i = 0; i < dsBody.Count; i++)
                {
                    ContentMapping content = new ContentMapping();
                    content.ParameterName = dsBody.GetString(i, "ParameterName", false);
                    content.ParameterPath = dsBody.GetString(i, "Path", false);
                    mapping.ContentMapping.Add(content);
                }

                selected.ClassMappingInputData = mapping;
            }
            else if (input == APIInputMappingType.Report)
            {
                ReportMapping mapping = new ReportMapping();
                var reportControl = (AlfaControl)aView.FindControl("cbReport");
                // The report is the reference of the first selected row in cbReport; it stays null
                // when nothing is selected or the control has no data set.
                AlfaReference report = reportControl.DataSet?.GetFirstSelectedRow()?.Reference;
                mapping.Report = report;
                mapping.ParameterMapping = new List<ParameterMapping>();
                mapping.ContentMapping = new List<ContentMapping>();
                // dsPath is read with a null check, as in the Class branch.
                if (dsPath != null)
                {
                    // Each parameter row contributes its name and chosen report column; rows left
                    // without a column are still stored, with the column as read.
                    for (int i = 0; i < dsPath.Count; i++)
                    {
                        ParameterMapping param = new ParameterMapping();
                        param.ParameterName = dsPath.GetString(i, "ParameterName", false);
                        param.ReportColumn = dsPath.GetString(i, "ReportColumn", false);
                        mapping.ParameterMapping.Add(param);
                    }
                }


                List<ContentMapping> m = new List<ContentMapping>();
                // Only the first body row is walked, so the whole body mapping must hang beneath
                // that single root row. Nothing is walked if dsBody is null or has no rows.
                if (dsBody != null && dsBody.Count > 0)
                {
                    AlfaDataSetRowArray rows = new AlfaDataSetRowArray() { dsBody.Rows[0] };
                    int id = 0;

                    // Passing report as the last reference argument makes it the PrimaryReport
                    // inherited by every body row that names none, while the secondary report and
                    // both columns start as null; id starts at 0 and counts across the whole tree.
                    GetContentMapping(m, rows, null, null, null, report, 0, ref id);
                }
                mapping.ContentMapping.AddRange(m);

                selected.ReportMappingInputData = mapping;

                // Response mappings gathered in data for this operation replace those on the
                // entry; when the operation has no key, the entry keeps the ones it already had.
                if (data.ResMappings.Keys.Contains(selected.OperationId))
                {
                    selected.ResponseMappings = data.ResMappings[selected.OperationId];
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            // Clears the selection flag on the first flagged resource and the first flagged export
            // entry, so later handler calls that look for IsSelected no longer find one and stop
            // preselecting or locking controls.
            APIResource res = APICntx.APIExecInfo.ResourceList.FirstOrDefault(r => r.IsSelected);
            if (res != null)
            {
                res.IsSelected = false;
            }

            APIExportResource export = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);
            if (export != null)
            {
                export.IsSelected = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // Emptying data after an edit drops the response mappings and selection gathered for
            // the view that just closed.
            data.Clear();
        }

        /// <summary>
        /// Default handler for dropdown and check box getting data source for export executeion
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetResources(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Offers the resources the document marks as visible for POST; the list is built on
            // the first call only.
            List<string> resourcesList = APICntx.OAS.GetXVisibleResources(OperationType.Post);


            if (dsResource == null)
            {
                dsResource = Cntx.CreateStringDataSet(resourcesList, true, false);
            }

            aCtrl.DataSet = dsResource;

            // When an existing export entry is being edited, its resource is preselected and the
            // dropdown disabled so the resource cannot be switched.
            APIExportResource export = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);
            if (export != null)
            {
                aCtrl.DataSet.Select(export.Name.ToString(), true);
                aCtrl.Enabled = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetInputType(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (dsInputType == null)
            {
                // The enum data set is built once and shared by later calls.
                dsInputType = APIInputMappingEnum.CreateEnumDataSet(false);
            }


            aCtrl.DataSet = dsInputType;

            APIExportResource export = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);
            if (export != null)
            {
                // Preselects the stored mapping type by its enum name.
                aCtrl.DataSet.Select(export.APIInputMapType.ToString(), true);

            }
        }

        /// <summary>
        /// Default handler for dropdown and check box getting data source for export executeion
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetImportScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            string selectedResource = aView.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                return;
            }

            // The scheme lookup key is the text of AlfaExtensions.APIG, a dot, then the resource
            // name.
            selectedResource = AlfaExtensions.APIG.ToString() + "." + selectedResource;
            aCtrl.DataSet = Utility.GetADOImportSchemes(Cntx, selectedResource);
            APIExportResource export = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);
            if (export != null)
            {
                // Preselects the import scheme stored on the selected export entry.
                aCtrl.DataSet.Select(export.ImportScheme, true);
            }
        }

        ///<summary>
        /// Get the operation parameters for the selected resource
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetOperationParams(IAlfaView aView, IAlfaControl aCtrl)
        {
            OpenApiDocument ospec = APICntx.OAS;
            APIResponseProcess rp = APICntx.RPXml;

            AlfaControl cbResCombobox = (AlfaControl)aView.FindControl("cbSelectedResources");
            // The resource name is read as the first selected value of the combo's data set rather
            // than through GetControlValue.
            string resourceName = cbResCombobox.DataSet.GetSelectedValue(0);
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return;
            }

            // The resource definition in the response-process XML, matched by exact name, supplies
            // the operation id; when it is missing an error is shown and the control keeps its
            // data set.
            Resource res = rp.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName));
            if (res == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResource), aView, MessageType.Error);
                return;
            }

            var op = RestApiUtilityManager.GetOperation(ospec, resourceName, res.OperationId);
            // The parameter names of the operation become the choices; when the operation is not
            // found, the control keeps its previous data set.
            if (op.Value != null)
            {
                IEnumerable<string> pram = op.Value.Parameters.Select(s => s.Name);
                AlfaDataSet ds = Cntx.CreateStringDataSet(pram, true, true);
                aCtrl.DataSet = ds;
            }
        }

        ///<summary>
        /// Get the operation parameters for the selected resource
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetParameterType(IAlfaView aView, IAlfaControl aCtrl)
        {
            APIResponseProcess rp = APICntx.RPXml;
            OpenApiDocument ospec = APICntx.OAS;

            AlfaControl cbResCombobox = (AlfaControl)aView.FindControl("cbSelectedResources");
            string resourceName = cbResCombobox.DataSet.GetSelectedValue(0);
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return;
            }

            Resource res = rp.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName));
            if (res == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResource), aView, MessageType.Error);
                return;
            }

            // Builds the same parameter-name list as GetOperationParams, from the same resource
            // and operation lookup.
            var op = RestApiUtilityManager.GetOperation(ospec, resourceName, res.OperationId);
            if (op.Value != null)
            {
                IEnumerable<string> pram = op.Value.Parameters.Select(s => s.Name);
                AlfaDataSet ds = Cntx.CreateStringDataSet(pram, true, true);
                aCtrl.DataSet = ds;
            }
        }


        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetMappingDataSet(AlfaPresentationDataSet anObject)
        {
            string selectedResource = anObject.View.GetControlValue("cbSelectedResources", false);
            string selectedClass = null;

            AlfaReference selectedReportRef = ((AlfaControl)anObject.View.FindControl("cbReport")).DataSet?.GetFirstSelectedRow()?.Reference;

            int originalCount = 0;
            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                return;
            }

            // selectedClass is never assigned here, so the grid is only filled once a report has
            // been selected.
            if (string.IsNullOrWhiteSpace(selectedClass) && AlfaReference.IsNullOrEmpty(selectedReportRef))
            {
                return;
            }

            APIInputMappingType input = APIInputMappingType.Report;

            // The first call builds dsPath and dsBody; later calls keep the existing rows and only
            // refresh the report-column choices, after saving the dsAll row count so it can be
            // restored below.
            if (dsBody != null)
            {
                originalCount = dsAll.Count; 
                ReFillDataSet(input, selectedReportRef);
            }
            else
            {
                FillDataSet(input, selectedResource, selectedClass, selectedReportRef);
            }

            // dsAll is emptied before the AddRange calls so rows are not added twice.
            dsAll?.Rows.Clear();

            // Saved mappings of the selected export entry are laid back onto the rows: parameter
            // rows are matched by name at the top level only, body rows anywhere in the tree, and
            // mappings with no report column or no matching row are skipped.
            APIExportResource res = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);
            if (res != null)
            {
                foreach (ParameterMapping path in res.ReportMappingInputData.ParameterMapping)
                {
                    if (string.IsNullOrWhiteSpace(path.ReportColumn))
                    {
                        continue;
                    }

                    AlfaDataSetRow row = dsPath.FindRowByValue("ParameterName", path.ParameterName);
                    if (row == null)
                    {
                        continue;
                    }

                    row.Values[ADOExportReportMappingDSColumn.ReportColumn.Index].Set(path.ReportColumn);
                }

                foreach (ContentMapping body in res.ReportMappingInputData.ContentMapping)
                {
                    if (string.IsNullOrWhiteSpace(body.ReportColumn))
                    {
                        continue;
                    }

                    AlfaDataSetRow row = dsBody.FindRowInTree("ParameterName", body.ParameterName);
                    if (row == null)
                    {
                        continue;
                    }

                    row.Values[ADOExportReportMappingDSColumn.ReportColumn.Index].Set(body.ReportColumn);
                }
            }


            // Parameter rows come first, followed by the body rows.
            if (dsPath?.Rows != null)
                dsAll.Rows.AddRange(dsPath.Rows);

            if (dsBody?.Rows != null)
                dsAll.Rows.AddRange(dsBody.Rows);

            // If the merged list is now shorter than before, blank rows are added up to the old
            // count; for example 7 rows before and 5 now adds two empty rows, while a longer list
            // is left as it is.
            if (originalCount > 0 && dsAll.Count != originalCount)
            {
                for (int i = dsAll.Count; i < originalCount; i++)
                {
                    dsAll.Rows.Add(new AlfaDataSetRow());
                }
            }
            // Rows get dummy references and the tree depth is computed before the data set is
            // handed to the view.
            CommonUtils.CreateDummyRowReference(Cntx, dsAll);
            dsAll.FindDataSetDepth(true);
            anObject.DataSet = dsAll;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetFilterParamsDataSet(AlfaPresentationDataSet anObject)
        {
            OpenApiDocument ospec = APICntx.OAS;
            string selectedResource = anObject.View.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                return;
            }

            APIInputMappingType input = APIInputMappingType.Report;

            // The GET operation's parameters, converted to the API parameter type, are the source
            // rows for the parameter grid.
            OpenApiOperation op = RestApiUtilityManager.GetOperationByMethod(ospec, selectedResource, RestMethod.GET);
            List<APIParameter> param = RestApiUtilityManager.ConvertToAlfaParameter(RestApiManager.GetParameters(op));
            
            // The parameter set is built only when dsPath is missing or empty, so rows already
            // built by FillDataSet, which leaves out path parameters, are reused as they are.
            if (dsPath == null || dsPath.Count == 0)
            {
                if (input == APIInputMappingType.Class)
                {
                    string selectedclass = anObject.View.GetControlValue("cbClass", false);
                    if (string.IsNullOrWhiteSpace(selectedclass))
                    {
                        return;
                    }

                    AlfaClass alfaClass = Cntx.FindClassByName(selectedclass);

                    dsPath = RestApiUtilityManager.CreateParameterClassDataSet(Cntx, param, alfaClass);
                }
                else if (input == APIInputMappingType.Report)
                {
                    var c = (AlfaControl)anObject.View.FindControl("cbReport");

                    AlfaReference selectedReportRef = c.DataSet?.GetFirstSelectedRow()?.Reference;
                    // Without a selected report no data set is assigned.
                    if (AlfaReference.IsNullOrEmpty(selectedReportRef))
                    {
                        return;
                    }
                    dsPath = RestApiUtilityManager.CreateParameterReportDataSet(Cntx, param, selectedReportRef);
                }
            }

            anObject.DataSet = dsPath;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (dsReports == null)
                {
                    // A failure to load reports is shown on the view. If no data set was ever
                    // assigned, the selection below is skipped.
                    dsReports = RestApiUtilityManager.GetAPIReports(Cntx, APICntx.ReportCategory);
                }
                aCtrl.DataSet = dsReports;
            }
            catch (Exception ex)
            {
                ShowProcessingMessage("htmProcessingMessage", ex.Message, aView, MessageType.Error);
            }

            // Preselects the report stored on the selected export entry, as long as the control
            // has a data set.
            APIExportResource resource = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);
            if (resource != null && aCtrl.DataSet != null)
            {
                aCtrl.DataSet.Select(resource.ReportMappingInputData?.Report, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetMappingReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            string selectedResource = aView.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                return;
            }

            try
            {
                // Reports are fetched again on each call here rather than taken from dsReports.
                aCtrl.DataSet = RestApiUtilityManager.GetAPIReports(Cntx, APICntx.ReportCategory);
                APIResource res = APICntx.APIExecInfo.ResourceList.FirstOrDefault(r => r.IsSelected);
                // A report is preselected only for a selected resource whose input type is
                // Complex; any exception is ignored, so no message is shown and the control keeps
                // whatever was assigned before the failure.
                if (res != null && res.APIInputType == APIInputType.Complex)
                {
                    aCtrl.DataSet.Select(res.ComplexInputData?.Report, true);
                }
            }
            catch (Exception)
            {
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetIntegrationIdentifier(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The column names of the selected report's value data set become the choices for the
            // identifier.
            AlfaReference selectedReportRef = aView.FindControl("cbReport").DataSet?.GetFirstSelectedRow()?.Reference;
            if (AlfaReference.IsNullOrEmpty(selectedReportRef))
            {
                return;
            }

            AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(selectedReportRef);
            AlfaStrArray temp = Cntx.GetReportValueDataSet(report.Reference, 60000).Columns;
            AlfaDataSet ds = Cntx.CreateStringDataSet(temp, false, true);
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnResponseMappingDataSet(AlfaPresentationDataSet anObject)
        {
            // Rebuilt from data on every call, so response mappings removed in OnExecute are gone
            // from the grid when it is next shown.
            PO_ResMappings = RestApiUtilityManager.GetResMapList(data);
            Cntx.CreateDummyInstanceRowReference(PO_ResMappings, "AzureDevOps_Assistant");
            anObject.DataSet = PO_ResMappings;
        }
        #endregion

        #region Action Handler
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnInputTypeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Parameter rows are emptied on every change of input type, even when no type ends up
            // chosen.
            dsPath?.Clear();

            string input = aView.GetControlValue("cbInputType", false);
            if (string.IsNullOrWhiteSpace(input))
            {
                return;
            }

            AlfaControl report = (AlfaControl)aView.FindControl("cbReport");
            AlfaControl aClass = (AlfaControl)aView.FindControl("cbClass");
            // Choosing Report shows the report dropdown; any other type shows the class dropdown
            // instead.
            if (input.ToEnum<APIInputMappingType>() != APIInputMappingType.Report)
            {
                aClass.Visible = true;
                report.Visible = false;
            }
            else
            {
                report.Visible = true;
                aClass.Visible = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPreviewDataSet")]
        public void OnGetPreviewDataSet(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Builds a one-row preview describing the parameter on the clicked row.
            AlfaDataSet dsPreview = RestApiUtilityManager.CreateParamPreviewDataSet();
            APIResponseProcess rp = APICntx.RPXml;
            OpenApiDocument ospec = APICntx.OAS;

            string selectedResource = anObject.View.GetControlValue("cbSelectedResources", false);

            Resource res = rp.Resources.Resource.FirstOrDefault(r => r.Name.Equals(selectedResource));
            if (res == null)
            {
                return;
            }

            var op = RestApiUtilityManager.GetOperation(ospec, selectedResource, res.OperationId);
            // The clicked row is found by the action's reference, and its first column holds the
            // parameter name.
            AlfaDataSetRow row = anObject.DataSet.Rows.FindRowByReference(anInfo.Reference);
            
            string paramName = row.GetString(0, false);

            // The parameter is matched by name; when none matches, the description and type cells
            // are set to null.
            OpenApiParameter apiParam = op.Value.Parameters.FirstOrDefault(s => s.Name.Equals(paramName));
            AlfaDataSetRow newRow = dsPreview.AddEmptyRow();

            // Cells written are 0 for the name, 4 for the description, 1 for the schema type, 5
            // for the item type and 6 for the item format.
            newRow.Values[0].Set(paramName);
            newRow.Values[4].Set(apiParam?.Description);
            newRow.Values[1].Set(apiParam?.Schema?.Type);
            newRow.Values[5].Set(apiParam?.Schema?.Items?.Type);
            newRow.Values[6].Set(apiParam?.Schema?.Items?.Format);

            anInfo.DataSet = dsPreview;
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // The default is to continue with the action; Delete overrides this below.
            anInfo.NextOperation = ButtonOperation.Action;
            string selectedResorce = anObject.View.GetControlValue("cbSelectedResources", false);
            string selectedOperation = RestApiUtilityManager.GetOperationByMethod(APICntx.OAS, selectedResorce, RestMethod.GET).OperationId;
            AlfaReference selectedReportRef = ((AlfaControl)anObject.View.FindControl("cbReport")).DataSet?.GetFirstSelectedRow()?.Reference;

            // A resource and a report are both required, and either one missing throws with the
            // same message.
            if (string.IsNullOrWhiteSpace(selectedResorce))
            {
                throw new Exception(ADOErrorMsg.NoResource.Tr());
            }

            if (AlfaReference.IsNullOrEmpty(selectedReportRef))
            {
                throw new Exception(ADOErrorMsg.NoResource.Tr());
            }

            // Storing the selection in data makes it reachable through APICntx.Temp for the view
            // that the action opens.
            data.AlfaReport = selectedReportRef;
            data.SelectedResource = selectedResorce;
            data.SelectedOperation = selectedOperation;

            switch (anInfo.Name)
            {
                case "Edit":
                    // For Edit, the first column of the clicked row names the class whose response
                    // mapping is edited.
                    AlfaDataSetRow row = anObject.DataSet.Rows[anInfo.Row];
                    string selectedClass = row.GetString(0, false);
                    data.SelectedClass = selectedClass;
                    break;
                case "Delete":
                    // For Delete, the selection is cleared before the row is removed, then every
                    // response mapping of this operation with the same class name is dropped, and
                    // NoOperation stops any follow-on action.
                    AlfaDataSetRow delRow = anObject.DataSet.Rows[anInfo.Row];
                    string selectedClass1 = delRow.GetString(0, false);
                    anObject.ClearSelect();
                    anObject.DataSet.ClearSelect();
                    anObject.DataSet.Rows.RemoveAt(anInfo.Row);
                    if (data.ResMappings.Keys.Contains(data.SelectedOperation))
                    {
                        data.ResMappings[data.SelectedOperation].RemoveAll(r => r.AlfaClassName.Equals(selectedClass1));
                    }

                    anInfo.NextOperation = ButtonOperation.NoOperation;
                    break;
                case "AddMapping":
                    break;
            }
            // Putting the context in Globals lets Initialize in the next view pick it up.
            anObject.Globals["APICntx"] = APICntx;
        }
        #endregion

        #region Methods
        private void Initialize(IPresentationObject obj)
        {
            // A context already in Globals takes priority; otherwise the handler publishes its
            // own, and with neither the session is rejected; a Globals value of another type
            // becomes null through the as-cast.
            object apiContext = obj.Globals["APICntx"];
            if (apiContext != null)
            {
                APICntx = apiContext as APICntx;
            }
            else if (APICntx != null)
            {
                obj.Globals["APICntx"] = APICntx;
            }
            else
            {
                throw new Exception("Invalid session");
            }

            if (dsAll == null)
            {
                // dsAll is created once per handler and refilled later by OnGetMappingDataSet.
                dsAll = DataSetManager.CreateReportMappingPresentationDataSet(null);
            }
            // APICntx.Temp points to this handler's data, so edits made through the context land
            // in the same object.
            APICntx.Temp = data;

            APIExportResource input = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.IsSelected);

            if (input == null)
            {
                return;
            }

            // The selected entry's response mappings are stored under its operation id, and its
            // name and operation become the current selection.
            data.ResMappings.Add(input.OperationId ,input.ResponseMappings);
            data.SelectedResource = input.Name;
            data.SelectedOperation = input.OperationId;
        }

        /// <summary>
        /// Walks the body rows recursively; rows with no class property are only descended into,
        /// and array-typed rows bound to a reference-array property get sub-class and
        /// sub-class-property dropdowns attached to their cells.
        /// </summary>
        private void GenerateSubClass(AlfaClass aClass, AlfaDataSetRowArray rows, AlfaDataSetRowArray newRows)
        {
            foreach (AlfaDataSetRow row in rows)
            {
                string classProperty = row.GetString(ExportMappingDataSetColumn.ClassProperty.Index, true);
                if (string.IsNullOrWhiteSpace(classProperty))
                {
                    if (row.Rows != null)
                        GenerateSubClass(aClass, row.Rows, newRows);
                    continue;
                }

                AlfaProperty prop = aClass.GetProperty(classProperty);
                // Only reference-array properties go on to get sub-class handling.
                if (prop.Type != AlfaValueType.ReferenceArray && prop.Type != AlfaValueType.ReferenceArray)
                {
                    continue;
                }

                string type = row.GetString(ExportMappingDataSetColumn.ParameterType.Index, true);
                // Only parameters whose type text is exactly "array" are handled.
                if (!type.Equals("array"))
                {
                    continue;
                }

                string prop1 = row.GetString(ExportMappingDataSetColumn.ClassProperty.Index, true);
                string subClass = row.GetString(ExportMappingDataSetColumn.SubClass.Index, true);
                // With no sub-class chosen yet, the SubClass cell gets an editable dropdown of the
                // property's TypeInfo, and changing its value triggers no action.
                if (!string.IsNullOrWhiteSpace(prop1) && string.IsNullOrWhiteSpace(subClass))
                {
                    AlfaDataSet ds = Cntx.CreateStringDataSet(prop.TypeInfo, false, true);
                    AlfaDataSetCellInfo ci = row.CreateCellInfo(ExportMappingDataSetColumn.SubClass.Index, ds);
                    ci.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                    ci.ReadOnly = false;
                }
                else if (!string.IsNullOrWhiteSpace(subClass))
                {
                    // With a sub-class chosen, a dropdown of its primitive property names is built
                    // and named after the sub-class, so a child row already carrying that dropdown
                    // can be recognised and left alone.
                    IEnumerable<string> subClassProperty = APICntx.Cntx.GetBriritorPrimitiveProperties(subClass).Select(s => s.Name).ToList();
                    AlfaDataSet ds = APICntx.Cntx.CreateStringDataSet(subClassProperty, true, true);
                    ds.Name = subClass;
                    foreach (AlfaDataSetRow r in row.Rows)
                    {
                        // Child rows that already have a sub-class property, or already use this
                        // sub-class's dropdown, are skipped; the others lose their ClassProperty
                        // cell info and get the SubClassProperty dropdown.
                        if (!string.IsNullOrWhiteSpace(r.GetString(ExportMappingDataSetColumn.SubClassProperty.Index, true)))
                        {
                            continue;
                        }
                        AlfaDataSetCellInfo ci = r.GetCellInfo(ExportMappingDataSetColumn.SubClassProperty.Index);
                        if (ci != null && ci.Range.Name.Equals(subClass))
                        {
                            continue;
                        }

                        r.RemoveCellInfo(ExportMappingDataSetColumn.ClassProperty.Index);
                        r.CreateCellInfo(ExportMappingDataSetColumn.SubClassProperty.Index, ds);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the first-child chain of a row, offering sub-class property choices and adding a
        /// new child row under a reference-array property that has none.
        /// </summary>
        private void RecursiveLoop(AlfaDataSetRow row, AlfaDataSetRowArray newRows)
        {
            if (row == null)
            {
                return;
            }

            string subClassName = row.GetString(ExportMappingDataSetColumn.SubClass.Index, true);
            if (string.IsNullOrWhiteSpace(subClassName))
            {
                return;
            }

            AlfaClass subClass = Cntx.FindClassByName(subClassName);
            string prop1 = row.GetString(ExportMappingDataSetColumn.SubClassProperty.Index, true);
            // When no sub-class property is chosen, the row gets a dropdown of the sub-class's
            // global property names and the walk stops.
            if (string.IsNullOrWhiteSpace(prop1))
            {
                AlfaStrArray subClassProperty1 = subClass.GetGlobalPropertiesNames();
                AlfaDataSet ds1 = Cntx.CreateStringDataSet(subClassProperty1, true, true);
                row.CreateCellInfo(ExportMappingDataSetColumn.SubClassProperty.Index, ds1).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                return;
            }

            AlfaProperty prop = subClass.GetProperty(prop1);
            if (prop.Type != AlfaValueType.ReferenceArray && prop.Type != AlfaValueType.ReferenceArray)
            {
                return;
            }

            // A reference-array property with no child rows gets a new sub-row whose SubClass cell
            // offers the property's TypeInfo; the new row is also collected in newRows.
            if (row.Rows == null || row.Rows.Count == 0)
            {
                AlfaDataSetRow newRow = row.CreateSubRow();
                AlfaDataSet ds = Cntx.CreateStringDataSet(prop.TypeInfo, false, true);
                newRow.CreateCellInfo(ExportMappingDataSetColumn.SubClass.Index, ds).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                newRows.Add(newRow);

                return;
            }

            // Only the first child is followed at each level.
            RecursiveLoop(row.Rows[0], newRows);
        }

        private void FillDataSet(APIInputMappingType input, string selectedResorce, string selectedClass, AlfaReference selectedReportRef)
        {
            // Everything is built from the GET operation's request body schema; when there is
            // none, dsPath and dsBody keep their previous values.
            OpenApiOperation op = RestApiUtilityManager.GetOperationByMethod(APICntx.OAS, selectedResorce, RestMethod.GET);
            var v = RestApiUtilityManager.GetRequestBodySchemaInfo(op);
            if (v == null)
            {
                return;
            }

            if (input == APIInputMappingType.Class)
            {
                if (string.IsNullOrWhiteSpace(selectedClass))
                {
                    return;
                }

                AlfaClass alfaClass = Cntx.FindClassByName(selectedClass);
                dsBody = RestApiUtilityManager.CreateExportClassMappingDataSet(APICntx, v, alfaClass);
            }
            else if (input == APIInputMappingType.Report)
            {
                if (AlfaReference.IsNullOrEmpty(selectedReportRef))
                {
                    return;
                }

                AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(selectedReportRef);
                AlfaReference q = report.Reference;
                if (AlfaReference.IsNullOrEmpty(q))
                {
                    return;
                }

                var param = RestApiManager.GetParameters(op);
                // Path parameters are removed before dsPath is built, so it lists parameters from
                // other locations such as query or header.
                param?.RemoveAll(s => s.In == ParameterLocation.Path);
                List<APIParameter> param1 = RestApiUtilityManager.ConvertToAlfaParameter(param);
                dsPath = Utility.CreateParameterReportDataSet(Cntx, param1, q);
                // The body tree is built against the report reference and the cached report list.
                dsBody = Utility.CreateExportReportMappingDataSet(APICntx, v, q, dsReports);
            }
        }

        /// <summary>
        /// Refreshes only the report-column choices of the existing body tree; Class mapping needs
        /// no refresh.
        /// </summary>
        private void ReFillDataSet(APIInputMappingType input, AlfaReference selectedReportRef)
        {
            if (input == APIInputMappingType.Class)
            {
                return;
            }
            else if (input == APIInputMappingType.Report)
            {
                AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(selectedReportRef);

                // The report's column names form a data set named after the report, and the
                // choices are refreshed beneath the first body row only.
                AlfaStrArray temp = Cntx.GetReportValueDataSet(report.Reference, 60000).Columns;
                AlfaDataSet ds = Cntx.CreateStringDataSet(temp, false, true);

                ds.Name = report.ToString();
                AlfaDataSetRowArray rows = new AlfaDataSetRowArray() { dsBody.Rows[0] };

                Utility.ReFillReportColumns(Cntx, rows, ds);
                
            }
        }

        /// <summary>
        /// Flattens the body tree depth-first into mappings; each row inherits the report
        /// references and columns of its parent when it leaves them empty.
        /// </summary>
        private void GetContentMapping(List<ContentMapping> mappings, AlfaDataSetRowArray rows, AlfaReference PrevSecondaryReport, string PrevSecondaryReportColumn, string PrevPrimaryReportColumn, AlfaReference PrevPrimaryReport, int parent, ref int id)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                ContentMapping mapping = new ContentMapping();
                mapping.ParameterName = rows[i].GetString(ADOExportReportMappingDSColumn.ParameterName.Index, false);
                mapping.ReportColumn = rows[i].GetString(ADOExportReportMappingDSColumn.ReportColumn.Index, false);
                mapping.ParameterPath = rows[i].GetString(ADOExportReportMappingDSColumn.Path.Index, false);
                // Extensions are read from cell 13 of the row.
                mapping.Extensions = rows[i].GetString(13, false);
                AlfaReference secondaeryReport = rows[i].GetReference(ADOExportReportMappingDSColumn.SecondaryReport.Index);
                // An empty secondary report, primary or secondary report column, or primary report
                // falls back to the value passed down from the parent.
                mapping.SecondaryReport = AlfaReference.IsNullOrEmpty(secondaeryReport) ? PrevSecondaryReport : secondaeryReport;
                string primaryReportColumn = rows[i].GetString(ADOExportReportMappingDSColumn.PrimaryReportColumn.Index, true);
                primaryReportColumn = string.IsNullOrWhiteSpace(primaryReportColumn) ? PrevPrimaryReportColumn : primaryReportColumn;
                mapping.PrimaryReportColumn = primaryReportColumn;
                string secondaryReportColumn = rows[i].GetString(ADOExportReportMappingDSColumn.SecondaryReportColumn.Index, true);
                secondaryReportColumn = string.IsNullOrWhiteSpace(secondaryReportColumn) ? PrevSecondaryReportColumn : secondaryReportColumn;
                mapping.SecondaryReportColumn = secondaryReportColumn;
                mapping.ParameterType = rows[i].GetString(ADOExportReportMappingDSColumn.ParameterType.Index, true);
                secondaeryReport = rows[i].GetReference(ADOExportReportMappingDSColumn.PrimaryReport.Index);
                mapping.PrimaryReport = AlfaReference.IsNullOrEmpty(secondaeryReport) ? PrevPrimaryReport : secondaeryReport;
                mapping.Parent = parent;
                // IDs come from the shared counter in pre-order; for a root with children A and B
                // where A has child A1, the IDs are root 0, A 1, A1 2 and B 3, and A1's Parent is
                // 1.
                mapping.ID = id;
                id++;
                mappings.Add(mapping);
                if (rows[i].Rows != null && rows[i].Rows.Count > 0)
                {
                    // Children receive this mapping's ID as their Parent and its resolved report
                    // values as their defaults.
                    GetContentMapping(mappings, rows[i].Rows, mapping.SecondaryReport, mapping.SecondaryReportColumn, mapping.PrimaryReportColumn, mapping.PrimaryReport, mapping.ID, ref id);
                }
            }
        }
        #endregion
    }
}
