using ITPlanSolution;
using Briritor.Extensions.Helpers;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using ZendeLin;


namespace Briritor.Extensions.APIIntegration
{
    /*************************************************************************
    * The GenericAPIIntegration_Assistant class is both a base assistant class 
    * of SwaggerImport_Assistant.cs and RestAPI_Assistant.cs, and an assistant 
    * class for the Global Modeling Language (GML) "RestAPI_Assistant" scheme.
    * GML for "ADIF Import/Export using REST API connection" (a.k.a. API Integration).
    *
    * Among other things, it defines the following methods:
    * - OnGetResourceFilters(AlfaPresentationDataSet anObject) 
    * - GetResource(IAlfaView aView, IAlfaControl aCtrl)
    * - OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    * - OnConnectionChange(IAlfaView aView, IAlfaControl aCtrl). 
    * 
    * This last method is necessary to resolve a bug in the application. 
    * Basically, when there are multiple "Open API" connections, 
    * the filters does not get properly updated if the user chooses
    * a new connection to use, even if the "Delete" method removes 
    * all of the filters and resources from the prior connection.
    * Therefore, in this method, we will create a new API context, 
    * which gets referenced and used in the "OnGetResourceFilters"
    * method. 
    *
    *************************************************************************/
    public class GenericAPIIntegration_Assistant : ADIF_AssistantHandlerBase
    {
        private  APICntx             _apiCntx;
        private  GAICntx             _gaiCntx;
        private  GAIExecInfo         _prevExeInfo;
        private  AlfaDataSet         _dsResource;
        private List<string>         _itemsToDelete;


        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            return new ErrorState();
        }

