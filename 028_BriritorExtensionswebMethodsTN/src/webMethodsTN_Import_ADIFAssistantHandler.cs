/*
 * Drives the assistant that binds an ADIF import scheme to one webMethods TN connection and a set
 * of its data connections. Entering the view copies the scheme and opens a transaction. The two
 * list handlers fill the connection and data-connection choosers from the configuration and
 * preselect what the scheme's items already record. Leaving the view either rolls back or writes
 * the choice into the scheme and commits. The choice travels as one string: connection name, a
 * dot, then comma-separated data connection names, stored in ExecutionInstructions and split again
 * by the list handlers.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.webMethodsTN
{
  public class webMethodsTN_Import_ADIFAssistantHandler : ADIF_AssistantHandlerBase
  {
    public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme) => new ErrorState();

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      // The transaction opened here stays open for the whole session and is closed only in
      // OnExitView, by rollback on cancel or by commit after saving.
      this.Init(aView);
      this.CreateSchemeCopy();
      this.UpdateInMemoryTransaction(true);
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled close saves nothing and rolls back the transaction opened on entry.
      if (!bRes)
      {
        this.Cntx.EndTransaction(false);
        return;
      }
      try
      {
        var _sSelectedConnection = (string) null;

        string selectedConnectionName = this.Cntx.GetStrValue(aView.BaseReference, "Connection");
        // A missing connection or data connection aborts with a translated message, which the
        // catch below puts on the view's error state before anything is written to the scheme.
        if (string.IsNullOrWhiteSpace(selectedConnectionName))
          throw new Exception(ExtensionsTr.Translate("A connection must be selected to close the assistant.", true));
        // ToCommaString turns the selected names into one string, and GetDataConnectionsNames
        // later splits that part on ','.
        string selectedDataConnectionNames = this.Cntx.GetStrArrayValue(aView.BaseReference, "DataConnections").ToCommaString();

        //Load Import Scheme
        ADIF_ImportScheme importScheme = new ADIF_ImportScheme();
        // The stored webMethodsTNImportSchema XML supplies the template import sets and the
        // assembly name and class that are copied onto the scheme.
        var importObject = CommonUtils.GetXmlObject(this.Cntx, "webMethodsTNImportSchema");
        importScheme.ReadFromXml(importObject.XmlDef);

        if (string.IsNullOrWhiteSpace(selectedDataConnectionNames))
          throw new Exception(ExtensionsTr.Translate("You must select at least one data connection.", true));

        // Example: connection ConnA with DC1 and DC2 selected gives "ConnA.DC1,DC2".
        _sSelectedConnection = selectedConnectionName + "." + selectedDataConnectionNames;
        webMethodsTNImportInvoker.GetConfigFromContext(this.Cntx, _sSelectedConnection);
        // A template import set is added only if no scheme item already has its name, so closing
        // the assistant again adds no duplicates; every existing item is stamped with the new
        // selection.
        foreach (ADIF_XmlImportSet item in (ArrayList) importScheme.Items)
        {
          bool flag = false;
          foreach (ADIF_BaseObject scheme1 in (ArrayList) scheme.Items)
          {
            scheme1.ExecutionInstructions = _sSelectedConnection;
            if (scheme1.Name == item.Name)
              flag = true;
          }
          if (!flag)
          {
            // New items get the same selection and the scheme's Assistant, and the list handlers
            // compare Assistant to find them again.
            item.ExecutionInstructions = _sSelectedConnection;
            item.Assistant = scheme.Assistant;
            ((ArrayList) scheme.Items).Add((object) item);
          }
        }
        scheme.AssemblyName = importScheme.AssemblyName;
        scheme.AssemblyClass = importScheme.AssemblyClass;
        ((ADIF_ImportScheme) scheme).ImportDataRequired = false;
        scheme.Description = string.Format(ExtensionsTr.Translate("This import scheme will be executed for the connection {0} and more specifically the following data connection(s): {1}.", true), (object) selectedConnectionName, (object) selectedDataConnectionNames);
        // Saving comes before the commit; if anything above throws, neither happens and the catch
        // only reports the error.
        this.SaveChanges();
        this.UpdateInMemoryTransaction(false);
        this.SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true));

      }
      catch (Exception ex)
      {
        aView.ErrorState.SetError(ExtensionsTr.Translate("Error while creating the webMethods TN import entries: ", true) + ex.GetCombinedMessageFromAllExceptions());
      }
    }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                webMethodsTNConfig config = webMethodsTNImportInvoker.GetConfigFromContext(this.Cntx, false);
                AlfaStrArray _oDataConNameArray = new AlfaStrArray { CaseInsensitive = true };

                config.wMTNConnections.wMTNConnection.ForEach(item => _oDataConNameArray.Add(item.Name));

                //Fill Connection Field DataSet
                AlfaDataSet oDataSet = this.Cntx.CreateStringDataSet(_oDataConNameArray, true, false, false);


                var getSchema = new List<string>();
                // The loop has no break, so the last item that belongs to this assistant decides;
                // a null ExecutionInstructions makes getSchema null, and the ?. check below treats
                // that as no saved choice.
                foreach (ADIF_BaseObject item in (ArrayList)scheme.Items)
                    if (item.Assistant.Equals(scheme.Assistant))
                        getSchema = item.ExecutionInstructions?.Split('.').ToList();

                //Select the first one.
                if (getSchema?.Count > 0)
                {
                    // The part before the first dot is the saved connection; it is selected in the
                    // list and also written to the Connection field, where GetDataConnectionsNames
                    // reads it.
                    oDataSet.Select(getSchema[0], true);
                    this.Cntx.PutValue(aView.BaseReference, "Connection", getSchema[0]);
                }
                aCtrl.DataSet = oDataSet;
            }
            catch (Exception ex)
            {
                this.ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the webMethods TN import entries. Failed to fetch connection name ", true) + ex.GetCombinedMessageFromAllExceptions(), aView, MessageType.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnectionsNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The saved data-connection choice and the old list are cleared first, so a blank
                // or unknown connection leaves an empty chooser and no selection.
                this.Cntx.ClearValue(aView.BaseReference, "DataConnections");
                aCtrl.DataSet.Clear();
                webMethodsTNConfig config = webMethodsTNImportInvoker.GetConfigFromContext(this.Cntx, false);
                string _connectionName = this.Cntx.GetStrValue(aView.BaseReference, "Connection");

                if (string.IsNullOrWhiteSpace(_connectionName))
                    return;

                AlfaStrArray _oDataConNameArray = new AlfaStrArray { CaseInsensitive = true };

                // Names must match case-sensitively; two connections with the same name make
                // SingleOrDefault throw, and the catch then shows a processing message.
                var _oConnection = config?.wMTNConnections.wMTNConnection?.SingleOrDefault(c => c.Name.Equals(_connectionName));
                if (_oConnection == null)
                    return;
                foreach (var items in _oConnection.dataImport.dataConnectivityInfo.dataConnection)
                {
                    _oDataConNameArray.Add(items.Name);
                }

                //Fill Data Connection Field DataSet
                AlfaDataSet oDataSet = this.Cntx.CreateStringDataSet(_oDataConNameArray, false, false, false);


                var getSchema = new List<string>();
                foreach (ADIF_BaseObject item in (ArrayList)scheme.Items)
                    if (item.Assistant.Equals(scheme.Assistant))
                    {
                        getSchema = item.ExecutionInstructions?.Split('.').ToList();
                        // Unlike GetConnectionNames, this stops at the first item that belongs to
                        // this assistant.
                        break;
                    }
                // Only a saved value with a part after the dot restores a selection. With
                // "ConnA.DC1,DC2" saved and ConnA chosen, rows DC1 and DC2 are marked and written
                // back to DataConnections; with ConnB chosen nothing is marked and the field stays
                // cleared.
                if (getSchema?.Count > 1)
                {
                    var dataconn = getSchema[1].Split(',').ToList();
                    AlfaStrArray bla = new AlfaStrArray();
                    for (int i = 0; i < oDataSet.Rows.Count; i++)
                    {
                        if (dataconn.Contains(oDataSet.Rows[i].GetString(0, true)) && _connectionName.Equals(getSchema[0]))
                        {
                            oDataSet.Rows[i].IsSelected = true;
                            bla.Add(oDataSet.Rows[i].GetString(0, true));
                        }
                    }
                    this.Cntx.PutValue(aView.BaseReference, "DataConnections", bla);
                }

                aCtrl.DataSet = oDataSet;
            }
            catch (Exception ex)
            {
                this.ShowProcessingMessage("htmProcessingMessage",ExtensionsTr.Translate("Error while creating the webMethods TN import entries ", true) + ex.GetCombinedMessageFromAllExceptions(), aView, MessageType.Error);
            }
        }

    /// <summary>
    /// true opens the in-memory transaction on entry; false commits it after a successful save,
    /// while a cancelled exit rolls back directly in OnExitView.
    /// </summary>
    private void UpdateInMemoryTransaction(bool bStart)
    {
      if (bStart)
      {
        this.Cntx.StartTransaction();
      }
      else
      {
        this.Cntx.EndTransaction(true);
      }
    }

  }
}
