/*
 * Drives an assistant that turns an ADIF export scheme into an Azure DevOps API export. The steps
 * are: choose a database connection, pick the API resources to export, and optionally attach an
 * import scheme per resource. Entering the view copies the scheme and opens an in-memory
 * transaction. If the scheme already carries execution info, the API context and resource list are
 * restored from it. During editing, the resource list in APICntx.APIExecInfo is changed in place
 * by the add, delete and edit actions. On exit the handler saves import sub-schemes, serializes
 * the execution info as JSON into the scheme, saves, and closes the transaction, or rolls it back
 * if cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using ITPlanSolution;
using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class AzureDevOps_Export_ADIFAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Rebuilt from the chosen database connection. It feeds the report category, OAS and RPXml
        /// into APICntx.
        /// </summary>
        private ADOCntx? ADOCntx;

        /// <summary>
        /// Holds the resource list being edited. It is also shared with sub-editors through the
        /// "APICntx" global.
        /// </summary>
        private APICntx APICntx;

        /// <summary>
        /// Execution info already stored on the scheme. When it is present, the assistant re-edits
        /// and the connection is locked.
        /// </summary>
        private ADOExecutionInfo? prevExeInfo;

        /// <summary>
        /// Nothing is checked before the assistant starts; an empty ErrorState is always returned.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            ErrorState errorState = new();
            return errorState;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
            CreateSchemeCopy();

            // The in-memory transaction is opened here and closed only after SaveChanges in
            // OnExitView; cancelling rolls it back.
            CommonUtils.UpdateInMemoryTransaction(Cntx, true);

            // A non-null result means the scheme was configured before, so its context and
            // resource list are restored.
            prevExeInfo = Utility.GetExecIns(scheme!);
            if (prevExeInfo != null)
            {
                InitializeAPICntx();
                // The new context starts from the saved resource list rather than an empty one.
                APICntx!.APIExecInfo = prevExeInfo.APIExecInfo;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // On cancel the transaction ends uncommitted, so the scheme copy and any added import
            // schemes are discarded.
            if (!bRes)
            {
                Cntx.EndTransaction(false);
                return;
            }

            // Points the export scheme at the ADO export handler type named by these strings.
            OpenAPIUtility.GetExportScheme((ADIF_ExportScheme)scheme!, "ADOExport", "Briritor.Extensions.AzureDevOpsInterface", "Briritor.Extensions.AzureDevOpsInterface.ADO_ADIF_ExportHandler");
            var name = Cntx.GetStrValue(aView.BaseReference, "Name");

            // This assumes a connection row is selected in cbDBConnection.
            var dbConRef = aView.FindControl("cbDBConnection").DataSet!.GetFirstSelectedRow()!.Reference;
            string dbConn = aView.GetControlValue("cbDBConnection", true);

            // APIExecInfo here is the same object the loop below changes, so references set on
            // resources end up in the JSON.
            ADOExecutionInfo exeInfo = new ADOExecutionInfo()
            {
                Name = name,
                DatabaseConnection = dbConn,
                DBConReference = dbConRef,
                APIExecInfo = APICntx!.APIExecInfo
            };

            // 2 create subscheme for each resource
            foreach (APIExportResource resource in APICntx.APIExecInfo.ExportResourceList)
            {
                // Only resources with an existing import scheme reference or a requested import
                // scheme name are handled.
                if (!AlfaReference.IsNullOrEmpty(resource.ImportScheme) || !string.IsNullOrWhiteSpace(resource.ImportSchemeName))
                {
                    // create sub scheme that is of type import and attach it as an execution instruction
                    var schemeRef = SaveImportScheme(scheme!, resource);
                    // The new reference is kept only when none existed before. Clearing the name
                    // stops a later save from creating the import scheme again.
                    if (AlfaReference.IsNullOrEmpty(resource.ImportScheme) && !string.IsNullOrWhiteSpace(resource.ImportSchemeName))
                    {
                        resource.ImportScheme = schemeRef;
                        resource.ImportSchemeName = null;
                    }
                }
            }

            // 3 attach execution instruction
            string execInstr = JsonUtils.SerializeObject(exeInfo, false, false);
            // The JSON is what GetExecIns reads back when the assistant is reopened.
            scheme!.ExecutionInstructions = execInstr;

            // Changes are saved before the in-memory transaction is closed.
            SaveChanges();
            
            CommonUtils.UpdateInMemoryTransaction(Cntx, false);

            SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true));
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (prevExeInfo != null)
            {
                // On re-edit, the previously saved name is shown in the data connection field.
                aView.FindControl("editDataConnection").Data = prevExeInfo.Name;
            }
        }


        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // After any edit the next operation is Save, and the action name is cleared.
            anInfo.NextOperation = ButtonOperation.Save;
            anInfo.Name = string.Empty;
        }
        /// <summary>
        /// Event Handler method for populating list of resource
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetResource(IAlfaView aView, IAlfaControl aCtrl)
        {
            // This relies on APICntx already being built, because the resources come from its
            // RPXml.
            var responseResource = this.APICntx.RPXml.GetAllResources();

            var responseResourceUpdatable = new AlfaStrArray();
            // The list is case-insensitive, so resource names differing only in case are treated
            // alike.
            responseResourceUpdatable.CaseInsensitive = true;
            responseResourceUpdatable.AddRange(responseResource);

            var dsResource = this.Cntx.CreateStringDataSet(responseResourceUpdatable,true,false,false);


            aCtrl.DataSet = dsResource;
        }

        /// <summary>
        /// Event handler that populates the list of export resources
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetResourceFilters(AlfaPresentationDataSet anObject)
        {
            AlfaDataSet dsResources = DataSetManager.CreateResourceFilterDataSet();
            Utility.FillExportResource(Cntx, APICntx,dsResources);

            // Gives the rows a placeholder instance reference under the assistant's name.
            AlfaDataSetExtensions.CreateDummyInstanceRowReference(Cntx, dsResources, "AzureDevOps_Assistant");

            anObject.DataSet = dsResources;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Connections are loaded only when the control has no rows yet.
            if (aCtrl.DataSet == null || aCtrl.DataSet.Count == 0)
            {
                aCtrl.DataSet = DBQuery.GetDBConnectionDataSet(Cntx);
            }

            // On re-edit the saved connection is selected, the control is locked, and the value is
            // written to the Connection attribute that AddFilter checks.
            if (prevExeInfo!= null)
            {
                aCtrl.DataSet.Select(prevExeInfo.DatabaseConnection, true);
                aCtrl.Enabled = false;
                Cntx.PutValue(aView.BaseReference, "Connection", prevExeInfo!.DatabaseConnection);
            }
        }

        /// <summary>
        /// Event Handler method for various button actions in the source tab table tool bar
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // The context is built lazily and then published under the "APICntx" global, which
            // AzureDevOps_ExportResMap.Initialize reads.
            if (APICntx == null)
            {
                InitializeAPICntx();
            }

            // provide the APICntx as global object
            anObject.Globals["APICntx"] = APICntx;

            string actionName = anInfo.Name;
            switch (actionName)
            {
                case "Delete":
                    // The resource name is read from column 0 of the acted-on row.
                    var selectedResource = anObject.DataSet.Rows[anInfo.Row];
                    string resourceName = selectedResource.GetString(0, false);
                    anObject.ClearSelect();

                    anObject.DataSet.ClearSelect();
                    // The row is removed from the grid. Every entry with that name is also dropped
                    // from the execution info, so OnExitView no longer saves it.
                    anObject.DataSet.Rows.RemoveAt(anInfo.Row);

                    //remove from exec info to build the updated one in exit view
                    APICntx.APIExecInfo.ExportResourceList.RemoveAll(r => r.Name.Equals(resourceName));

                    anInfo.NextOperation = ButtonOperation.None;
                    break;

                case "Edit":

                    // Selection is cleared on every resource so that only the edited one is marked
                    // for the filter editor.
                    APICntx.APIExecInfo.ExportResourceList.ForEach(r => {
                        r.IsSelected = false;
                    });

                    var resourceRow = anObject.DataSet.Rows[anInfo.Row];
                    string resource = resourceRow.GetString(0, false);
                    // find resource
                    var selectedSourceProperties = APICntx.APIExecInfo.ExportResourceList.FirstOrDefault(r => r.Name.Equals(resource));

                    if (selectedSourceProperties != null)
                    {
                        // mark as selected
                        selectedSourceProperties.IsSelected = true;
                    }
                    // open the source assistant view

                    anInfo.NextOperation = ButtonOperation.Edit;
                    // The filter editor opens for whichever resource is marked selected.
                    anInfo.View = "AzureDevOpsExport_Filter_Editor";
                    break;


                case "AddFilter":
                    // Adding a filter requires a connection on the base reference, otherwise a
                    // translated error is thrown.
                    var dbReferenceAttrValue = Cntx.GetStrValue(anObject.View.BaseReference, "Connection");
                    if (string.IsNullOrWhiteSpace(dbReferenceAttrValue))
                    {
                        throw new Exception(ExtensionsTr.Tr(ADOErrorMsg.NoDBCon));
                    }
                    anInfo.NextOperation = ButtonOperation.Edit;
                    break;
            }
        }

        /// <summary>
        /// Event Handler for invoking the method that saves the resource selection on Add
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnResourceAdd(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Names are read from the view's Resources attribute.
            var resourceNames = Cntx.GetStrArrayValue(aView.BaseReference, "Resources");

            foreach (var resource in resourceNames)
            {
                // The name comparison is case-sensitive, and existing names are not added again.
                if (APICntx.APIExecInfo.ExportResourceList?.FirstOrDefault(s => s.Name.Equals(resource)) == null)
                {
                    APIExportResource exportSource = new APIExportResource();
                    exportSource.Name = resource;
                    APICntx.APIExecInfo.ExportResourceList!.Add(exportSource);
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnConnectionChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // This assumes a row is selected in the connection control.
            var reference = aCtrl.DataSet!.GetFirstSelectedRow()!.Reference;
            try
            {
                // The ADO context is rebuilt on every connection change so it follows the current
                // selection.
                ADOCntx = Utility.GetADOCntx(Cntx, reference);
                // The API context is rebuilt only if one already existed. Errors from either step
                // go to the view's error state instead of being thrown.
                if (APICntx != null)
                {
                    InitializeAPICntx();
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.SetError(ex.Message);
            }
        }

        private void InitializeAPICntx()
        {
            // Without a connection context or saved execution info there is nothing to build from,
            // so APICntx is left as it is.
            if (ADOCntx == null && prevExeInfo == null)
            {
                return;
            }

            if (prevExeInfo != null)
            {
                // When reopening, the saved connection name decides the context, overriding any
                // connection chosen in the view.
                var activeDBCon = DBQuery.GetDBConnection(Cntx, prevExeInfo.DatabaseConnection)!;
                this.ADOCntx = Utility.GetADOCntx(Cntx, activeDBCon.Reference);
            }

            // Only the report category, OAS, RPXml and Cntx are set. Execution info from an
            // earlier context is not carried over.
            APICntx = new APICntx();
            APICntx.ReportCategory = this.ADOCntx!.ReportCategory;
            APICntx.OAS = this.ADOCntx.ActiveDBConn?.XMLConnection.OAS!;
            APICntx.RPXml = this.ADOCntx.ActiveDBConn?.XMLConnection.RPXml!;
            APICntx.Cntx = Cntx;

        }

        private AlfaReference SaveImportScheme(ADIF_Scheme exportScheme, APIExportResource exResource)
        {
            var importSchemeName = exResource.ImportSchemeName;
            // The execution instruction is the APIG value's string, a dot, then the resource name.
            var schemeExecIns = AlfaExtensions.APIG.ToString() + "." + exResource.Name;
            // With no name there is nothing to create, and an empty reference is returned.
            if (string.IsNullOrWhiteSpace(importSchemeName))
            {
                return AlfaReference.Empty;
            }

            ADIF_ImportScheme importScheme = new ADIF_ImportScheme();
            importScheme.Name = importSchemeName;
            importScheme.ParamBackwardCompatibilityMode = false;
            // Accessibility, visibility and group are copied from the export scheme.
            importScheme.Accessibility = exportScheme.Accessibility;
            importScheme.Visibility = exportScheme.Visibility;

            importScheme.ExecutionInstructions = schemeExecIns;
            importScheme.Group = exportScheme.Group;
            importScheme.Changed = true;
            importScheme.ImportDataRequired = true;

            // responsedata.JSON

            ADIF_XmlImportSet xmlImportSet = OpenAPIUtility.GetResponseImportSchemeSet(APICntx, importScheme, exResource.Name);

            xmlImportSet.Name = "ResponseData";
            // The response data is read from a file named after the scheme, for example "Tasks"
            // gives "Tasks.JSON".
            xmlImportSet.ImportFile = importSchemeName + ".JSON";

            importScheme.Items!.Add(xmlImportSet);

            // The scheme is written straight to the database. It is still reverted if the
            // assistant's transaction is rolled back.
            ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, importScheme, false);

            return importScheme.Reference;
        }
    }
}
