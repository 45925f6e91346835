/*
 * An editor assistant that offers the data connections from the AzureConfig XML object and, when
 * the view closes, writes one import entry per item of the AzureStandardImportScheme XML object
 * into the current scheme. OnEnterView initializes the handler and clears the processing message.
 * GetDataConnections fills the selection control. OnExitView then runs in one transaction: it
 * removes the entries an earlier run of this assistant added, copies in the standard items tagged
 * with the selected connection names, and copies the standard scheme's assembly settings. Failures
 * show up as messages on the view rather than as thrown exceptions.
 */
using Briritor.Extensions.AzureIntegration.Data;
using Briritor.Extensions.AzureIntegration.Handlers.Assistants;
using static Briritor.Extensions.AzureIntegration.Constants;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.AzureIntegration.Handlers.Assistants
{
	[AlfaClass("EditorHandler")]
	public class ADIF_AzureImportAssistantHandler : ADIF_AssistantHandlerBase
	{
		const string ProcessingMessageControl = "htmProcessingMessage";
		const string AzureStandardImportScheme = "AzureStandardImportScheme";
		private const string ADIF_AzureImportAssistant = "AzureImport_Assistant";
		const string AzureConfig = "AzureConfig";

		/// <summary>
		/// No preconditions are checked before the assistant starts; an empty ErrorState lets it go
		/// ahead.
		/// </summary>
		public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
		{
			return new ErrorState();
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				Init(aView);
				// The message control is given an empty text, which clears any message left over
				// from earlier.
				ShowProcessingMessage(ProcessingMessageControl, string.Empty, aView, MessageType.Info);
			}
			catch (Exception ex)
			{
				Exception exNew = new Exception(string.Format(Messages.Error.AzureAdifAssistantLoadError, ex.GetCombinedMessageFromAllExceptions()));
				aView.ErrorState.Set(exNew, AppError.Error);
			}
		}

		/// <summary>
		/// Fills the control with the names of the configured data connections. With none
		/// configured, the control's data is left unset and an error message is shown. Exceptions
		/// become a warning message, not a view error.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void GetDataConnections(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				var config = GetConfig();
				if (config.DataConnections.Count == 0)
				{
					ShowProcessingMessage(ProcessingMessageControl, Messages.Error.AzureAdifAssistantNoDataConnections, aView, MessageType.Error);
					return;
				}
				SetControlData(aCtrl, config.DataConnections);
			}
			catch (Exception ex)
			{
				ShowProcessingMessage(ProcessingMessageControl, string.Format(Messages.Error.AzureAdifAssistantGetControlDataError, ex.GetCombinedMessageFromAllExceptions()), aView, MessageType.Warning);
			}
		}

		/// <summary>
		/// Server variables are applied to the AzureConfig XML object, and any problems they raise
		/// are collected in errors and handed to ImportConfig along with the result.
		/// </summary>
		private ImportConfig GetConfig()
		{
			AlfaXmlObject xmlObject = CommonUtils.GetXmlObject(Cntx, AzureConfig);
			List<string> errors = new List<string>();
			return new ImportConfig(AlfaUtils.ApplyServerVarsToXmlObject(Cntx.ModelSource, xmlObject, errors, false), errors);
		}

		private void SetControlData(IAlfaControl aCtrl, IEnumerable<DataConnection> dataConnections)
		{
			AlfaStrArray strArray = new AlfaStrArray();
			foreach (var dataConnection in dataConnections)
			{
				strArray.Add(dataConnection.Name);
			}
			// The names become a string data set, listed in the order the configuration holds
			// them.
			AlfaDataSet dataSet = Cntx.CreateStringDataSet(strArray, false, false, false);
			aCtrl.DataSet = dataSet;
		}

		/// <summary>
		/// If no connection is selected, the method returns before the transaction starts, so the
		/// scheme is left unchanged.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			bool transactionStarted = false;
			try
			{
				var selectedDataConnNames = Cntx.GetStrArrayValue(aView.BaseReference, "DataConnections");
				if (selectedDataConnNames.Count == 0)
				{
					return;
				}

				// Deleting and recreating happen in one transaction. An exception ends the
				// transaction without committing and is reported on the view instead.
				Cntx.StartTransaction();
				transactionStarted = true;
				DeleteExistingAzureImportEntries();
				CreateAzureImportEntries(aView, selectedDataConnNames.ToArray());
				SaveChanges();
				Cntx.EndTransaction(true);
				transactionStarted = false;

				// This is reached only after the commit, so the result message never reports a run
				// that was rolled back.
				SetResultMessage(Messages.Info.AzureAdifImportAssistantLogoutMsg);
			}
			catch (Exception ex)
			{
				if (transactionStarted)
				{
					Cntx.EndTransaction(false);
				}
				aView.ErrorState.SetError(string.Format(Messages.Error.AzureAdifAssistantImportEntriesCreationError, ex.GetCombinedMessageFromAllExceptions()));
			}
		}

		private void DeleteExistingAzureImportEntries()
		{
			// Decrementing k after RemoveAt re-checks the item that moved into the freed index.
			// Items that are not ADIF_BaseObject, or have no assistant set, are kept.
			for (int k = 0; k < this.scheme.Items.Count; k++)
			{
				ADIF_BaseObject b = this.scheme.Items[k] as ADIF_BaseObject;
				if (b != null && ADIF_AzureImportAssistant.Equals(b.Assistant))
				{
					this.scheme.Items.RemoveAt(k);
					k--;
				}
			}
		}

		/// <summary>
		/// The steps run in order: CreateSchemeCopy, then the standard scheme is loaded from XML,
		/// its items are added, and last the scheme-level properties are set.
		/// </summary>
		private void CreateAzureImportEntries(IAlfaView aView, object[] selectedDataConnNames)
		{
			CreateSchemeCopy();

			ADIF_ImportScheme stdImportScheme = CreateStandardImportSchemeFromXmlObj();

			CopyImportEntriesFromStandardImportScheme(stdImportScheme, selectedDataConnNames);
			SetImportSchemeProperties(stdImportScheme, selectedDataConnNames);
		}

		private ADIF_ImportScheme CreateStandardImportSchemeFromXmlObj()
		{
			ADIF_ImportScheme stdImportScheme = new ADIF_ImportScheme();
			AlfaXmlObject XmlObj = CommonUtils.GetXmlObject(Cntx, AzureStandardImportScheme);
			// The null-forgiving operator only silences the compiler; a missing XmlDef would throw
			// here and roll back the transaction.
			stdImportScheme.ReadFromXml(XmlObj.XmlDef!);
			return stdImportScheme;
		}

		private void CopyImportEntriesFromStandardImportScheme(ADIF_ImportScheme stdImportScheme, object[] selectedDataConnNames)
		{
			for (int k = 0; k < stdImportScheme.Items.Count; k++)
			{
				var item = stdImportScheme.Items[k];
				SetImportEntryProperties(item, selectedDataConnNames);
				// Each item is added after SetImportEntryProperties, so GetUniqueName sees the
				// names of all items already in this.scheme, including ones added in this loop.
				this.scheme.Items.Add(item);
			}
		}

		/// <summary>
		/// Items that are not ADIF_BaseObject are added without any changes. For the selections
		/// "conn1" and "conn2", ExecutionInstructions becomes "conn1, conn2". The Assistant marker
		/// is what DeleteExistingAzureImportEntries matches, so a later run replaces these entries.
		/// </summary>
		private void SetImportEntryProperties(ADIF_IBase item, object[] selectedDataConnNames)
		{
			AlfaAccessibility accessibility = CommonUtils.GetAccessibility(Cntx);
			if (item is not ADIF_BaseObject baseObject)
			{
				return;
			}

			baseObject.Accessibility = accessibility;
			baseObject.ExecutionInstructions = string.Join(", ", selectedDataConnNames);
			baseObject.Assistant = ADIF_AzureImportAssistant;
			baseObject.Name = this.scheme.Items.GetUniqueName(baseObject.Name);
		}

		private void SetImportSchemeProperties(ADIF_ImportScheme stdImportScheme, object[] selectedDataConnNames)
		{
			this.scheme.AssemblyName = stdImportScheme.AssemblyName;
			this.scheme.AssemblyClass = stdImportScheme.AssemblyClass;
			((ADIF_ImportScheme)scheme).ImportDataRequired = false;
			this.scheme.Description = string.Format(Messages.Info.AzureAdifImportAssistantComments, string.Join(", ", selectedDataConnNames));
		}
	}
}
