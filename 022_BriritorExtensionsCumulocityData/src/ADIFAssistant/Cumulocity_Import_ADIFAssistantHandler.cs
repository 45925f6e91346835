/*
 * Drives a host assistant that adds Cumulocity import entries to an ADIF import scheme. Entering
 * the view calls the inherited setup and opens a context transaction. Two control-data handlers
 * then fill the connection list and, for the chosen connection, its data-connection list. Both
 * pre-select values parsed back out of a saved item's ExecutionInstructions. Leaving the view
 * either ends the transaction without keeping changes, or merges template entries from the stored
 * CumulocityImportEntrySchemes XML into the scheme, stamps them with a
 * "connection.dataConnections" string, saves and commits. The inherited scheme field and the
 * view's Connection and DataConnections columns are the state these handlers share.
 */
using Briritor.Extensions.CumulocityDataGetter.Model;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using ITPlanSolution;

namespace Briritor.Extensions.CumulocityDataGetter.ADIFAssistant
{
    public class Cumulocity_Import_ADIFAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Nothing is checked before the assistant starts; an empty ErrorState lets it go ahead.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            return new ErrorState();
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            //call inherited method
            Init(aView);
            CreateSchemeCopy();
            // The transaction opened here is closed only in OnExitView: ended with false when the
            // view is cancelled, and with true after a successful save.
            UpdateInMemoryTransaction(true);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes means the view was left without confirming, so nothing is merged and
            // the transaction ends without keeping changes.
            if (!bRes)
            {
                this.Cntx.EndTransaction(false);
                return;
            }

