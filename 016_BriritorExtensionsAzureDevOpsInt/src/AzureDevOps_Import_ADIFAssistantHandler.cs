/*
 * Runs an editor assistant that sets up an ADIF import scheme fed by REST resources reached
 * through a chosen database connection. Entering the view copies the scheme and opens an in-memory
 * transaction. If the scheme already carries execution info, the API context is rebuilt from it
 * and the connection combo is locked to the saved connection. Resource rows come from the API
 * context's execution info and are edited in the filter editor view, which gets that context
 * through the presentation globals. Confirming serializes the execution info as JSON into the
 * scheme and saves it; cancelling ends the transaction without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using ITPlanSolution;

using Briritor.Extensions.APIIntegration;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AzureDevOpsInterface
{
	public class AzureDevOps_Import_ADIFAssistantHandler : ADIF_AssistantHandlerBase
	{
		private ADOCntx ADOCntx;
		private APICntx APICntx;

		private AlfaDataSet dsResource;
		/// <summary>
		/// Non-null only when the scheme already held execution info; it prefills the name, locks
		/// the connection and makes InitializeAPICntx rebuild the context from the saved
		/// connection.
		/// </summary>
		private ADOExecutionInfo prevExeInfo; //Used to store execution info for viewing purpose only

		public override QuanoLix.ErrorState PreprocessStartAssistant(ADIF_Scheme scheme) 
		{ return new QuanoLix.ErrorState(); }

		#region Presentation Handler

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			this.Init(aView);
			CreateSchemeCopy();
			CommonUtils.UpdateInMemoryTransaction(Cntx, true);

			prevExeInfo = Utility.GetExecIns(scheme);
			if (prevExeInfo != null)
			{
				// InitializeAPICntx creates a fresh APICntx, so the saved APIExecInfo must be
				// assigned after it or it would be lost.
				this.InitializeAPICntx();
				this.APICntx.APIExecInfo = prevExeInfo.APIExecInfo;
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled assistant saves nothing and rolls the in-memory transaction back.
			if (!bRes)
			{
				Cntx.EndTransaction(false);
				return;
			}

			var dbCtrl = aView.FindControl("cbDBConnection");

			// The connection reference comes from the combo's first selected row, while the
			// display value is stored separately as the connection name.
			var connectionRef = dbCtrl.DataSet.GetFirstSelectedRow().Reference;
			var connectionName = aView.GetControlValue("cbDBConnection", true);
			string name = this.Cntx.GetStrValue(aView.BaseReference, "Name");
			ADIF_ImportScheme y3Scheme = (ADIF_ImportScheme)this.scheme;
			// The import set is taken from the API context, renamed and given a fixed JSON file
			// name before Utility.GetImportScheme applies it to the scheme.
			ADIF_XmlImportSet importSet =(ADIF_XmlImportSet) OpenAPIUtility.GetImportSchemeSet(this.APICntx, y3Scheme, null);
			importSet.Name = name;
			importSet.ImportFile = "REST_IMPORT.JSON";
			Utility.GetImportScheme(y3Scheme, importSet);

			ADOExecutionInfo execInfo = new ADOExecutionInfo()
			{
				Name = name,
				DatabaseConnection = connectionName,
				DBConReference = connectionRef,
				APIExecInfo = this.APICntx.APIExecInfo
			};

			// This JSON becomes the scheme's execution instructions, which Utility.GetExecIns
			// reads back the next time the assistant is entered.
			string jsonStr = JsonUtils.SerializeObject(execInfo);
			this.scheme.ExecutionInstructions = jsonStr;
			this.SaveChanges();
			// Called with false only after SaveChanges, closing what OnEnterView opened with true.
			CommonUtils.UpdateInMemoryTransaction(Cntx, false);
			SetResultMessage(ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed."));
		}
		#endregion

		#region OnInitComplete
		[AlfaMethod("EditorHandler", "OnInitComplete")]
		public void OnInitComplete(IAlfaView aView)
		{
			if(prevExeInfo != null)
			{
				//initialize existing input
				((AlfaControl)aView.FindControl("editDataConnection")).Data = prevExeInfo.Name;
			}
		}
		#endregion

		#region Resource List

		[AlfaMethod("EditorHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
		{
            // Refreshes the list once editing ends and clears the action name.
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Name = string.Empty;
        }

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetResource(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Relies on APICntx and its RPXml; the names go into a case-insensitive string array
			// for the control.
			var resources = this.APICntx.RPXml.GetAllResources();
			AlfaStrArray sa = new AlfaStrArray() { CaseInsensitive = true };
			sa.AddRange(resources);
			AlfaDataSet ds = this.Cntx.CreateStringDataSet(sa, true, false, false);
			aCtrl.DataSet = ds;
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void OnGetResourceFilters(AlfaPresentationDataSet anObject)
		{
			// The filter data set is created once and refilled on every call; a connection change
			// nulls it so it is rebuilt.
			if (this.dsResource == null)
			{
				this.dsResource = Utility.CreateResourceFilterDataSet();
			}
			Utility.FillResource(this.Cntx, this.APICntx, this.dsResource);
			anObject.DataSet = this.dsResource;
			anObject.RescanParent = true;
		}
		#endregion

		#region Reference Connection Properties
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
		{
			// The connection list is loaded only when the control has no rows yet.
			if (aCtrl.DataSet == null || aCtrl.DataSet.Count == 0)
			{
				aCtrl.DataSet = DBQuery.GetDBConnectionDataSet(this.Cntx);
			}

			if(prevExeInfo != null)
			{
				// For an existing scheme the saved connection is selected and the combo disabled;
				// writing "Connection" also lets the AddFilter check pass.
				aCtrl.DataSet.Select(prevExeInfo.DatabaseConnection, true);
				aCtrl.Enabled = false;
				this.Cntx.PutValue(aView.BaseReference, "Connection", prevExeInfo.DatabaseConnection);
			}
		}

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecute(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			if (this.APICntx == null)
			{
				this.InitializeAPICntx();
			}
			// Shares the context with the filter editor view opened by Edit and AddFilter.
			anObject.Globals["APICntx"] = this.APICntx;

			switch (anInfo.Name)
			{
				case "Delete":
				{
					var resource = anObject.DataSet.Rows[anInfo.Row];
					string resourceName = resource.GetString(0);
					anObject.ClearSelect();
					anObject.DataSet.ClearSelect();
					anObject.DataSet.Rows.RemoveAt(anInfo.Row);
					// Removes every resource whose name equals the deleted row's first column,
					// using case-sensitive Equals.
					this.APICntx.APIExecInfo.ResourceList.RemoveAll(r => r.Name.Equals(resourceName));
					anInfo.NextOperation = ButtonOperation.NextExplorerCommand;
					return;
				}
				case "Edit":
				{
					// Clears every IsSelected flag first, so only the first resource whose name
					// matches the row ends up marked for the editor.
					this.APICntx.APIExecInfo.ResourceList.ForEach(r => r.IsSelected = false);
					var resourceRow = anObject.DataSet.Rows[anInfo.Row];
					string resourceName = resourceRow.GetString(0);
					var resourceObj = this.APICntx.APIExecInfo.ResourceList.FirstOrDefault(r => r.Name.Equals(resourceName));
					if (resourceObj != null)
					{
						resourceObj.IsSelected = true;
					}
					anInfo.NextOperation = ButtonOperation.Create;
					anInfo.View = "AzureDevOps_Filter_Editor";
					return;
				}
				case "AddFilter":
				{
					//validate
					if (string.IsNullOrWhiteSpace(this.Cntx.GetStrValue(anObject.View.BaseReference, "Connection")))
					{
						throw new Exception(ExtensionsTr.Tr(ADOErrorMsg.NoDBCon));
					}

					anInfo.NextOperation = ButtonOperation.Create;
					anInfo.View = "AzureDevOps_Filter_Editor";
					break;
				}
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnConnectionChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			var connectionRef = aCtrl.DataSet.GetFirstSelectedRow().Reference;
			try
			{
				// The context is rebuilt on every connection change so it follows the current
				// selection.
				ADOCntx = Utility.GetADOCntx(this.Cntx, connectionRef);
				// Only an existing API context is rebuilt here; otherwise OnExecute creates it
				// later from the new ADOCntx.
				if (this.APICntx != null)
				{
					this.InitializeAPICntx();
					this.dsResource = null;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.SetError(e.Message);
			}
		}
		#endregion

		private void InitializeAPICntx()
		{
			// With neither a chosen connection nor saved info there is nothing to build from, so
			// APICntx stays as it was.
			if (ADOCntx == null && prevExeInfo == null)
			{
				return;
			}

			if(prevExeInfo != null)
			{
				//only used for viewing purpose
				ADODBConnection connection = DBQuery.GetDBConnection(this.Cntx, this.prevExeInfo.DatabaseConnection);
				// Saved info wins: ADOCntx is replaced by the context for the saved connection
				// name.
				ADOCntx = Utility.GetADOCntx(this.Cntx, connection.Reference);
			}

			this.APICntx = new APICntx();
			this.APICntx.ReportCategory = this.ADOCntx.ReportCategory;
			// If ADOCntx has no active connection, OAS and RPXml are left null.
			this.APICntx.OAS = ADOCntx.ActiveDBConn?.XMLConnection.OAS;
			this.APICntx.RPXml = ADOCntx.ActiveDBConn?.XMLConnection.RPXml;
			this.APICntx.Cntx = Cntx;
		}
	}


}