        /*************************************************************************
        * The OnEnterView(IAlfaView aView) method hooks briritor Assistant event, which 				
        * handles additions of new rest api integration when user proceeds from  
        * ADIF Import Shceme/ADIF Export, select "REST API Integration" and press 
        * "Add" button.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
            CreateSchemeCopy();

            // The in-memory transaction opened here is committed in OnExitView on the confirmed
            // path and rolled back on cancel.
            CommonUtils.UpdateInMemoryTransaction(this.Cntx, true);
            Cntx.ModelSource.ResourceBundleManager.ReadFromDatabase();

            // Collects the OperationIds removed with "Delete" during this session. OnExitView
            // passes them on when rebuilding an import scheme.
            _itemsToDelete = new List<string>();

            // A non-null result means the scheme was configured before. It then pins the
            // connection selector and prefills the name in OnInitComplete and GetConnectionNames.
            _prevExeInfo = OpenAPIUtility.DeserializeExecIns(Cntx, scheme.ExecutionInstructions);
            
            // In order to retrieve the correct authentication credentials, the OpenAPI/DB connection must be usable 
            // in the GetAPICtx() method, which is called in this method.
            if (_prevExeInfo != null)
            {
                // The connection must be in the base object before Initialize runs, because
                // Initialize reads "DataConnection" and returns without a context when it is
                // empty.
                Cntx.PutValue(aView.BaseReference, "DataConnection", _prevExeInfo.DBConReference);
            }
            Initialize(aView);
        }

        /*************************************************************************
        * The OnExitView(IAlfaView aView) method hooks briritor exit condition event,
        * which handles user exiting out of the RestAPI_Assistant, AFTER pressing 
        * the "Add" button in the ADIF Import/Export Schemes page and selecting 
        * "REST API Integration". There are multiple situations we must handle here:
        * Case 1: User pressed "Finish" button and went to final page and 
        * checked confirmation box.
        * This will be true and we will execute entire method.
        * Case 2: User pressed "Finish" button from the final page, entered card
        * or file path, pressed "Generate" and changed his/her mind. 
        * Since entries were input, bRes will be true and we will 
        * execute entire method.
        * Case 3: User pressed "Finish", went from prev page to next page many times,
        * decides to "Cancel" in prev page.
        * bRes will be false; the transaction is rolled back. Nothing saved.
        * Case 4: User pressed "Finish" button from the final page; Result is false
        * because the user never input any card path or filepath.
        * Similar to case 3, rolled back, bRes is false.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                Cntx.EndTransaction(false);
                return;
            }
            // The reference and the display name of the selected connection are both stored in the
            // run instructions. The reference is later used to restore the connection, and the
            // name to reselect it in the combo box.
            AlfaReference connReference = aView.FindControl("cbDBConnection").DataSet.GetFirstSelectedRow().Reference;
            string connectionName = aView.GetControlValue("cbDBConnection", true);
            string executionInstance = Cntx.GetStrValue(aView.BaseReference, "Name");

            if (scheme is ADIF_ImportScheme)
            {
                ADIF_ImportScheme importScheme = (ADIF_ImportScheme)scheme;
                ADIF_XmlImportSet importSchemeSet = OpenAPIUtility.GetImportSchemeSet(_apiCntx, importScheme, null);
                importSchemeSet.Name = executionInstance;
                // The import set always gets this fixed file name, whatever the scheme's name is.
                importSchemeSet.ImportFile = "REST_IMPORT.JSON";

                OpenAPIUtility.GetImportScheme(importScheme, importSchemeSet, _itemsToDelete);
            }
            else
            {
                // Export schemes are bound to their handler by assembly and type name strings.
                // Renaming GAI_ADIF_ExportHandler or its namespace breaks this binding without any
                // compile error.
                OpenAPIUtility.GetExportScheme((ADIF_ExportScheme)scheme, executionInstance, "Briritor.Extensions.APIIntegration", "Briritor.Extensions.APIIntegration.GAI_ADIF_ExportHandler");
            }
            GAIExecInfo execInfo = new GAIExecInfo();
            execInfo.Name = executionInstance;
            execInfo.DatabaseConnection = connectionName;
            execInfo.DBConReference = connReference;
            // Whatever the resource list holds now, after deletes and edits, is what gets
            // serialized into the scheme.
            execInfo.APIExecInfo = _apiCntx.APIExecInfo;

            string execInfoStr = OpenAPIUtility.SerializeExecIns(Cntx, execInfo);
            scheme.ExecutionInstructions = execInfoStr;

            SaveChanges();
            CommonUtils.UpdateInMemoryTransaction(this.Cntx, false);
            SetResultMessage(ExtensionsTr.Translate(@"The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true));
        }

        /*************************************************************************
        * The OnInitComplete(Iview aView) method hooks briritor Assistant event, 				
        * after all the controls have been properly initialized.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (_prevExeInfo != null)
            {
                ((AlfaControl)aView.FindControl("editDataConnection")).Data = _prevExeInfo.Name;
            }
        }



        /*************************************************************************
        * The OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, 
        * bool bRes) method hooks the briritor assistant event that happens 
        * after the operation of the button obtained from the schema has taken 
        * place.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // After an edit the assistant always goes on to an update. The action name is cleared
            // so the edit is not dispatched again as a named action.
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Name = string.Empty;
        }

        /*************************************************************************
        * The GetResource(...) method hooks the briritor event of retrieving data to 				
        * a control that has been loaded with a specific view.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetResource(IAlfaView aView, IAlfaControl aCtrl)
        {
            List<string> allResources = _apiCntx.RPXml.GetAllResources();
            // Case-insensitive, so resource names differing only in letter case count as the same
            // entry.
            AlfaStrArray resourceArr = new AlfaStrArray { CaseInsensitive = true};
            resourceArr.AddRange(allResources);
            AlfaDataSet resourceDataSet = Cntx.CreateStringDataSet(resourceArr, true);
            aCtrl.DataSet = resourceDataSet;
        }

        /*************************************************************************
        * The OnGetResourceFilters(...) method hooks briritor Assistant event, 				
        * which retrieves data for the control that will list the resource filters			
        * to be defined.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetResourceFilters(AlfaPresentationDataSet anObject)
        {
            // Without a selected connection the filter grid is left as it is.
            if(string.IsNullOrWhiteSpace(Cntx.GetStrValue(anObject.View.BaseReference, "DataConnection")))
            {
                return;
            }
            
            // The data set is created only once and reused across refreshes. FillResource refills
            // it from the current context, and OnConnectionChange resets it.
            if (_dsResource == null)
            {
                _dsResource = DataSetManager.CreateResourceFilterDataSet();
            }


            // A null OAS means no API description was loaded for this connection, so an error is
            // shown in the caption bar instead of an empty grid.
            if (_apiCntx == null || _apiCntx.OAS == null)
            {
                anObject.CaptionBarException = new Exception(ExtensionsTr.Tr(APIIntegrationErrorMsg.NoResourceBundle));
                return;
            }
            RestApiUtilityManager.FillResource(Cntx, _apiCntx, _dsResource);
            AlfaDataSetExtensions.CreateDummyInstanceRowReference(Cntx, _dsResource, "APIIntegration_Assistant");
            anObject.DataSet = (AlfaDataSet)_dsResource;
        }

        /*************************************************************************
        * The GetConnectionNames(...) method hooks briritor Assistant event, 				
        * which retrieves data that will be used to identify the database with 
        * which to connect to.
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            // When user selects "add resource/button", it will popup this view.
            // We want to ensure the DB connection is selectable even after a new editor card is created.
            // We must also ensure the available DB connections are the same after a new edit card is opened,
            // So user can view/delete/save additional filters for the resources of the API connection.
            if (aCtrl.DataSet == null || aCtrl.DataSet.Count == 0)
            {
                aCtrl.DataSet = DBQuery.GetDBConnectionDataSet(Cntx);
            }
            // For a scheme configured earlier, the stored connection is selected and the control
            // is locked, so the connection cannot change under the saved resources.
            if (_prevExeInfo != null)
            {
                aCtrl.DataSet.Select(_prevExeInfo.DatabaseConnection, true);
                aCtrl.Enabled = false;
            }
        }

        /*************************************************************************
        * The OnExecute(...) method hooks briritor Assistant event, 
        * which hooks into the shceme to execute code		
        *************************************************************************/
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Actions can arrive before any context exists, for example when a popup view opens
            // first, so the context is built on demand here.
            if (_apiCntx == null)
            {
                Initialize(anObject.View);
            }
            // Republishing the context lets views opened by this action, such as
            // GAI_Filter_Editor, pick up the same instance in Initialize.
            anObject.Globals["APICntx"] = _apiCntx;

