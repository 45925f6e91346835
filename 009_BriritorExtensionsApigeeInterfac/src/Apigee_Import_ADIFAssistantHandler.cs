/*
 * Keeps a list of named Apigee data connections for an ADIF import scheme and stores that list as
 * JSON in the ExecutionInstructions of the scheme item whose Assistant is set. OnEnterView opens
 * an in-memory transaction, and OnExitView commits it or rolls it back. While the view is open,
 * the control-data handlers fill the connection, environment, dimension, metric and function
 * lists. They take these from the repository config and the Apigee management API, then re-select
 * the values already recorded on the view's base reference. When a stored data connection is
 * picked in rbgDataConnectionList, its saved values override that selection. The save and remove
 * buttons rewrite the JSON and merge the entries of the ApigeeImportScheme template into the
 * scheme. Two caches, the environment list per connection and dimensions and metrics per
 * environment, live in fields for as long as the handler instance does.
 */
using ITPlanSolution;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Assistant to add differentes of data connections.
    /// </summary>
    public class Apigee_Import_ADIFAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Repository config loaded in OnEnterView. Its RepositoryConnection entries are looked up
        /// by Name, and each entry's databaseConnection points to the object whose Organization
        /// value is passed to the management API.
        /// </summary>
        private APIRepositoryConfig _config;
        /// <summary>
        /// Environment names from the last management API call, reused while
        /// _environmentsConnection still matches the selected connection.
        /// </summary>
        private List<string> _environments;
        /// <summary>
        /// Name of the connection that _environments was fetched for; a different selected name
        /// triggers a new fetch in GetEnvironments.
        /// </summary>
        private string _environmentsConnection;
        /// <summary>
        /// Cache of dimensions and metrics keyed only by environment name, filled by
        /// GetDimensionAndMetric; once an environment is cached it is reused whatever connection is
        /// selected later.
        /// </summary>
        private EnvMetricAndDimnetion _envMetricAndDimnetion = new EnvMetricAndDimnetion();

        /// <summary>
        ///  Main execution of assistant
        /// </summary>
        /// <param name="scheme"></param>
        /// <returns></returns>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            // Returns an ErrorState with nothing set, so this handler puts no condition on
            // starting the assistant.
            var _err = new ErrorState();
            return _err;
        }

        /// <summary>
        /// Called when assistant is invoked.
        /// </summary>
        /// <param name="aView"></param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Init must run before CreateSchemeCopy so that the view context is set. The in-memory
            // transaction opened here is committed, or on cancel rolled back, in OnExitView.
            Init(aView);
            CreateSchemeCopy();
            UpdateInMemoryTransaction(true);
            // The statistics controls start disabled; they are enabled when Statistics is among
            // the chosen import types or a stored connection of that type is selected.
            EnableControls(aView, false);
            // The control-data handlers and GetDimensionAndMetric read _config, so it must be
            // loaded before any list is filled.
            _config = APIRepositoryConfig.GetConfig(Cntx, true);
        }

        /// <summary>
        /// Called when the "OK"-button is clicked.
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="bRes"></param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Cancel path: the transaction started in OnEnterView is ended without commit, and no
            // result message is set.
            if (!bRes)
            {
                Cntx.EndTransaction(bCommit: false);
                return;
            }

            // Changes are saved before the transaction is committed so that they are part of what
            // gets committed.
            SaveChanges();
            UpdateInMemoryTransaction(false);
            SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed."));
        }

        /// <summary>
        /// Get the connection names
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Collects repository connections that have no databaseConnectionName; they are left
            // out of the list and reported to the user below.
            var info = new List<string>();
            try
            {
                // Value currently recorded for the Connection field, if any, used to keep the
                // selection when the list is rebuilt.
                string selConnectionName = Cntx.GetStrValue(aView.BaseReference, "Connection");
                AlfaStrArray _oDataConNameArray = new AlfaStrArray() { CaseInsensitive = true };
                _config.RepositoryConnections.RepositoryConnection.ForEach(item =>
                {
                    // Connections with a blank databaseConnectionName cannot be resolved to an
                    // organization, so only the others are offered.
                    if (string.IsNullOrWhiteSpace(item.databaseConnectionName))
                    {
                        info.Add(item.Name);
                    }
                    else
                        _oDataConNameArray.Add(item.Name);
                });

                // With a recorded value, the new dataset selects it and the value is written back;
                // otherwise the list is shown with nothing selected.
                if (!string.IsNullOrWhiteSpace(selConnectionName))
                {
                    AlfaDataSet oDataSet = Cntx.CreateStringDataSet(_oDataConNameArray, bSort: true, bEmptyLine: false, bTranslate: false);
                    oDataSet.Select(selConnectionName, true);
                    Cntx.PutValue(aView.BaseReference, "Connection", selConnectionName);
                    aCtrl.DataSet = oDataSet;
                }
                else
                {
                    AlfaDataSet oDataSet = Cntx.CreateStringDataSet(_oDataConNameArray, bSort: true, bEmptyLine: false, bTranslate: false);
                    aCtrl.DataSet = oDataSet;
                }

                // setting the data connection
                string strDataCon = aView.GetControlValue("rbgDataConnectionList");
                // When a stored data connection is selected, its saved Connection overrides the
                // field. For example, picking stored entry "Prod" whose Connection is "ApigeeA"
                // selects "ApigeeA" in cbConnection and records it.
                if (!string.IsNullOrWhiteSpace(strDataCon))
                {
                    var executionIns = Utility.GetExecIns(scheme);
                    // FirstOrDefault yields null when no stored entry has that name, and the
                    // null-conditional accesses then pass null to Select and PutValue.
                    var apigeeDataConnection = executionIns.DataConnections.FirstOrDefault(s => s.DataConnection.Equals(strDataCon));
                    AlfaControl oControl = (AlfaControl)aView.FindControl("cbConnection");
                    oControl.DataSet?.Select(apigeeDataConnection?.Connection);
                    Cntx.PutValue(aView.BaseReference, "Connection", apigeeDataConnection?.Connection);
                }

                // Names are joined with commas, e.g. removed connections A and B give "Apigee
                // connection(s) A,B has/have been removed ...".
                if (info.Count > 0)
                {
                    ShowProcessingMessage("htmProcessingMessage", "Apigee connection(s) " + string.Join(",", info) + " has/have been removed due to the lack of a corresponding Apigee Integration Connection object.", aView);
                }
            }
            catch (Exception ex)
            {
                // Any failure while filling the list is shown in both message areas instead of
                // being thrown to the framework.
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Get the dimentions
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDimentions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // retrieving environment
                var selEnv = Cntx.GetStrArrayValue(aView.BaseReference, "Environment")?.ToList();
                // Dimensions depend on the environments, so nothing is filled until at least one
                // environment is chosen; the control keeps whatever dataset it had.
                if(selEnv == null || selEnv.Count == 0)
                {
                    return;
                }

                var connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // Makes sure every selected environment has an entry in the cache; the API is only
                // called if at least one is missing.
                GetDimensionAndMetric(selEnv, connection);
                var dimensions = new List<string>();
                foreach (var env in selEnv)
                {
                    // EnvDimensionMetric is searched by key; when no key matches, the default pair
                    // has a null Value and that environment adds nothing.
                    var envMetricAndDimnetion = _envMetricAndDimnetion.EnvDimensionMetric.FirstOrDefault(s => s.Key.Equals(env)).Value;
                    if (envMetricAndDimnetion != null)
                    {
                        dimensions.AddRange(envMetricAndDimnetion.Dimensions?.Select(s => s.Name));
                    }
                }

                // No dimensions for any selected environment leaves the control's dataset
                // unchanged.
                if(dimensions.Count == 0)
                {
                    return;
                }

                // Dimensions are merged across environments with duplicates removed, e.g. test
                // [proxy, target] and prod [proxy, client] give [proxy, target, client].
                dimensions = dimensions.Distinct().ToList();
                var alfaDataSet = Cntx.CreateStringDataSet(new AlfaStrArray(dimensions), true, false, false);
                // Dimensions already recorded are written back and selected again in the rebuilt
                // dataset so a refresh does not lose the user's choice.
                var selectedDim = Cntx.GetStrArrayValue(aView.BaseReference, "Dimension");
                if (selectedDim != null && selectedDim.Count > 0)
                {
                    Cntx.PutValue(aView.BaseReference, "Dimension", selectedDim);
                    foreach (var d in selectedDim)
                    {
                        alfaDataSet.Select(d);
                    }
                }
                aCtrl.DataSet = alfaDataSet;

                // setting the dimention list
                string strDataCon = aView.GetControlValue("rbgDataConnectionList");
                // A selected stored data connection of the Statistics type overrides the selection
                // with its saved Dimension list, both in clbDimension and in the recorded value.
                if (!string.IsNullOrWhiteSpace(strDataCon))
                {
                    var executionIns = Utility.GetExecIns(scheme);
                    var apigeeDataConnection = executionIns.DataConnections.FirstOrDefault(s => s.DataConnection.Equals(strDataCon));
                    if (apigeeDataConnection.ImportType != null && apigeeDataConnection.ImportType.Contains("Statistics"))
                    {
                        AlfaControl dims = ((AlfaControl)aView.FindControl("clbDimension"));
                        if (dims != null)
                        {
                            foreach (var dim in apigeeDataConnection?.Dimension)
                            {
                                dims.DataSet?.Select(dim);
                            }
                            Cntx.PutValue(aView.BaseReference, "Dimension", new AlfaStrArray(apigeeDataConnection?.Dimension));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Get the metrics
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetMetrics(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // retrieving environment
                var selEnv = Cntx.GetStrArrayValue(aView.BaseReference, "Environment")?.ToList();
                // Same flow as GetDimentions, applied to metrics: nothing happens until an
                // environment is chosen.
                if (selEnv == null || selEnv.Count == 0)
                {
                    return;
                }

                var connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // Loads dimensions and metrics together, so a call from either list handler fills
                // the cache for both.
                GetDimensionAndMetric(selEnv, connection);
                var metrics = new List<string>();
                foreach (var env in selEnv)
                {
                    var envMetricAndDimnetion = _envMetricAndDimnetion.EnvDimensionMetric.FirstOrDefault(s => s.Key.Equals(env)).Value;
                    if (envMetricAndDimnetion != null)
                    {
                        metrics.AddRange(envMetricAndDimnetion.Metrics?.Select(s => s.Name));
                    }
                }

                // Metrics are merged across environments and de-duplicated the same way as
                // dimensions.
                if (metrics.Count == 0)
                {
                    return;
                }

                metrics = metrics.Distinct().ToList();
                var alfaDataSet = Cntx.CreateStringDataSet(new AlfaStrArray(metrics), true, false, false);
                // Metrics already recorded are written back and re-selected in the new dataset.
                var selectedM = Cntx.GetStrArrayValue(aView.BaseReference, "Metric");
                if (selectedM != null && selectedM.Count > 0)
                {
                    Cntx.PutValue(aView.BaseReference, "Metric", selectedM);
                    foreach (var d in selectedM)
                    {
                        alfaDataSet.Select(d);
                    }
                }
                aCtrl.DataSet = alfaDataSet;

                // setting the metric list
                string strDataCon = aView.GetControlValue("rbgDataConnectionList");
                // A stored Statistics data connection overrides the selection with its saved
                // Metric list in clbMetrics and in the recorded value.
                if (!string.IsNullOrWhiteSpace(strDataCon))
                {
                    var executionIns = Utility.GetExecIns(scheme);
                    var apigeeDataConnection = executionIns.DataConnections.FirstOrDefault(s => s.DataConnection.Equals(strDataCon));
                    if (apigeeDataConnection.ImportType != null && apigeeDataConnection.ImportType.Contains("Statistics"))
                    {
                        AlfaControl dims = ((AlfaControl)aView.FindControl("clbMetrics"));
                        if (dims != null)
                        {
                            foreach (var dim in apigeeDataConnection?.Metric)
                            {
                                dims.DataSet?.Select(dim);
                            }
                            Cntx.PutValue(aView.BaseReference, "Metric", new AlfaStrArray(apigeeDataConnection?.Metric));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Checks each selected environment against the cache and returns without a network call
        /// when all are present. Otherwise it builds an ApigeeContext from _config, the context,
        /// the repository connection matched by name and that connection's Organization, and passes
        /// the whole selected list to ManagementAPI, which fills the cache. For example, with
        /// "test" cached and [test, prod] selected, the API is called with both environments.
        /// </summary>
        private void GetDimensionAndMetric(List<string> selectedEnv, string connection)
        {
            var isNew = false;
            foreach (var env in selectedEnv)
            {
                if (!_envMetricAndDimnetion.EnvDimensionMetric.Keys.Contains(env))
                {
                    isNew = true;
                }
            }

            if (!isNew)
            {
                return;
            }

            var apiContext = new ApigeeContext();
            apiContext.config = _config;
            apiContext.aCntx = Cntx;
            var apigeeCon = _config.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(connection));
            // The organization is read from the object that the repository connection's
            // databaseConnection refers to.
            var organization = Cntx.GetInstance(new AlfaReference(apigeeCon.databaseConnection)).GetStrValue("Organization").ToString();
            apiContext.apigeeCon = apigeeCon;
            apiContext.organization = organization;
            ManagementAPI.GetDimensionsAndMetrics(apiContext, selectedEnv, _envMetricAndDimnetion);
        }

        /// <summary>
        /// Get environments
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetEnvironments(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // Environments can only be fetched for a chosen connection, so the list stays
                // unfilled until one is set.
                if (string.IsNullOrWhiteSpace(connection))
                {
                    return;
                }

                var importType = Cntx.GetStrArrayValue(aView.BaseReference, "ImportType");
                // The environment list belongs to the Statistics import only; other import types
                // leave it unfilled.
                if (importType == null || !importType.Contains("Statistics"))
                {
                    return;
                }

                // The environment list is fetched once per selected connection. Later calls reuse it
                // while the same connection stays selected.
                if (_environments == null || _environmentsConnection != connection)
                {
                    // Builds the same kind of ApigeeContext as GetDimensionAndMetric: config,
                    // context, matching repository connection and its Organization.
                    var apiContext = new ApigeeContext();
                    apiContext.config = _config;
                    apiContext.aCntx = Cntx;
                    var apigeeCon = _config.RepositoryConnections.RepositoryConnection.FirstOrDefault(s => s.Name.Equals(connection));
                    var organization = Cntx.GetInstance(new AlfaReference(apigeeCon.databaseConnection)).GetStrValue("Organization").ToString();
                    apiContext.apigeeCon = apigeeCon;
                    apiContext.organization = organization;
                    _environments = ManagementAPI.GetEnvironments(apiContext);
                    // Records which connection the cached list belongs to, so the next call can
                    // tell whether the cache is still valid.
                    _environmentsConnection = connection;
                }
                
                // An empty or missing environment list leaves the ccbEnvironment dataset as it
                // was.
                if (_environments != null && _environments.Count > 0)
                {
                    AlfaDataSet oDataSet = Cntx.CreateStringDataSet(new AlfaStrArray(_environments), bSort: true, bEmptyLine: false, bTranslate: false);
                    // Environments already recorded are written back and re-selected in the
                    // rebuilt dataset.
                    var recordedEnv = Cntx.GetStrArrayValue(aView.BaseReference, "Environment");
                    if (recordedEnv != null && recordedEnv.Count > 0)
                    {
                        Cntx.PutValue(aView.BaseReference, "Environment", recordedEnv);
                        foreach (var d in recordedEnv)
                        {
                            oDataSet.Select(d);
                        }
                    }

                    // The dataset is assigned to ccbEnvironment found by name rather than to
                    // aCtrl.
                    AlfaControl control = (AlfaControl)aView.FindControl("ccbEnvironment");
                    if (control != null)
                    {
                        control.DataSet = oDataSet;
                    }

                    // setting the environment list
                    string strDataCon = aView.GetControlValue("rbgDataConnectionList");
                    // A selected stored data connection with saved environments overrides the
                    // selection with them, both in the control and in the recorded Environment
                    // value.
                    if (!string.IsNullOrWhiteSpace(strDataCon))
                    {
                        var executionIns = Utility.GetExecIns(scheme);
                        var apigeeDataConnection = executionIns.DataConnections.FirstOrDefault(s => s.DataConnection.Equals(strDataCon));
                        if (apigeeDataConnection.Environment != null && control != null)
                        {
                            foreach (var env in apigeeDataConnection.Environment)
                            {
                                control.DataSet?.Select(env);
                            }
                            Cntx.PutValue(aView.BaseReference, "Environment", new AlfaStrArray(apigeeDataConnection?.Environment));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Get functions
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetFunctions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Fixed list of the four aggregate functions offered; the dataset sorts it for
                // display.
                var functionList = new List<string>
                {
                    "sum", "avg", "min", "max"
                };

                if (functionList != null && functionList.Count > 0)
                {
                    AlfaDataSet oDataSet = Cntx.CreateStringDataSet(new AlfaStrArray(functionList), bSort: true, bEmptyLine: false, bTranslate: false);
                    // Functions already recorded are written back and re-selected so the choice
                    // survives a refresh.
                    var recordedFun = Cntx.GetStrArrayValue(aView.BaseReference, "Functions");
                    if (recordedFun != null && recordedFun.Count > 0)
                    {
                        Cntx.PutValue(aView.BaseReference, "Functions", recordedFun);
                        foreach (var d in recordedFun)
                        {
                            oDataSet.Select(d);
                        }
                    }

                    AlfaControl control = (AlfaControl)aView.FindControl("ccbFunction");
                    if (control != null)
                    {
                        control.DataSet = oDataSet;
                    }

                    // setting the function list
                    string strDataCon = aView.GetControlValue("rbgDataConnectionList");
                    if (!string.IsNullOrWhiteSpace(strDataCon))
                    {
                        var executionIns = Utility.GetExecIns(scheme);
                        var apigeeDataConnection = executionIns.DataConnections.FirstOrDefault(s => s.DataConnection.Equals(strDataCon));
                        // Only a stored Statistics connection with a saved Function list overrides
                        // the selection.
                        if (apigeeDataConnection.ImportType != null && apigeeDataConnection.ImportType.Contains("Statistics") && control != null && apigeeDataConnection.Function != null)
                        {
                            foreach (var fun in apigeeDataConnection.Function)
                            {
                                control.DataSet?.Select(fun);
                            }
                            Cntx.PutValue(aView.BaseReference, "Functions", new AlfaStrArray(apigeeDataConnection?.Function));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Get the execution instructions
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetExecutionIns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Reads the stored wrapper from the scheme and takes the names of all its data
                // connections for the list.
                var _executionIns = Utility.GetExecIns(scheme);
                var strList = _executionIns?.DataConnections?.Select(s => s.DataConnection)?.ToList();
                // Null when the scheme has no stored wrapper or the wrapper has no connection
                // list; the control is then left unfilled.
                if (strList == null )
                {
                    return ;
                }

                AlfaStrArray _oDataSetInitList = new AlfaStrArray(strList); 

                AlfaDataSet oDataSet = Cntx.CreateStringDataSet(_oDataSetInitList, bSort: true, bEmptyLine: false, bTranslate: false);
                // EditDataConnection holds the name of the stored connection being edited; it is
                // kept selected in the rebuilt list.
                string selEnv = Cntx.GetStrValue(aView.BaseReference, "EditDataConnection"); // the current string
                if (!string.IsNullOrWhiteSpace(selEnv))
                {
                    Cntx.PutValue(aView.BaseReference, "EditDataConnection", selEnv);
                    oDataSet.Select(selEnv, true);

                }
                aCtrl.DataSet = oDataSet;

            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// import type click listener
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnImportFileTypeClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Enables the statistics controls exactly when Statistics is among the chosen import
            // types, and disables them otherwise.
            var importType = Cntx.GetStrArrayValue(aView.BaseReference, "ImportType");
            if (importType != null && importType.Contains("Statistics"))
            {
                EnableControls(aView, true);
            }
            else
            {
                EnableControls(aView, false);
            }
        }

        /// <summary>
        /// Listener for remove data connection
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnRemoveDataConnectionClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Nothing is removed when no data connection is selected, but the save and form
                // reset below still run.
                string selectedDataConnection = aView.GetControlValue("rbgDataConnectionList");
                if (!string.IsNullOrWhiteSpace(selectedDataConnection))
                {
                    ApigeeDataConnectionWrraper _executionIns = Utility.GetExecIns(scheme);
                    // Every stored entry with the selected name is removed, and then the whole
                    // remaining list is serialized again.
                    _executionIns.DataConnections.RemoveAll(s => s.DataConnection.Equals(selectedDataConnection));
                    string jsonString = JsonConvert.SerializeObject(_executionIns);

                    ADIF_XmlImportSet importSet = null;
                    // The assistant's import set is the item with a non-blank Assistant; if
                    // several match, the last one wins.
                    foreach (ADIF_BaseObject bObject in scheme.Items)
                    {
                        if (!string.IsNullOrWhiteSpace(bObject.Assistant))
                        {
                            importSet = (ADIF_XmlImportSet)bObject;
                        }
                    }
                    // The new JSON replaces the previous instructions in full.
                    importSet.ExecutionInstructions = jsonString;
                }

                // After saving, the form is cleared and the statistics controls are disabled,
                // leaving no entry in edit.
                SaveChanges();
                ClearValues(aView);
                EnableControls(aView, false);

            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Listener for data connection
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnDataConnectionListClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Copies the selected stored entry into the form fields; an empty selection resets
                // the form instead.
                string selectedDataConnection = aView.GetControlValue("rbgDataConnectionList");
                if (!string.IsNullOrWhiteSpace(selectedDataConnection))
                {
                    var executionIns = Utility.GetExecIns(scheme);
                    var apigeeDataConnection = executionIns.DataConnections.FirstOrDefault(s => s.DataConnection.Equals(selectedDataConnection));
                    // setting import filters
                    AlfaControl control = (AlfaControl)aView.FindControl("ccbImportType");
                    if (control != null)
                    {
                        // Each value is written only when its control exists on the view.
                        Cntx.PutValue(aView.BaseReference, "ImportType", new AlfaStrArray(apigeeDataConnection.ImportType));
                    }

                    control = (AlfaControl)aView.FindControl("editDataConnection");
                    if (control != null)
                    {
                        Cntx.PutValue(aView.BaseReference, "DataConnection", apigeeDataConnection.DataConnection);
                    }

                    // setting the statistics fill tab
                    if (apigeeDataConnection.ImportType != null && apigeeDataConnection.ImportType.Contains("Statistics"))
                    {
                        EnableControls(aView, true);
                        control = (AlfaControl)aView.FindControl("ccbEnvironment");
                        if (control != null)
                        {
                            Cntx.PutValue(aView.BaseReference, "Environment", new AlfaStrArray(apigeeDataConnection.Environment));
                        }

                        control = (AlfaControl)aView.FindControl("cbTimeUnit");
                        if (control != null)
                        {
                            // TimeUnit is recorded as a one-element string array here, while the
                            // save handler reads it back as a single string.
                            Cntx.PutValue(aView.BaseReference, "TimeUnit", new AlfaStrArray(apigeeDataConnection.TimeUnit));
                        }

                        control = (AlfaControl)aView.FindControl("editTransactionHistoryPeriod");
                        if (control != null)
                        {
                            Cntx.PutValue(aView.BaseReference, "TransactionHistoryPeriod", apigeeDataConnection.TransactionHistoryPeriod);
                        }

                        control = (AlfaControl)aView.FindControl("mmFilterQuery");
                        if (control != null)
                        {
                            Cntx.PutValue(aView.BaseReference, "Filter", apigeeDataConnection.Filter);
                        }
                    }
                    else
                    {
                        // Entries of other import types clear the statistics values; Filter,
                        // Dimension, Metric and Functions are left as they were.
                        Cntx.ClearValue(aView.BaseReference, "Environment");
                        Cntx.ClearValue(aView.BaseReference, "TimeUnit");
                        Cntx.ClearValue(aView.BaseReference, "TransactionHistoryPeriod");
                        EnableControls(aView, false);
                    }
                }
                else
                {
                    // With no stored connection selected, every form value and message is cleared.
                    ClearValues(aView);
                    EnableControls(aView, false);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Listener for save data connection
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        /// <exception cref="Exception"></exception>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnSaveDataConnectionClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Created before the try block; a missing stored wrapper is replaced by a new empty
            // one below.
            var existExecIns = new ApigeeDataConnectionWrraper();
            var apigeeDataConnection = new ApigeeDataConnection();
            try
            {
                string json = null;
                // Builds the entry from the recorded form values; list fields are null when
                // nothing is recorded.
                apigeeDataConnection.Connection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                apigeeDataConnection.DataConnection = Cntx.GetStrValue(aView.BaseReference, "DataConnection");
                apigeeDataConnection.Dimension = Cntx.GetStrArrayValue(aView.BaseReference, "Dimension")?.ToList();
                apigeeDataConnection.EditDataConnection = Cntx.GetStrValue(aView.BaseReference, "EditDataConnection");
                apigeeDataConnection.Environment = Cntx.GetStrArrayValue(aView.BaseReference, "Environment")?.ToList();
                apigeeDataConnection.Filter = Cntx.GetStrValue(aView.BaseReference, "Filter");
                apigeeDataConnection.Function = Cntx.GetStrArrayValue(aView.BaseReference, "Functions")?.ToList();
                apigeeDataConnection.ImportType = Cntx.GetStrArrayValue(aView.BaseReference, "ImportType")?.ToList();
                apigeeDataConnection.Metric = Cntx.GetStrArrayValue(aView.BaseReference, "Metric")?.ToList();
                apigeeDataConnection.TransactionHistoryPeriod = Cntx.GetIntValue(aView.BaseReference, "TransactionHistoryPeriod");
                apigeeDataConnection.TimeUnit = Cntx.GetStrValue(aView.BaseReference, "TimeUnit");

                // validate input
                ValidateInput(apigeeDataConnection);

                // updated the imports
                ADIF_ImportScheme _tmpScheme = new ADIF_ImportScheme();
                // Template scheme whose import sets and entries are merged into the current scheme
                // on every save.
                AlfaXmlObject tmpXmlObject = Helpers.CommonUtils.GetXmlObject(Cntx, "ApigeeImportScheme");
                _tmpScheme.ReadFromXml(tmpXmlObject.XmlDef);
                existExecIns = Utility.GetExecIns(scheme) ?? new ApigeeDataConnectionWrraper();
                // A blank EditDataConnection means a new entry, and a duplicate name is rejected
                // with an error on the view. The name check uses exact, case-sensitive string
                // matching.
                if (string.IsNullOrWhiteSpace(apigeeDataConnection.EditDataConnection))
                {
                    if (existExecIns.DataConnections.Select(s => s.DataConnection).Contains(apigeeDataConnection.DataConnection))
                    {
                        aView.ErrorState.SetError(ExtensionsTr.Translate("The data connection name already exists."));
                        return;
                    }
                    existExecIns.DataConnections.Add(apigeeDataConnection);
                }
                else
                {
                    // Edit path: the entry stored under the old name is removed and the new one
                    // added, so the entry can be renamed. For example, editing "Prod" with
                    // DataConnection "Prod2" replaces Prod with Prod2.
                    existExecIns.DataConnections.RemoveAll(s => s.DataConnection.Equals(apigeeDataConnection.EditDataConnection));
                    existExecIns.DataConnections.Add(apigeeDataConnection);
                }

                json = JsonConvert.SerializeObject(existExecIns);

                ADIF_XmlImportSet importSet = null;
                // Finds the assistant's import set in the scheme, taking the last item with a
                // non-blank Assistant.
                foreach (ADIF_BaseObject bObject in scheme.Items)
                {
                    if (!string.IsNullOrWhiteSpace(bObject.Assistant))
                    {
                        importSet = (ADIF_XmlImportSet)bObject;
                    }
                }
                // For each template import set, entries with the same name in the existing set are
                // replaced by the template's and other entries are kept. Without an existing set,
                // the template set is added with this handler's Assistant so later saves and
                // removes find it.
                foreach (ADIF_XmlImportSet importSetTmp in _tmpScheme.Items)
                {
                    if(importSet != null)
                    {
                        // ToArray takes a copy so entries can be removed from importSet.Entries
                        // while looping.
                        foreach (ADIF_ImportEntry item in importSet.Entries.ToArray())
                        {
                            if (importSetTmp.Entries.FindByName(item.Name) != null)
                            {
                                importSet.Entries.Remove(item);
                            }
                        }
                        importSet.ExecutionInstructions = json;
                        importSet.Entries.AddRange(importSetTmp.Entries);
                    }
                    else
                    {
                        importSetTmp.ExecutionInstructions = json;
                        importSetTmp.Assistant = scheme.Assistant;
                        scheme.Items.Add(importSetTmp);
                    }
                }

                // The scheme takes the assembly name and class of the template.
                scheme.AssemblyName = _tmpScheme.AssemblyName;
                scheme.AssemblyClass = _tmpScheme.AssemblyClass;

                ((ADIF_ImportScheme)scheme).ImportDataRequired = false;

                // The scheme is saved, the form is cleared and the statistics controls are
                // disabled, ready for the next entry.
                SaveChanges();
                ClearValues(aView);
                EnableControls(aView, false);

            }
            catch (Exception ex)
            {
                ShowErrorMsg(aView, ex);
            }
        }

        /// <summary>
        /// Checks, in order, the data connection name, the connection, at least one import type
        /// and, for Statistics, at least one environment, metric and function. It throws an
        /// Exception with a translated message at the first failure. Dimensions, time unit, history
        /// period and filter are not checked.
        /// </summary>
        private void ValidateInput(ApigeeDataConnection apigeeDataConnection)
        {
            if(string.IsNullOrWhiteSpace(apigeeDataConnection.DataConnection))
            {
                throw new Exception(ExtensionsTr.Translate("Provide a valid data connection name."));
            }
            if (string.IsNullOrWhiteSpace(apigeeDataConnection.Connection))
            {
                throw new Exception(ExtensionsTr.Translate("A connection must be selected to close the assistant."));
            }
            if (apigeeDataConnection.ImportType == null || apigeeDataConnection.ImportType.Count == 0)
            {
                throw new Exception(ExtensionsTr.Translate("Select at least one import filter type."));
            }
            if (apigeeDataConnection.ImportType.Contains("Statistics"))
            {
                if (apigeeDataConnection.Environment == null || apigeeDataConnection.Environment.Count == 0)
                {
                    throw new Exception(ExtensionsTr.Translate("To import Statistics Data, go to the tab 'Statistics Filters' and select at least one environment in the 'Select Environment' selection list."));
                }
                if (apigeeDataConnection.Metric == null || apigeeDataConnection.Metric.Count == 0)
                {
                    throw new Exception(ExtensionsTr.Translate("To import Statistics Data, go to the tab 'Statistics Filters' and select at least one metric in the 'Select Metrics' selection list."));
                }
                if (apigeeDataConnection.Function == null || apigeeDataConnection.Function.Count == 0)
                {
                    throw new Exception(ExtensionsTr.Translate("To import Statistics Data, go to the tab 'Statistics Filters' and select at least one metric in the 'Select Functions' selection list."));
                }
                
            }
        }

        /// <summary>
        /// Enables or disables the seven statistics controls together; FindControl is expected to
        /// find each of them on the view.
        /// </summary>
        private void EnableControls(IAlfaView aView, bool status)
        {
            aView.FindControl("ccbEnvironment").Enabled = status;
            aView.FindControl("clbDimension").Enabled = status;
            aView.FindControl("clbMetrics").Enabled = status;
            aView.FindControl("ccbFunction").Enabled = status;
            aView.FindControl("editTransactionHistoryPeriod").Enabled = status;
            aView.FindControl("cbTimeUnit").Enabled = status;
            aView.FindControl("mmFilterQuery").Enabled = status;
        }

        /// <summary>
        /// Clears all eleven form values that OnSaveDataConnectionClick reads and empties both
        /// message areas, so no stale entry is saved by mistake.
        /// </summary>
        private void ClearValues(IAlfaView aView)
        {
            Cntx.ClearValue(aView.BaseReference, "EditDataConnection");
            Cntx.ClearValue(aView.BaseReference, "Connection");
            Cntx.ClearValue(aView.BaseReference, "DataConnection");
            Cntx.ClearValue(aView.BaseReference, "Dimension");
            Cntx.ClearValue(aView.BaseReference, "Environment");
            Cntx.ClearValue(aView.BaseReference, "Functions");
            Cntx.ClearValue(aView.BaseReference, "ImportType");
            Cntx.ClearValue(aView.BaseReference, "TransactionHistoryPeriod");
            Cntx.ClearValue(aView.BaseReference, "Metric");
            Cntx.ClearValue(aView.BaseReference, "TimeUnit");
            Cntx.ClearValue(aView.BaseReference, "Filter");
            ClearErrorMsg(aView);
        }

        /// <summary>
        /// Shows the combined text of the whole exception chain in both message controls, clearing
        /// lstDisplayMessages before each call.
        /// </summary>
        private void ShowErrorMsg(IAlfaView aView, Exception exp)
        {
            lstDisplayMessages.Clear();
            ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the Apigee import entries: ") + exp.GetCombinedMessageFromAllExceptions(), aView, msgType: MessageType.Error);
            lstDisplayMessages.Clear();
            ShowProcessingMessage("htmProcessingMessage2", ExtensionsTr.Translate("Error while creating the Apigee import entries: ") + exp.GetCombinedMessageFromAllExceptions(), aView, msgType: MessageType.Error);
        }

        /// <summary>
        /// Empties the shared message list and both HTML message controls, clearing data and
        /// source.
        /// </summary>
        private void ClearErrorMsg(IAlfaView aView)
        {
            lstDisplayMessages.Clear();
            AlfaControl ctrl = (AlfaControl)aView.FindControl("htmProcessingMessage");
            AlfaControl ctrl2 = (AlfaControl)aView.FindControl("htmProcessingMessage2");
            ctrl.ClearData();
            ctrl2.ClearData();
            ctrl.HtmlSource = string.Empty;
            ctrl2.HtmlSource = string.Empty;
        }

        /// <summary>
        /// true starts the in-memory transaction and false commits it; the rollback on cancel is
        /// done directly in OnExitView.
        /// </summary>
        private void UpdateInMemoryTransaction(bool bStart)
        {
            if (bStart)
                Cntx.StartTransaction();
            else
                Cntx.EndTransaction(bCommit: true);
        }

    }
}
