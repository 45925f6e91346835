using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// This class handles the editor (dialog) controls events
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class webMethodsIS_Editor : ArtifactEditorHandler
    {
        /// <summary>
        /// Fills the connection drop-down with every configured server connection name, in
        /// configuration order, and preselects the value stored in the Connection property.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                webMethodsISConfig config = webMethodsISImportInvoker.GetConfigFromContext(Cntx, false);
                var resultStrArray = new AlfaStrArray();
                // Throws when the configuration or its connection list is null; the catch turns
                // that into an alert.
                for (int i = 0; i < config.wMISConnections.wMISConnection.Count; i++)
                {
                    resultStrArray.Add(config.wMISConnections.wMISConnection[i].Name);
                }
                var resultNames = Cntx.CreateStringDataSet(resultStrArray);
                string cNames = Cntx.GetStrValue(aView.BaseReference, "Connection");
                resultNames.Select(cNames, true);
                aCtrl.DataSet = resultNames;
            }
            catch (Exception aEx)
            {
                aView.ErrorState.Set(aEx, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the data connections of the server connection chosen in the Connection control,
        /// or of the first configured one when none is chosen.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl) 
        {
            var connectionNamesList = new List<string>();
            try
            {   
                webMethodsISConfig _config = webMethodsISImportInvoker.GetConfigFromContext(Cntx, false);
                // Names are gathered case-insensitively.
                var resultNames = new AlfaStrArray() { CaseInsensitive = true };

                // SingleOrDefault throws when two connections share the chosen connection's name,
                // and FirstOrDefault yields null on an empty list, so both cases end in the catch
                // below.
                string chosenName = Cntx.GetStrValue(aView.BaseReference, "Connection");
                var connect = _config?.wMISConnections.wMISConnection?.SingleOrDefault(c => c.Name.Equals(string.IsNullOrWhiteSpace(chosenName) ? _config.wMISConnections.wMISConnection.FirstOrDefault().Name : chosenName));
                // connect is null when no configuration exists, so this line throws and the error
                // message is shown instead of a list.
                foreach (DataConnection data in connect.dataImport.dataConnectivityInfo.dataConnection)
                {
                    resultNames.Add(data.Name);
                }
                var dataSet = Cntx.CreateStringDataSet(resultNames);
                // The list is always empty here, so the selection branch never runs and no value
                // is written back.
                var selectedItems = new List<string>();
                if(selectedItems?.Count>0)
                {
                    dataSet.Select(selectedItems[0], true);
                    Cntx.PutValue(aView.BaseReference, webMethodIS_Assistant.Connection, selectedItems[0]);
                }
                aCtrl.DataSet = dataSet;
            }
            catch (Exception aEx)
            {
                this.ShowProcessingMessage("htmProcessingMessage", "Error while creating the webMethods IS Integration import entries. Failed to fetch connection name ".Translate() + aEx.GetCombinedMessageFromAllExceptions(), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Rebuilds the data-connection multi-select for the chosen connection (or the first
        /// configured one when none is chosen), clearing any stored selection first.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnectionsNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // This clears values from the multi-select control to ensure the selection is updated properly.
                Cntx.ClearValue(aView.BaseReference, webMethodIS_Assistant.DataConnections);

                // This prevents the control from retaining the selection.
                aCtrl.DataSet.Clear();
                // The stored selection and the control rows are cleared before this point, so a
                // failure below leaves the control empty.
                webMethodsISConfig _config = webMethodsISImportInvoker.GetConfigFromContext(Cntx, false);
                var _connectionName = Cntx.GetStrValue(aView.BaseReference, "Connection");
                if (string.IsNullOrWhiteSpace(_connectionName))
                    _connectionName = _config.wMISConnections.wMISConnection.FirstOrDefault().Name;
                if(string.IsNullOrWhiteSpace(_connectionName))
                {
                    // The cleared selection stays cleared when no connection name is available.
                    return; // Exit if no connection specified
                }
               
                var resultNames = new AlfaStrArray() { CaseInsensitive = true };
                // Matches the name exactly and case-sensitively; duplicate names throw and reach
                // the catch.
                var connect = _config?.wMISConnections.wMISConnection?.SingleOrDefault(c => c.Name.Equals(_connectionName));
                if (connect == null)
                    return;

                foreach (DataConnection data in connect.dataImport.dataConnectivityInfo.dataConnection)
                {
                    resultNames.Add(data.Name);
                }
                var dataSet = Cntx.CreateStringDataSet(resultNames, false);
                // Always empty, so the branch below never runs; it expects the connection name at
                // index 0 and a comma-separated selection at index 1.
                var selectedItems = new List<string>();
                if (selectedItems?.Count > 1)
                {
                    List<string> selectedRecords = selectedItems[1].Split(',').ToList();
                    AlfaStrArray selectedDataConnections = new AlfaStrArray();
                    for (var i = 0; i < dataSet.Rows.Count; i++)
                    {
                        // Rows are marked selected only when the stored connection name equals the
                        // current one, so a selection saved for another connection is not
                        // restored.
                        if (selectedRecords.Contains(dataSet.Rows[i].GetString(0, true)) && _connectionName.Equals(selectedItems[0]))
                        {
                            dataSet.Rows[i].IsSelected = true;
                            selectedDataConnections.Add(dataSet.Rows[i].GetString(0, true));
                        }
                    }

                    Cntx.PutValue(aView.BaseReference, webMethodIS_Assistant.DataConnections, selectedDataConnections);
                }
                aCtrl.DataSet = dataSet;
            }
            catch (Exception aEx)
            {
                this.ShowProcessingMessage("htmProcessingMessage", "Error while creating the webMethods IS import entries ".Translate() + aEx.GetCombinedMessageFromAllExceptions(), aView, MessageType.Error);
            }
        }
    }
}