            switch (anInfo.Name)
            {
                case "Delete":
                    // The OperationId is read before the row is removed, since anInfo.Row no
                    // longer points to it afterwards.
                    AlfaDataSetRow selRow = anObject.DataSet.Rows[anInfo.Row];
                    string opId = selRow.GetString(anObject.DataSet.GetColIndex("OperationId"));

                    // Selections are cleared before removing the row so no selection index points
                    // past the shortened row list.
                    anObject.ClearSelect();
                    anObject.DataSet.ClearSelect();
                    anObject.DataSet.Rows.RemoveAt(anInfo.Row);
                    // Removes every resource with that OperationId, not only the first match.
                    // Nothing is removed if none matches.
                    _apiCntx.APIExecInfo.GAIResourceList.RemoveAll(r => r.OperationId.Equals(opId));
                    anInfo.NextOperation = ButtonOperation.Nothing;
                    _itemsToDelete.Add(opId);
                    break;
                case "Edit":
                    // Exactly one resource is marked as selected, or none if the OperationId is
                    // not found. The filter editor depends on this flag to know which resource to
                    // show.
                    _apiCntx.APIExecInfo.GAIResourceList.ForEach(r => r.IsSelected = false);
                    
                    AlfaDataSetRow row = anObject.DataSet.Rows[anInfo.Row];
                    string operationId = row.GetString(anObject.DataSet.GetColIndex("OperationId"));
                    GAIResource resource = _apiCntx.APIExecInfo.GAIResourceList.FirstOrDefault(r => r.OperationId.Equals(operationId));
                    if (resource != null)
                    {
                        resource.IsSelected = true;
                    }
                    anInfo.NextOperation = ButtonOperation.Navigate;
                    anInfo.View = "GAI_Filter_Editor";
                    break;
                case "AddFilter":
                    // Adding a filter needs a connection, so the action throws instead of opening
                    // an editor with no context behind it.
                    if (string.IsNullOrWhiteSpace(Cntx.GetStrValue(anObject.View.BaseReference, "DataConnection")))
                    {
                        throw new Exception(ExtensionsTr.Tr(APIIntegrationErrorMsg.NoDBCon));
                    }
                    anInfo.NextOperation = ButtonOperation.Navigate;
                    break;
            }
        }

            /*************************************************************************
            * The method hooks to track and observe the connection changes made within the API integration card, to ensure the
            * GAICntx and the APICntx are recreated every time a new connection is chosen.
            * This is necessary due to a bug in the application, when user wants to delete all endpoints and 
            * associations of an API connection that has multiple connections.
            *************************************************************************/
            [AlfaMethod("EditorHandler", "OnButtonClick")]
            public virtual void OnConnectionChange(IAlfaView aView, IAlfaControl aCtrl)
            {
                // All three must be cleared. Initialize returns early while _gaiCntx is set, and
                // _dsResource would otherwise still hold the rows of the previous connection's
                // resources.
                _gaiCntx = null;
                _apiCntx = null;
                _dsResource = null;
                Initialize(aView);
            }

            /// <summary>
            /// Builds _gaiCntx and _apiCntx at most once per connection: it returns early while no
            /// DataConnection is set, or while _gaiCntx already exists. OnConnectionChange clears
            /// _gaiCntx first, so a new connection forces a rebuild.
            /// </summary>
            private void Initialize(IAlfaView aView)
            {
                IPresentationObject parObject = aView.Activator;
                AlfaReference ConReference = Cntx.GetRefValue(aView.BaseReference, "DataConnection");
                if (AlfaReference.IsNullOrEmpty(ConReference))
                {
                    return;
                }
                if (_gaiCntx != null)
                {
                    return;
                }

                // An APICntx already published in the activator's Globals wins over this
                // instance's own field. Otherwise the local one is published, so the assistant and
                // its popup editor views share one context object.
                object apiCntxObj = parObject.Globals["APICntx"];
                if (apiCntxObj != null)
                {
                    _apiCntx = apiCntxObj as APICntx;
                }
                else if (_apiCntx != null)
                {
                    parObject.Globals["APICntx"] = _apiCntx;
                }
                try
                {
                    if (_prevExeInfo == null)
                    {
                        _gaiCntx = OpenAPIUtility.GetGAICntx(Cntx, _gaiCntx, null, ConReference);
                    }
                    else
                    {
                        // With earlier run instructions, the context is rebuilt from their stored
                        // connection reference, not from the one just read from the view.
                        _gaiCntx = OpenAPIUtility.GetGAICntx(Cntx, _gaiCntx, _prevExeInfo, _prevExeInfo?.DBConReference);
                    }

                    if (scheme is ADIF_ImportScheme)
                    {
                        _gaiCntx.SchemeType = ADIFSchemeType.Import;
                    }
                    else
                    {
                        _gaiCntx.SchemeType = ADIFSchemeType.Export;
                    }

                    _apiCntx = OpenAPIUtility.GetAPICntx(_gaiCntx);
                }
                catch (Exception exception)
                {
                    aView.ErrorState.Set(exception, AppError.Error);
                    return;
                }
                // Runs only when the try block succeeded, so _apiCntx has been assigned by
                // GetAPICntx here.
                if(scheme is ADIF_ExportScheme)
                {
                    _apiCntx.IsExport = true;
                }
            }
        }
    }