            try
            {
                // Built as the connection name, a dot, then the data connection list; e.g.
                // connection "Main" with data connections D1 and D2 gives "Main.D1,D2", which both
                // OnGetControlData handlers split on the dot to restore the selection.
                string system = null;
                string cn = Cntx.GetStrValue(aView.BaseReference, Cumulocity_DBConnection_Columns.Connection);
                if (string.IsNullOrWhiteSpace(cn))
                    throw new Exception(ExtensionsTr.Translate("A connection must be selected to close the assistant.", true));

                // The chosen data connection names as one string; GetDataConnectionsNames later
                // splits the stored form on commas to pre-select them again.
                var dataConnections = Cntx.GetStrArrayValue(aView.BaseReference, Cumulocity_DBConnection_Columns.DataConnections).ToCommaString();

                ADIF_ImportScheme importScheme = new ADIF_ImportScheme();
                // The template import sets are read from the stored CumulocityImportEntrySchemes
                // XML object; each set in it is either merged into or added to scheme below.
                AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(Cntx, "CumulocityImportEntrySchemes");
                importScheme.ReadFromXml(xmlObject.XmlDef);

                // Processing stops when no data connection is chosen.
                if (string.IsNullOrWhiteSpace(dataConnections))
                    throw new Exception(ExtensionsTr.Translate("You must select at least one data connection.", true));
                else
                    system = cn + "." + dataConnections;

                // If several items carry an assistant, the last one found is the set that gets
                // merged into.
                ADIF_XmlImportSet importSetToBeMerged = null;
                //Find the XmlImportSet to be merged
                foreach (ADIF_BaseObject item in scheme.Items)
                    if (!string.IsNullOrWhiteSpace(item.Assistant))//find the import set to be merged
                        importSetToBeMerged = (ADIF_XmlImportSet)item;

                // When an assistant set already exists, template entries replace entries of the
                // same name and all other entries are kept; otherwise the template set itself is
                // added to scheme and tagged with the scheme's assistant, so a later run finds it
                // as the set to merge into.
                foreach (ADIF_XmlImportSet setFromSchemeToBeSelected in importScheme.Items)
                {
                    if (importSetToBeMerged != null)//if we've already selected one for the client, we need to merge them
                    {
                        // Iterates a snapshot, so entries can be removed from the live collection
                        // inside the loop.
                        foreach (ADIF_Entry selectedEntry in importSetToBeMerged.Entries.ToArray())
                        {
                            if (setFromSchemeToBeSelected.Entries.FindByName(selectedEntry.Name) != null)
                                importSetToBeMerged.Entries.Remove(selectedEntry);
                        }
                        importSetToBeMerged.ExecutionInstructions = system;
                        importSetToBeMerged.Entries.AddRange(setFromSchemeToBeSelected.Entries);
                    }
                    else
                    {
                        setFromSchemeToBeSelected.ExecutionInstructions = system;
                        setFromSchemeToBeSelected.Assistant = scheme.Assistant;
                        scheme.Items.Add(setFromSchemeToBeSelected);
                    }
                }
                // Assembly details come from the template; the cast below expects scheme to be an
                // ADIF_ImportScheme and otherwise throws into the catch.
                scheme.AssemblyName = importScheme.AssemblyName;
                scheme.AssemblyClass = importScheme.AssemblyClass;
                ((ADIF_ImportScheme)scheme).ImportDataRequired = false;
                scheme.Description = string.Format(ExtensionsTr.Translate("This import scheme will be executed for the connection {0} and more specifically the following data connection(s): {1}.", true), cn, dataConnections);

                //perform any changes to scheme items before saving Changes
                SaveChanges();

                // Committed only after SaveChanges returns; an exception before this point skips
                // both and is reported on the view's ErrorState instead.
                UpdateInMemoryTransaction(false);

                SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true));
            }
            catch (Exception ex)
            {
                aView.ErrorState.SetError(ExtensionsTr.Translate("Error while creating the Cumulocity import entries: ", true) + ex.GetCombinedMessageFromAllExceptions());
            }
        }

        /// <summary>
        /// Lists every configured Cumulocity connection and, when an item of this assistant holds
        /// ExecutionInstructions, selects its connection part and writes it to the Connection
        /// column, which GetDataConnectionsNames reads. Failures become a warning message rather
        /// than an error.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                Model.CumulocityConfig xmlconfig = CumulocityConfig.GetConfig(Cntx);
                AlfaStrArray oDataConNameArray = new AlfaStrArray();
                oDataConNameArray.CaseInsensitive = true;

                xmlconfig.CumulocityConnection.ForEach(item =>
                {
                    oDataConNameArray.Add(item.Name);
                });

                AlfaDataSet dataSet = Cntx.CreateStringDataSet(oDataConNameArray, true, false, false);

                List<string> retrieved_data = new List<string>();

                // With several matching items, the ExecutionInstructions of the last one is used.
                foreach (ADIF_BaseObject item in scheme.Items)
                {
                    // Items without an assistant are skipped.
                    if (item.Assistant.Equals(scheme.Assistant))
                        retrieved_data = item.ExecutionInstructions?.Split('.')?.ToList();
                }

                // The null-conditional also covers a null list, since a null Count compared with 0
                // is false; e.g. "Main.D1,D2" selects "Main".
                if (retrieved_data?.Count > 0)
                {
                    dataSet.Select(retrieved_data[0], true);
                    this.Cntx.PutValue(aView.BaseReference, Cumulocity_DBConnection_Columns.Connection, retrieved_data[0]);
                }

                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the Cumulocity import entries ", true) + ex.GetCombinedMessageFromAllExceptions(), aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Lists the data connections of the connection currently chosen in the Connection column
        /// and re-selects the ones saved in the matching item's ExecutionInstructions. Failures
        /// become a warning message.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnectionsNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Clearing first means that changing the connection drops the previous
                // data-connection selection before the new list is built.
                this.Cntx.ClearValue(aView.BaseReference, Cumulocity_DBConnection_Columns.DataConnections);
                aCtrl.DataSet.Clear();
                Model.CumulocityConfig xmlconfig = CumulocityConfig.GetConfig(Cntx);

                string selected_connection = Cntx.GetStrValue(aView.BaseReference, Cumulocity_DBConnection_Columns.Connection);

                // With no connection chosen, the control keeps its cleared data set.
                if (string.IsNullOrWhiteSpace(selected_connection))
                    return;

                AlfaStrArray oDataConNameArray = new AlfaStrArray();
                oDataConNameArray.CaseInsensitive = true;

                // The name match is case-sensitive. SingleOrDefault throws if two connections
                // share a name, which ends in the warning below. No match leaves the list empty.
                CumulocityConnection objectDef = xmlconfig?.CumulocityConnection?.Where(c => c.Name.Equals(selected_connection)).SingleOrDefault();

                objectDef?.DataConnectivityInfo.DataConnection.ForEach(item =>
                {
                    oDataConNameArray.Add(item.Name);
                });

                AlfaDataSet dataSet = Cntx.CreateStringDataSet(oDataConNameArray, false, false, false);

                List<string> retrieved_data = new List<string>();

                foreach (ADIF_BaseObject item in scheme.Items)
                {
                    if (item.Assistant.Equals(scheme.Assistant))
                    {
                        retrieved_data = item.ExecutionInstructions?.Split('.')?.ToList();
                        break;
                    }
                }

                // Check if there's any data and verify the selected connection matches the stored data
                if (retrieved_data?.Count > 1)
                {
                    // Index 1 is the comma-separated data connection part; e.g. stored
                    // "Main.D1,D2" with connection "Main" and rows D1, D2, D3 selects D1 and D2
                    // and writes [D1, D2] to DataConnections, while any other connection selects
                    // nothing and writes an empty array.
                    var selectedItems = retrieved_data[1]?.Split(',')?.ToList();
                    AlfaStrArray stResults = new AlfaStrArray();

                    for (int i = 0; i < dataSet.Rows.Count; i++)
                    {
                        if (selectedItems.Contains(dataSet.Rows[i].GetString(0, true)) && selected_connection.Equals(retrieved_data[0]))
                        {
                            dataSet.Rows[i].IsSelected = true;
                            stResults.Add(dataSet.Rows[i].GetString(0, true));
                        }
                    }
                    this.Cntx.PutValue(aView.BaseReference, Cumulocity_DBConnection_Columns.DataConnections, stResults);
                }

                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the Cumulocity import entries ", true) + ex.GetCombinedMessageFromAllExceptions(), aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Pairs OnEnterView with OnExitView: true opens the context transaction, false ends it
        /// with true so the changes are kept.
        /// </summary>
        private void UpdateInMemoryTransaction(bool bStart)
        {
            if (bStart)
                this.Cntx.StartTransaction();
            else
                this.Cntx.EndTransaction(true);
        }
    }
}
