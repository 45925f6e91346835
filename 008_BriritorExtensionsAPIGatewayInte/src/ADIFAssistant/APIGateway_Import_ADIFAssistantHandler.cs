/*
 * Drives the editor assistant that fills an ADIF import scheme with API Gateway import entries.
 * OnEnterView copies the scheme and opens a transaction. The two OnGetControlData handlers fill
 * the connection list, and then the data connection list for the chosen connection, preselecting
 * values parsed from stored execution instructions. OnExitView does one of two things. On cancel
 * it rolls the transaction back. Otherwise it merges entries from the APIGatewayImportScheme
 * template, filtered by import type, saves and commits. The string
 * "connection.dataConn1,dataConn2" that it writes is what the list handlers split again on the
 * next visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.APIGatewayInterface.ADIFAssistant.Models;
using Briritor.Extensions.APIGatewayInterface.Config.Models;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;


namespace Briritor.Extensions.APIGatewayInterface.ADIFAssistant
{
	public class APIGateway_Import_ADIFAssistantHandler : ADIF_AssistantHandlerBase
	{
		/// <summary>
		/// Performs no checks on the scheme and only returns a newly created ErrorState.
		/// </summary>
		public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
		{
			ErrorState _oRes = new ErrorState();

			return _oRes;
		}

		/// <summary>
		/// Assistant has been started , Scheme has been read.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			// The transaction opened here is closed by OnExitView. It is rolled back on cancel, or
			// ended with true after SaveChanges on success.
			this.Init(aView);

			CreateSchemeCopy();

			UpdateInMemoryTransaction(true);
		}


		#region Callbacks



		/// <summary>
		/// Called when the view has been successfull closed.
		/// </summary>
		/// <param name="aView">Activated view.</param>
		/// <param name="bRes">Dialog Result.</param>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled dialog leaves the scheme untouched and rolls the open transaction back.
			if (!bRes)
			{
				Cntx.EndTransaction(false);
				return;
			}

			// Any exception from here on, including the validation messages thrown below, is
			// reported on aView.ErrorState instead of propagating.
			try
			{
				string _sConnectionString = null;


				#region RETRIEVE USER INPUTS


				string _sConnectionName = Cntx.GetStrValue(aView.BaseReference, APIGateway_Assistant.Connection);
				if (string.IsNullOrWhiteSpace(_sConnectionName))
				{
					throw new Exception(ExtensionsTr.Translate("A connection must be selected to close the assistant."));
				}


				string _sDataConnection = Cntx.GetStrArrayValue(aView.BaseReference, APIGateway_Assistant.DataConnections).ToCommaString();


				// The template scheme read from the XML object APIGatewayImportScheme supplies the
				// candidate import sets and entries.
				ADIF_ImportScheme _oNewScheme = new ADIF_ImportScheme();
				var _xmlObj = CommonUtils.GetXmlObject(Cntx, "APIGatewayImportScheme");
				_oNewScheme.ReadFromXml(_xmlObj.XmlDef);


				if (string.IsNullOrWhiteSpace(_sDataConnection))
				{
					throw new Exception(ExtensionsTr.Translate("You must select at least one data connection."));
				}
				// Builds the execution instructions, e.g. connection "GW1" with data connections
				// "A,B" gives "GW1.A,B". The list handlers split this on '.' and then ','.
				_sConnectionString = _sConnectionName + "." + _sDataConnection;

				APIGatewayConfig _oAPIGConf = APIGatewayConfig.GetConfig(Cntx, _sConnectionString);

				var _lsDataCons = _sDataConnection.Split(',');

				// Collects the Type of every import declared under the selected data connections.
				// Only template entries whose ExecutionInstructions equal one of these types are
				// kept.
				var _lsTypes = _oAPIGConf.CurrentDataConnection.DataImport.DataConnectivityInfo.DataConnection
				   .Where(dc => _lsDataCons.Contains(dc.Name))
				   .Select(dc => dc.Import)
				   .ToList()
				   .SelectMany(lsImp => lsImp)
				   .Select(lsImp => lsImp.Type)
				   ?.ToArray();
				#endregion


				// Treats the scheme item with a non-blank Assistant as the set this assistant
				// owns. If several qualify, the last one wins.
				ADIF_XmlImportSet _oTargetImportSet = null;
				foreach (ADIF_BaseObject _oBaseObj in scheme.Items)
				{
					if (!string.IsNullOrWhiteSpace(_oBaseObj.Assistant))
					{
						_oTargetImportSet = (ADIF_XmlImportSet)_oBaseObj;
					}
				}

				foreach (ADIF_XmlImportSet _oSchemeImportSet in _oNewScheme.Items)
				{
					// Iterates over a copy because entries are removed from the collection inside
					// the loop.
					foreach (ADIF_Entry _oEntry in _oSchemeImportSet.Entries.ToArray())
					{
						if (!_lsTypes.Contains(_oEntry.ExecutionInstructions))
						{
							_oSchemeImportSet.Entries.Remove(_oEntry);
						}
					}

					if (_oTargetImportSet != null)
					{
						// Existing entries named like a kept template entry are dropped before the
						// template entries are appended, so rerunning the assistant replaces them
						// rather than duplicating them.
						foreach (ADIF_Entry _oEntrytoRemove in _oTargetImportSet.Entries.ToArray())
						{
							if (_oSchemeImportSet.Entries.FindByName(_oEntrytoRemove.Name) != null)
							{
								_oTargetImportSet.Entries.Remove(_oEntrytoRemove);
							}
						}

						_oTargetImportSet.ExecutionInstructions = _sConnectionString;
						_oTargetImportSet.Entries.AddRange(_oSchemeImportSet.Entries);					
					}
					else
					{
						// With no owned set yet, the filtered template set itself is tagged with
						// this assistant and added to the scheme.
						_oSchemeImportSet.ExecutionInstructions = _sConnectionString;
						_oSchemeImportSet.Assistant = scheme.Assistant;						
						scheme.Items.Add(_oSchemeImportSet);
					}
				}

				// The scheme takes the template's assembly name and class.
				scheme.AssemblyName = _oNewScheme.AssemblyName;
				scheme.AssemblyClass = _oNewScheme.AssemblyClass;
				((ADIF_ImportScheme)scheme).ImportDataRequired = false;
				scheme.Description = string.Format(ExtensionsTr.Translate("This import scheme will be executed for the connection {0} and more specifically the following data connection(s): {1}."), _sConnectionName, _sDataConnection);
				
				// The transaction is ended with true only after SaveChanges returns without an
				// exception.
				SaveChanges();
				UpdateInMemoryTransaction(false);
				SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed."));
			}
			catch (Exception _oEx)
			{
				aView.ErrorState.SetError(ExtensionsTr.Translate("Error while creating the API Gateway import entries: ") + _oEx.GetCombinedMessageFromAllExceptions());
			}
		}

		/// <summary>
		/// Called when control needs data to be processed, populated.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
		{

			// Collects connections with a blank databaseConnectionName. They are left out of the
			// list and named in a warning.
			List<string> inValidConnections = new List<string>();
			try
			{
				APIGatewayConfig _oAPIGConf = APIGatewayConfig.GetConfig(Cntx, false);

				AlfaStrArray _oDataConNameArray = new AlfaStrArray { CaseInsensitive = true };

				_oAPIGConf.APIGatewayConnections.APIGatewayConnection.ForEach(item =>
				{
					if (string.IsNullOrWhiteSpace(item.databaseConnectionName)) {
						inValidConnections.Add(item.Name);
					} else{
						_oDataConNameArray.Add(item.Name);
					}
				});
				

				AlfaDataSet _oConnections = Cntx.CreateStringDataSet(_oDataConNameArray, true, false, false);


				// Recovers the previous connection from the execution instructions of the item
				// whose Assistant matches the scheme's. A null value makes the list null, which
				// skips preselection.
				List<string> _lsOldExecutionInstructions = new List<string>();
				foreach (ADIF_BaseObject _oBaseObj in scheme.Items)
				{
					if (_oBaseObj.Assistant.Equals(scheme.Assistant))
					{
						_lsOldExecutionInstructions = _oBaseObj.ExecutionInstructions?.Split('.').ToList();
					}
				}

				// For "GW1.A,B" the split gives ["GW1","A,B"], so "GW1" is selected in the list
				// and stored as the Connection value.
				if (_lsOldExecutionInstructions?.Count > 0)
				{
					_oConnections.Select(_lsOldExecutionInstructions[0], true);
					Cntx.PutValue(aView.BaseReference, APIGateway_Assistant.Connection, _lsOldExecutionInstructions[0]);
				}

				aCtrl.DataSet = _oConnections;

				if (inValidConnections.Count > 0) {
					ShowProcessingMessage("htmProcessingMessage", "API Gateway connection(s) " + string.Join(",", inValidConnections) + " has/have been removed due to the lack of a corresponding API Gateway Integration Connection object.", aView, MessageType.Warning);
				}
			}	
			catch (Exception _oEx)
			{
				ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the API Gateway import entries. The connection name could not be fetched: ") + _oEx.GetCombinedMessageFromAllExceptions(), aView, MessageType.Error);

			}
		}
		/// <summary>
		/// Called when control needs data to be processed, populated.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetDataConnectionsNames(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The old selection and rows are cleared first, so changing the connection leaves
				// nothing from the previous one selected. With no connection chosen, the method
				// returns with an empty list.
				Cntx.ClearValue(aView.BaseReference, APIGateway_Assistant.DataConnections);
				aCtrl.DataSet.Clear();

				APIGatewayConfig _oAPIGConf = APIGatewayConfig.GetConfig(Cntx, false);


				string _connectionName = Cntx.GetStrValue(aView.BaseReference, APIGateway_Assistant.Connection);
				if (string.IsNullOrWhiteSpace(_connectionName))
				{
					return;
				}
				AlfaStrArray _oDataConNameArray = new AlfaStrArray { CaseInsensitive = true };



				// Matching is by exact Equals. A missing name yields null and leads to the
				// DataImport exception below, and duplicate names make SingleOrDefault throw,
				// which the catch reports.
				APIGatewayConnection _apiGatewayConnection = _oAPIGConf.APIGatewayConnections.APIGatewayConnection?.SingleOrDefault(c => c.Name.Equals(_connectionName));
				if (_apiGatewayConnection?.DataImport == null)
				{
					throw new Exception(ExtensionsTr.Translate("You must define the XML element 'DataImport' in in the XML object APIGatewayConfig."));
				}

				foreach (var item in _apiGatewayConnection.DataImport.DataConnectivityInfo.DataConnection)
				{
					_oDataConNameArray.Add(item.Name);
				}

				AlfaDataSet _oConnections = Cntx.CreateStringDataSet(_oDataConNameArray, false, false, false);

				// Unlike GetConnectionNames, this stops at the first item whose Assistant matches.
				List<string> _lsOldExecutionInstructions = new List<string>();
				foreach (ADIF_BaseObject _oBaseObj in scheme.Items)
				{
					if (_oBaseObj.Assistant.Equals(scheme.Assistant))
					{
						_lsOldExecutionInstructions = _oBaseObj.ExecutionInstructions?.Split('.').ToList();
						break;
					}
				}


				// Both parts of "connection.dataConns" must be present. Rows are preselected only
				// when the stored connection equals the current one, e.g. stored "GW1.A,B" with
				// GW1 chosen marks rows A and B and writes them back as DataConnections.
				if (_lsOldExecutionInstructions?.Count > 1)
				{
					var _dataConNames = _lsOldExecutionInstructions[1].Split(',').ToList();

					AlfaStrArray _sSelectedDataCons = new AlfaStrArray();
					for (int i = 0; i < _oConnections.Rows.Count; i++)
					{
						if (_dataConNames.Contains(_oConnections.Rows[i].GetString(0)) && _connectionName.Equals(_lsOldExecutionInstructions[0]))
						{
							_oConnections.Rows[i].IsSelected = true;
							_sSelectedDataCons.Add(_oConnections.Rows[i].GetString(0));
						}
					}
					Cntx.PutValue(aView.BaseReference, APIGateway_Assistant.DataConnections, _sSelectedDataCons);

				}

				aCtrl.DataSet = _oConnections;

			}
			catch (Exception _oEx)
			{
				ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error while creating the API Gateway import entries: ") + _oEx.GetCombinedMessageFromAllExceptions(), aView, MessageType.Error);
			}
		}
		#endregion


		#region Helpers
		/// <summary>
		/// Passing true starts the context transaction. Passing false ends it with true, the
		/// counterpart of the EndTransaction(false) used on cancel.
		/// </summary>
		void UpdateInMemoryTransaction(bool bStart)
		{
			if (bStart)
				Cntx.StartTransaction();
			else
				Cntx.EndTransaction(true);
		}

		#endregion
	}
}
