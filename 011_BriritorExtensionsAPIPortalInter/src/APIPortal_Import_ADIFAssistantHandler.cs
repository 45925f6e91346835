using System;
using Briritor.Extensions.Helpers;
using System.Linq;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.APIPortalInterface;

namespace Briritor.Extensions.APIPortalInterface
{
    /// <summary>
    /// This class is the handler for the ADIF assistant. 
    /// It runs on assistant execution when all necessary data is published by the assistant
    /// The handler cannot access the GUI directly, but rather it uses the pre-processing 
    /// methods to prepare the data passed to the handler, and the post-processing methods
    /// to consume the result of the handler.
    /// </summary>
    public class APIPortal_Import_ADIFAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Overrides the standard preprocessing of the handler and reports no error.
        /// In this scenario the scheme object is not empty, since we use an existing scheme, the XO APIPortalImportScheme. 
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            // No validation happens before start; the assistant works on the existing scheme
            // rather than a new one.
            return new QuanoLix.ErrorState();
        }

        /// <summary>
        /// This method is executed each time the assistant is started.
        /// </summary>
        /// <param name="aView"></param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
            // This adjusts the import scheme as soon as we enter the view.
            // Therefore, we don't care if the transaction is saved or rolled back after the assistant is closed.        
            CreateSchemeCopy();
            UpdateInMemoryTransaction(true);
        }

        /// <summary>
        /// This method is executed after the GUI is preprocessed and before the GUI is postprocessed each time the assistant is executed.
        /// </summary>
        /// <param name="aView"></param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled or failed assistant leaves the scheme untouched and rolls the open transaction back.
            if (bRes == false)
            {
                Cntx.EndTransaction(false);
                return;
            }

            try
            {
                string _translators = null;
                // The connection is checked before anything else so the user gets the more basic
                // error first.
                var _connectionName = Cntx.GetStrValue(aView.BaseReference, APIPortal_Assistant.Connection);
                if (string.IsNullOrWhiteSpace(_connectionName))
                {
                    throw new Exception(ExtensionsTr.Translate("A connection must be selected to close the assistant."));
                }

                var _lsDataConNames = Cntx.GetStrArrayValue(aView.BaseReference, APIPortal_Assistant.DataConnections).ToCommaString();
                var tempScheme = new ADIF_ImportScheme();
                QuanoLix.AlfaXmlObject xmlObj = CommonUtils.GetXmlObject(Cntx, "APIPortalImportScheme");
                tempScheme.ReadFromXml(xmlObj.XmlDef);

                // The scheme template is read before this check, so a missing template object
                // fails ahead of an empty selection.
                if (string.IsNullOrWhiteSpace(_lsDataConNames))
                {
                    throw new Exception(ExtensionsTr.Translate("You must select at least one data connection."));
                }

                // The stored instructions take the form "connection.dc1,dc2", for example
                // "Portal1.Sales,HR". The prefill methods split on the dot and then on commas to
                // restore the selection, so neither a connection name nor a data connection name
                // may contain a dot.
                _translators = _connectionName + "." + _lsDataConNames;

                var config = APIPortalConfig.GetConfig(Cntx, _translators);
                var _selectedDataConNames = _lsDataConNames.Split(',');
                // Collects the import types of the selected data connections; template entries are
                // kept only when their ExecutionInstructions match one of these types.
                string[] _selectedValidationTrans = config.CurrentDataConnection.DataImport.DataConnectivityInfo.DataConnection.Where(dc => _selectedDataConNames.Contains(dc.Name))?.SelectMany(dc => dc.Import).ToList().Select(lsImp => lsImp.Type).ToArray();

                ADIF_XmlImportSet existingImportSet = null;
                // Search for a `XMLImportSet` entry that has been defined by the assistant. This is
                // identified by that the `Assistant` property is set.
                foreach (ADIF_BaseObject entry  in scheme.Items)
                {
                    // No break here, so if several items carry an Assistant value, the last one is
                    // used.
                    if (!string.IsNullOrWhiteSpace(entry.Assistant))
                    {
                        existingImportSet = (ADIF_XmlImportSet)entry;
                    }
                }

                foreach (ADIF_XmlImportSet iSet in tempScheme.Items)
                {
                    // Remove entries not related to selected XMLs
                    foreach (ADIF_Entry importEntry in iSet.Entries.ToArray())
                    {
                        if (!_selectedValidationTrans.Contains(importEntry.ExecutionInstructions))
                        {
                            iSet.Entries.Remove(importEntry);
                        }
                    }

                    // If exist remove the duplicate entries from the existing ImportSet
                    if (existingImportSet != null)
                    {
                        // Entries with the same name as a template entry are dropped first, so
                        // re-running the assistant replaces them instead of adding duplicates.
                        foreach (ADIF_Entry entry in existingImportSet.Entries.ToArray())
                        {
                            if (iSet.Entries.FindByName(entry.Name) != null)
                            {
                                existingImportSet.Entries.Remove(entry);
                            }
                        }

                        // This is overwritten on every template import set, so each one ends up
                        // with the same value.
                        existingImportSet.ExecutionInstructions = _translators;
                        // Append the entries from the template file to the existing `ImportSet` defined by the assistant.
                        existingImportSet.Entries.AddRange(iSet.Entries);
                    }
                    else
                    {
                        // Set execution instructions & Assistant as we want to identify this entry later, such as when
                        // re-running the assistant.
                        iSet.ExecutionInstructions = _translators;
                        // The Assistant value is what the next run and the prefill methods use to
                        // find this import set again.
                        iSet.Assistant = scheme.Assistant;
                        scheme.Items.Add(iSet);
                    }
                }

                scheme.AssemblyName = tempScheme.AssemblyName;
                scheme.AssemblyClass = tempScheme.AssemblyClass;
                ((ADIF_ImportScheme)scheme).ImportDataRequired = false;
                scheme.Description = string.Format(ExtensionsTr.Translate("This import scheme will be executed for the connection {0} and more specifically the following data connection(s): {1}."), _connectionName, _lsDataConNames);
                // Changes are saved before the transaction opened in OnEnterView is ended.
                SaveChanges();
                UpdateInMemoryTransaction(false);
                SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed."));
            }
            catch (Exception ex)
            {
                // Any failure, including the two validation messages above, is reported on the
                // view instead of being rethrown.
                aView.ErrorState.SetError(ExtensionsTr.Translate("Error while creating the API Portal import entries: ") + ex.GetCombinedMessageFromAllExceptions());
            }
        }

        /// <summary>
        /// Fills the connection list with only those connections that name a database connection;
        /// the others are reported to the user as removed.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            var info = new List<string>();
            try
            {
                var _config = APIPortalConfig.GetConfig(Cntx, false);

                AlfaStrArray _oDataConNameArray = new AlfaStrArray { CaseInsensitive = true };
                _config.APIPortalConnections.APIPortalConnection.ForEach(item =>
                {
                    if (string.IsNullOrWhiteSpace(item.databaseConnectionName))
                    {
                        info.Add(item.Name);
                    }
                    else
                    {
                        _oDataConNameArray.Add(item.Name);
                    }
                });

                var ds = Cntx.CreateStringDataSet(_oDataConNameArray, true, false, false);
        
                var lsScheme = new List<string>();
                // Search the API portal connection from the import scheme
                foreach (ADIF_BaseObject entry  in scheme.Items)
                {
                    // This throws if an item has no Assistant value. There is no break, so the
                    // last matching item wins.
                    if (entry.Assistant.Equals(scheme.Assistant))
                    {
                        lsScheme = entry.ExecutionInstructions?.Split('.').ToList();
                    }
                }

                // Preselects the connection saved by an earlier run of the assistant, which is the
                // part before the dot.
                if (lsScheme?.Count > 0)
                {
                    ds.Select(lsScheme[0]);
                    Cntx.PutValue(aView.BaseReference, "Connection", lsScheme[0]);
                }

                aCtrl.DataSet = ds;
                
                if(info.Count > 0)
                {
                    ShowProcessingMessage("htmProcessingMessage", "API Portal connection(s) " + string.Join(",", info) + " has/have been removed due to the lack of a corresponding API Portal Integration Connection object.",  aView, MessageType.Info);
                }
            }
            catch (Exception ex)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the API Portal import entries. Failed to fetch connection name ") + ex.GetCombinedMessageFromAllExceptions(), aView);
            }
        }


        /// <summary>
        /// Updates the Data Connections select control.
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnectionsNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The selection is cleared every time the connection list is refreshed; it is
                // restored below only when the chosen connection matches the saved one.
                Cntx.ClearValue(aView.BaseReference, APIPortal_Assistant.DataConnections);
                aCtrl.DataSet.Clear();
                var config = APIPortalConfig.GetConfig(Cntx, false);
                var _connectionName = Cntx.GetStrValue(aView.BaseReference, APIPortal_Assistant.Connection);
                if (string.IsNullOrWhiteSpace(_connectionName))
                {
                    return;
                }

                
                
                var _oDataConName = new AlfaStrArray { CaseInsensitive = true };
                // SingleOrDefault throws if two connections share the same name, and the
                // comparison is case-sensitive.
                var connection = config?.APIPortalConnections.APIPortalConnection?.Where(c => c.Name.Equals(_connectionName)).SingleOrDefault();
                if (connection == null)
                {
                    throw new AlfaDataGetterException(ExtensionsTr.Translate("Define a valid connection in the XML object APIPortalConfig."));
                }
                else
                {
                    if (connection.DataImport == null)
                        throw new Exception(ExtensionsTr.Translate("You must define the XML element 'DataImport' in in the XML object APIPortalConfig."));
                    foreach (DataConnection dc in connection.DataImport.DataConnectivityInfo.DataConnection)
                    {
                        _oDataConName.Add(dc.Name);
                    }
                }
                
                var ds = Cntx.CreateStringDataSet(_oDataConName, false, false, false);

                var lsScheme = new List<string>();
                // Search the API portal connection from the import scheme
                foreach (ADIF_BaseObject entry  in scheme.Items)
                {
                    if (entry.Assistant.Equals(scheme.Assistant))
                    {
                        lsScheme = entry.ExecutionInstructions?.Split('.').ToList();
                        break;
                    }
                }

                // A second part exists only when the saved instructions contain a dot followed by
                // the data connections.
                if (lsScheme?.Count > 1)
                {
                    List<string> lsDataCon = lsScheme[1].Split(',').ToList();
                    AlfaStrArray selecteddcs = new AlfaStrArray();

                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        // Saved data connections are preselected only when the current connection
                        // is the same one they were saved for.
                        if (lsDataCon.Contains(ds.Rows[i].GetString(0))&& _connectionName.Equals(lsScheme[0]))
                        {
                            ds.Rows[i].IsSelected = true;
                            selecteddcs.Add(ds.Rows[i].GetString(0));
                        }
                    }
                    Cntx.PutValue(aView.BaseReference, APIPortal_Assistant.DataConnections, selecteddcs);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the Portal import entries ") + ex.GetCombinedMessageFromAllExceptions(), aView);
            }
        }

        // Begins a transaction or ends it (depends on the 'bStart' parameter).
        private void UpdateInMemoryTransaction(bool bStart)
        {
            // Ending the transaction commits it; OnEnterView opens it and OnExitView ends it only
            // after a successful save.
            if (bStart) Cntx.StartTransaction();
            else Cntx.EndTransaction(true);
        }
    }
}
