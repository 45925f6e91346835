/*
 * Lets a user pick a GET resource from an OpenAPI document held in a shared context, choose simple
 * or complex input, and map that operation's parameters to literal values or to report columns.
 * The handler gets one APICntx from the view activator's Globals under "APICntx" when the view is
 * entered. Control-data callbacks fill the resource, input type, paging and report controls from
 * that context and pre-select the values of the resource flagged IsSelected. The presentation-data
 * callback builds the parameter grid and caches it in dsValues. On exit the grid is written back
 * into a resource in APICntx.APIExecInfo.ResourceList, and clearing dsValues on an input type
 * change makes the grid rebuild for the new type.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;
using PrideRen;
using ITPlanSolution;
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    [AlfaClass("EditorHandler")]
    public class AzureDevOps_Filter_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Shared context read by every callback: OAS for the OpenAPI document, RPXml for the
        /// resource list, APIExecInfo for stored resources and ReportCategory for reports. Most
        /// methods dereference it without a null check, so they depend on Initialize having run
        /// first.
        /// </summary>
        private APICntx APICntx;
        /// <summary>
        /// Parameter grid cached across callbacks. It is built only while null or empty, so edits
        /// made in the grid survive later refreshes and are what OnExitView reads.
        /// </summary>
        AlfaDataSet dsValues;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Initialize runs after the base call so APICntx is bound from the activator's globals
            // before any other callback uses it.
            base.OnEnterView(aView);
            Initialize(aView.Activator);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // With no resource chosen nothing is saved and the input type is not checked.
            string selectedResorce = aView.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResorce))
                return;

            // Matching uses string.Equals, so it is case-sensitive; a match means a repeat save
            // updates that entry instead of adding a second one.
            var apiRessource = APICntx.APIExecInfo?.ResourceList.FirstOrDefault(s => s.Name.Equals(selectedResorce));

            string inputType = aView.GetControlValue("cbInputType", false);
            // Once a resource is chosen an input type is required; a blank one aborts the exit
            // with a localized message.
            if (string.IsNullOrWhiteSpace(inputType))
                throw new Exception(ExtensionsTr.Tr((APIIntegrationErrorMsg.SelectInputType)));

            if (apiRessource == null)
            {
                apiRessource = new APIResource();
                APICntx.APIExecInfo.ResourceList.Add(apiRessource);
            }

            // The operation is always looked up as the GET method on the chosen path, and its
            // OperationId is copied onto the stored resource.
            OpenApiOperation operation = RestApiUtilityManager.GetOperationByMethod(APICntx.OAS, selectedResorce, RestMethod.GET);
            apiRessource.IsChanged = true;
            APIInputType selectedInputType = inputType.ToEnum<APIInputType>();
            apiRessource.Name = selectedResorce;
            apiRessource.APIInputType = selectedInputType;
            apiRessource.OperationId = operation.OperationId;
            // Paging comes from the checkbox's raw Data string; anything bool.TryParse rejects,
            // such as an empty string, is stored as false.
            if (bool.TryParse(((AlfaControl)aView.FindControl("cbPaging")).Data, out var p))
            {
                apiRessource.Paging = p;
            }
            else
            {
                apiRessource.Paging = false;
            }
            if (selectedInputType == APIInputType.Simple)
            {
                // The list is cleared and one Simple is added, so after a save SimpleInputData
                // holds exactly one entry. Rows with a blank value are dropped: rows (top, "10")
                // and (skip, "") store only top.
                apiRessource.SimpleInputData.Clear();
                Simple simple = new Simple();
                for (int i = 0; i < dsValues.Count; i++)
                {
                    SimpleInput simpleInput = new SimpleInput();
                    simpleInput.ParameterName = dsValues.GetString(i, "ParameterName", false);
                    simpleInput.ParameterValue = dsValues.GetString(i, "ParameterValue", false);
                    if (!string.IsNullOrWhiteSpace(simpleInput.ParameterValue))
                    {
                        simple.Inputs.Add(simpleInput);
                    }
                }
                apiRessource.SimpleInputData.Add(simple);
            }
            else if (selectedInputType == APIInputType.Complex)
            {
                // A new Complex replaces any earlier one. The report is the first selected row of
                // cbReport and may be null, and rows without a report column are dropped.
                Complex cInputData = new Complex();
                AlfaReference cbReportSelected = ((AlfaControl)aView.FindControl("cbReport")).DataSet?.GetFirstSelectedRow()?.Reference;
                cInputData.Report = cbReportSelected;
                for (int i = 0; i < dsValues.Count; i++)
                {
                    ComplexInput simpleInput = new ComplexInput();
                    simpleInput.ParameterName = dsValues.GetString(i, "ParameterName", false);
                    simpleInput.ReportColumn = dsValues.GetString(i, "ReportColumn", false);
                    if (!string.IsNullOrWhiteSpace(simpleInput.ReportColumn))
                    {
                        cInputData.Inputs.Add(simpleInput);
                    }
                }
                apiRessource.ComplexInputData = cInputData;
            }

        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            // Only the first flagged resource is unflagged. After this runs, callbacks that look
            // for IsSelected find none, so pre-selection and the locked resource list apply only
            // while the view first loads.
            var selectedResource = APICntx.APIExecInfo?.ResourceList.FirstOrDefault(r => r.IsSelected);
            if (selectedResource != null)
            {
                selectedResource.IsSelected = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetResources(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Lists the GET resources that GetXVisibleResources returns from the shared document.
            List<string> resources = Briritor.Extensions.APIIntegration.Extensions.GetXVisibleResources(APICntx.OAS, OperationType.Get);
            AlfaDataSet ResourceSet = Cntx.CreateStringDataSet(resources, true, false, false);
            aCtrl.DataSet = ResourceSet;
            var selectedResource = APICntx.APIExecInfo?.ResourceList.FirstOrDefault(r => r.IsSelected);
            // When editing a stored resource, its name is selected and the control is disabled, so
            // the resource cannot be swapped for another one.
            if (selectedResource != null)
            {
                aCtrl.DataSet.Select(selectedResource.Name.ToString(), true);
                aCtrl.Enabled = false;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetInputType(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Builds the input type list from the enum and selects the stored resource's type by
            // its enum name.
            aCtrl.DataSet = APIInputTypeEnum.CreateEnumDataSet(false, false);
            var selectedResource = APICntx.APIExecInfo?.ResourceList.FirstOrDefault(r => r.IsSelected);
            if (selectedResource != null)
            {
                aCtrl.DataSet.Select(selectedResource.APIInputType.ToString(), true);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetPaging(IAlfaView aView, IAlfaControl aCtrl)
        {
            APIResponseProcess APIResponse = APICntx.RPXml;
            OpenApiDocument FilterDoc = APICntx.OAS;
            AlfaControl cbPaging = (AlfaControl)aView.FindControl("cbPaging");
            string selectedResource = aView.GetControlValue("cbSelectedResources", false);

            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                return;
            }

            // The resource is looked up in RPXml by name, and its OperationId then selects the
            // operation. Either lookup failing shows a message in htmProcessingMessage and leaves
            // the checkbox as it was.
            var resource = APIResponse.Resources.Resource.FirstOrDefault(r => r.Name.Equals(selectedResource));
            if (resource == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr((APIIntegrationErrorMsg.NoResource)), aView);
                return;
            }

            OpenApiOperation op = RestApiUtilityManager.GetOnlyOperation(FilterDoc, selectedResource, resource.OperationId);
            if (op == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr((APIIntegrationErrorMsg.NoOperation)), aView);
                return;
            }

            // The checkbox is shown only when the operation declares an x-pagination extension,
            // and its Data becomes "True" or "False". A stored resource then overwrites aCtrl's
            // Data with its saved Paging value.
            var show = op.Extensions.TryGetValue("x-pagination", out var value);
            cbPaging.Visible = show;
            cbPaging.Data = show.ToString();

            var resorce = APICntx.APIExecInfo.ResourceList.FirstOrDefault(r => r.IsSelected);
            if (resorce != null)
            {
                aCtrl.Data = resorce.Paging.ToString();
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetOperationParams(IAlfaView aView, IAlfaControl aCtrl)
        {
            OpenApiDocument FilterDoc = APICntx.OAS;
            APIResponseProcess APIResponse = APICntx.RPXml;
            AlfaControl cbSelectedResources = (AlfaControl)aView.FindControl("cbSelectedResources");
            // Reads the first selected value of the control's dataset rather than calling
            // GetControlValue.
            var resourceName = cbSelectedResources.DataSet.GetSelectedValue(0);
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return;
            }

            var resource = APIResponse.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName));
            if (resource == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr((APIIntegrationErrorMsg.NoResource)), aView);
                return;
            }

            var op = RestApiUtilityManager.GetOperation(FilterDoc, resourceName, resource.OperationId);
            // When no operation is found the control keeps whatever dataset it already had.
            if (op.Value != null)
            {
                // Each parameter name of the operation becomes one entry of the list.
                var paramCol = op.Value.Parameters.Select(s => s.Name);
                AlfaDataSet dsWithEmptyRow = Cntx.CreateStringDataSet(paramCol, true, true, false);

                aCtrl.DataSet = dsWithEmptyRow;
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetParameterType(IAlfaView aView, IAlfaControl aCtrl)
        {
            APIResponseProcess APIResponse = APICntx.RPXml;
            OpenApiDocument FilterDoc = APICntx.OAS;
            AlfaControl cbSelectedResources = (AlfaControl)aView.FindControl("cbSelectedResources");
            // Same lookup as GetOperationParams, and this list is filled with the same parameter
            // names.
            var resourceName = cbSelectedResources.DataSet.GetSelectedValue(0);
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return;
            }

            var resource = APIResponse.Resources.Resource.FirstOrDefault(r => r.Name.Equals(resourceName));
            if (resource == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr((APIIntegrationErrorMsg.NoResource)), aView);
                return;
            }

            var op = RestApiUtilityManager.GetOperation(FilterDoc, resourceName, resource.OperationId);
            if (op.Value != null)
            {
                var paramCol = op.Value.Parameters.Select(s => s.Name);
                AlfaDataSet dsWithEmptyRow = Cntx.CreateStringDataSet(paramCol, true, true, false);

                aCtrl.DataSet = dsWithEmptyRow;
            }
        }
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetFilterParamsDataSet(AlfaPresentationDataSet anObject)
        {
            // Builds the grid for the parameter editor. A missing resource, input type or RPXml
            // entry returns without assigning a dataset.
            var selectedResource = APICntx.APIExecInfo?.ResourceList.FirstOrDefault(r => r.IsSelected);
            APIResponseProcess APIResponse = APICntx.RPXml;
            OpenApiDocument FilterDoc = APICntx.OAS;
            string inputType = anObject.View.GetControlValue("cbInputType", false);
            string selectedResorce = anObject.View.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResorce))
                return;

            if (string.IsNullOrWhiteSpace(inputType))
                return;


            var selectedInputType = inputType.ToEnum<APIInputType>();


            var resource = APIResponse.Resources.Resource.FirstOrDefault(r => r.Name.Equals(selectedResorce));
            if (resource == null)
                return;

            var operation = RestApiUtilityManager.GetOperation(FilterDoc, selectedResorce, resource.OperationId);
            // The operation's parameters are converted to Alfa parameters, which become the grid's
            // rows for either input type.
            var ips = RestApiUtilityManager.ConvertToAlfaParameter(RestApiManager.GetParameters(operation.Value));

            // The grid is rebuilt only when empty; OnInputTypeChange empties it so a new input
            // type gets a grid of the matching shape.
            if (dsValues == null || dsValues.Count == 0)
            {
                if (selectedInputType == APIInputType.Simple)
                {
                    dsValues = RestApiUtilityManager.CreateParameterDataSet(Cntx, ips);
                }
                if (selectedInputType == APIInputType.Complex)
                {
                    // Complex input needs a report for its column choices. cbReport's selection
                    // wins, then the stored resource's report; with neither, the grid stays
                    // unbuilt.
                    AlfaReference cbReportSelected = ((AlfaControl)anObject.View.FindControl("cbReport")).DataSet?.GetFirstSelectedRow()?.Reference;
                    if (AlfaReference.IsNullOrEmpty(cbReportSelected) && selectedResource != null)
                    {
                        cbReportSelected = selectedResource.ComplexInputData.Report;
                    }
                    if (AlfaReference.IsNullOrEmpty(cbReportSelected))
                    {
                        return;
                    }
                    dsValues = RestApiUtilityManager.CreateParameterReportDataSet(Cntx, ips, cbReportSelected);
                }

            }

            // Stored values are laid onto rows matched by ParameterName on every call, not only
            // after a rebuild. Stored parameters with no matching row are skipped.
            if (selectedResource != null)
            {
                if (selectedResource.APIInputType == APIInputType.Complex)
                {
                    foreach (var inputData in selectedResource.ComplexInputData.Inputs)
                    {
                        var parsRow = dsValues.FindRowByValue("ParameterName", inputData.ParameterName);
                        if (parsRow != null)
                        {
                            // Column 5 holds the report column in the report-based grid.
                            parsRow.Values[5].Set(inputData.ReportColumn);
                        }
                    }
                }

                if (selectedResource.APIInputType == APIInputType.Simple)
                {
                    foreach (var simpleInputData in selectedResource.SimpleInputData)
                    {
                        foreach (var simpleInput in simpleInputData.Inputs)
                        {
                            var parsRow = dsValues.FindRowByValue("ParameterName", simpleInput.ParameterName);
                            if (parsRow != null)
                            {
                                // Column 4 holds the literal value in the simple grid.
                                parsRow.Values[4].Set(simpleInput.ParameterValue);
                            }
                        }
                    }
                }
            }
            ((PageableDataSetBasedPO)anObject).DataSet = dsValues;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The report list is only filled for complex input with a resource chosen; otherwise
            // the control is left untouched.
            string inputType = aView.GetControlValue("cbInputType", false);

            string selectedResorce = aView.GetControlValue("cbSelectedResources", false);
            if (string.IsNullOrWhiteSpace(selectedResorce))
                return;

            if (string.IsNullOrWhiteSpace(inputType) || inputType.ToEnum<APIInputType>() != APIInputType.Complex)
                return;
            try
            {
                // Reports come from the context's ReportCategory. Any failure while loading or
                // selecting is shown in htmProcessingMessage instead of being thrown.
                aCtrl.DataSet = RestApiUtilityManager.GetAPIReports(Cntx, APICntx.ReportCategory);
                var selectedResource = APICntx.APIExecInfo?.ResourceList.FirstOrDefault(r => r.IsSelected);
                if (selectedResource != null && selectedResource.APIInputType == APIInputType.Complex)
                {
                    aCtrl.DataSet.Select(selectedResource.ComplexInputData?.Report, true);
                }
            }
            catch (Exception ex)
            {
                ShowProcessingMessage("htmProcessingMessage", ex.Message, aView);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnInputTypeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Empties the cached grid but keeps the instance, so the next presentation-data call
            // sees Count 0 and rebuilds it.
            dsValues?.Clear();
        }
        /// <summary>
        /// Makes the paging checkbox visible again on a resource change; OnGetPaging can then hide
        /// it if the new operation has no x-pagination extension.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnResourceChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            ((AlfaControl)aView.FindControl("cbPaging")).Visible = true;
        }

        [AlfaMethod("EditorHandler", "OnGetPreviewDataSet")]
        public void OnGetPreviewDataSet(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Builds a one-row detail dataset for the grid row whose reference the action carries.
            // The name comes from column 0 of that row; the description, schema type, item type
            // and item format go into columns 4, 1, 5 and 6.
            AlfaDataSet aDSParams = RestApiUtilityManager.CreateParamPreviewDataSet();

            APIResponseProcess APIResponse = APICntx.RPXml;
            OpenApiDocument FilterDoc = APICntx.OAS;
            var selectedResource = ((PageableDataSetBasedPO)anObject).View.GetControlValue("cbSelectedResources", false);
            var resource = APIResponse.Resources.Resource.FirstOrDefault(r => r.Name.Equals(selectedResource));
            if (resource == null)
                return;

            var operation = RestApiUtilityManager.GetOperation(FilterDoc, selectedResource, resource.OperationId);
            AlfaDataSetRow param = ((PageableDataSetBasedPO)anObject).DataSet.Rows.FindRowByReference(anInfo.Reference);
            string paramName = param.GetString(0);
            var oaParam = operation.Value.Parameters.FirstOrDefault(s => s.Name.Equals(paramName));

            AlfaDataSetRow newParam = aDSParams.AddEmptyRow();
            newParam.Values[0].Set(paramName);
            newParam.Values[4].Set(oaParam.Description);
            newParam.Values[1].Set(oaParam.Schema?.Type);
            newParam.Values[5].Set(oaParam.Schema?.Items?.Type);
            newParam.Values[6].Set(oaParam.Schema?.Items?.Format);

            anInfo.DataSet = aDSParams;
        }
        /// <summary>
        /// The conn argument is not read; this overload just forwards the view's activator.
        /// </summary>
        private void Initialize(IAlfaView aView, string conn = null)
        {
            Initialize(aView.Activator);
        }

        /// <summary>
        /// Makes every handler on the same activator share one APICntx. A context already in
        /// Globals wins; otherwise this handler's existing context is published, and failing that a
        /// new one is created and published.
        /// </summary>
        private void Initialize(IPresentationObject obj)
        {
            object APICntxGlobal = obj.Globals["APICntx"];
            if (APICntxGlobal != null)
            {
                // The as cast leaves APICntx null if the global holds some other type.
                APICntx = APICntxGlobal as APICntx;
            }
            else if (APICntx != null)
            {
                obj.Globals["APICntx"] = APICntx;
            }
            else
            {
                APICntx = new APICntx();
                obj.Globals["APICntx"] = APICntx;
            }
        }
    }
}
