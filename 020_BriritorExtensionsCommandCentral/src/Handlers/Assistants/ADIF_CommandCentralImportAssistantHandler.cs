/*
 * Drives an ADIF editor assistant that ties Command Central data connections to an import scheme.
 * At start it warns if the scheme already has items. The data-connection list comes from a config
 * XML object with server variables applied, and the names already saved on the scheme are
 * preselected. On exit, inside one transaction, it either builds entries from a standard import
 * scheme XML object or rewrites the connection names on existing entries, then saves. The
 * comma-joined connection names in ExecutionInstructions, on the scheme and on each entry, carry
 * the selection between runs.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.CommandCentralDataImport.Handlers.Assistants
{
    [AlfaClass("EditorHandler")]
    public class ADIF_CommandCentralImportAssistantHandler : ITPlanSolution.ADIF_AssistantHandlerBase
    {
        private const string ProcessingMessageControl = "htmProcessingMessage";
        private const string CommandCentralStandardImportScheme = "CommandCentralStandardImportScheme";
        /// <summary>
        /// Entries are tagged with this value in their Assistant field, and
        /// DeleteExistingCommandCentralImportEntries uses the tag to find the entries this
        /// assistant created.
        /// </summary>
        private const string ADIF_CommandCentralImportAssistant = "CommandCentralImport_Assistant";
        private const string CommandCentralConfig = "ZensaZoCommandCentralConfig";

        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            var errState = new ErrorState
            {
                Error = AppError.Ok
            };

            // Only the item count decides this: an empty scheme starts without a prompt, and any
            // existing item turns the result into a warning.
            if (scheme.Items.Count == 0)
            {
                return errState;
            }

            errState.Error = AppError.Warning;
            errState.Message = ExtensionsTr.Translate(
                "Modifying an existing Command Central ADIF scheme using the Command Central Import Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the Command Central Import Assistant?",
                true);
            return errState;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                Init(aView);
                ShowProcessingMessage(ProcessingMessageControl, string.Empty, aView);
            }
            catch (Exception exception)
            {
                // Only the combined message text goes into the new exception, and it is shown
                // through the view's error state instead of propagating.
                var knownError = new Exception(string.Format(
                    ExtensionsTr.Tr(Constants.Messages.Error.CommandCentralAdifAssistantLoadError),
                    exception.GetCombinedMessageFromAllExceptions()));

                aView.ErrorState.Set(knownError, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var config = GetConfig();
                // With no connections the control's DataSet is left unset and a warning is shown
                // in the processing-message control.
                if (config.DataConnections.Count == 0)
                {
                    ShowProcessingMessage(ProcessingMessageControl,
                        ExtensionsTr.Tr(Constants.Messages.Error.CommandCentralAdifAssistantNoDataConnections), aView,
                        MessageType.Warning);
                    return;
                }

                SetDataConnections(aCtrl, config.DataConnections);
            }
            catch (Exception exception)
            {
                ShowProcessingMessage(ProcessingMessageControl, string.Format(
                        ExtensionsTr.Tr(Constants.Messages.Error.CommandCentralAdifAssistantGetControlDataError),
                        exception.GetCombinedMessageFromAllExceptions()),
                    aView, MessageType.Error);
            }
        }

        private ImportConfig GetConfig()
        {
            var xmlObject = CommonUtils.GetXmlObject(Cntx, CommandCentralConfig);
            var unsetVars = new List<string>();
            // ApplyServerVarsToXmlObject fills unsetVars with variables it could not resolve, and
            // that list is passed along to ImportConfig.
            var config = AlfaUtils.ApplyServerVarsToXmlObject(Cntx.ModelSource, xmlObject, unsetVars);
            return new ImportConfig(config, unsetVars);
        }

        private void SetDataConnections(IAlfaControl aCtrl, IEnumerable<DataConnection> dataConnections)
        {
            var dataConnNames = new AlfaStrArray();
            foreach (var dataCon in dataConnections)
            {
                dataConnNames.Add(dataCon.Name);
            }

            var dataSet = Cntx.CreateStringDataSet(dataConnNames);
            aCtrl.DataSet = dataSet;

            // The exit handler stores names joined by "," with no spaces, so splitting on ','
            // restores them for preselection.
            var selectedDataConNames = scheme.ExecutionInstructions.Split(',');
            if (selectedDataConNames.Length == 0)
            {
                return;
            }

            foreach (var dataConName in selectedDataConNames)
            {
                dataSet.Select(dataConName);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            bool isTransactionStarted = false;
            bool isCompleted = false;

            try
            {
                // The selection is read before the transaction starts, so a failure here leaves no
                // transaction to end.
                var selectedDataConnNames = Cntx.GetStrArrayValue(view.BaseReference, "DataConnections");
                Cntx.StartTransaction();
                isTransactionStarted = true;

                // An empty ExecutionInstructions means this assistant has not yet filled the
                // scheme. Choosing no connections joins to an empty string, so the next run again
                // builds the scheme as new.
                if (string.IsNullOrEmpty(scheme.ExecutionInstructions))
                {
                    CreateNewScheme(view, selectedDataConnNames.ToArray());
                }
                else
                {
                    ModifyScheme(selectedDataConnNames.ToArray());
                }

                // Saving happens inside the transaction, so a save failure leaves isCompleted
                // false and the finally block does not commit.
                SaveChanges();
                SetResultMessage(ExtensionsTr.Tr(Constants.Messages.Info.CommandCentralAdifImportAssistantLogoutMsg));
                isCompleted = true;
            }
            catch (Exception exception)
            {
                view.ErrorState.SetError(string.Format(
                    ExtensionsTr.Tr(Constants.Messages.Error.CommandCentralAdifAssistantImportEntriesCreationError),
                    exception.GetCombinedMessageFromAllExceptions()));
            }
            finally
            {
                if (isTransactionStarted)
                {
                    // Commits only when every step succeeded; otherwise the transaction is rolled back.
                    Cntx.EndTransaction(isCompleted);
                }
            }
        }

        private void CreateNewScheme(IAlfaView view, object[] selectedDataConnNames)
        {
            // Old assistant entries are deleted first so they are not kept alongside the new
            // copies, and so GetUniqueName can reuse the standard names.
            DeleteExistingCommandCentralImportEntries();
            CreateCommandCentralImportEntries(view, selectedDataConnNames);
        }

        private void DeleteExistingCommandCentralImportEntries()
        {
            for (var i = 0; i < scheme.Items.Count; i++)
            {
                var entry = scheme.Items[i];
                if (!(entry as ADIF_BaseObject).Assistant.Equals(ADIF_CommandCentralImportAssistant))
                {
                    continue;
                }

                scheme.Items.RemoveAt(i);
                // Stepping back after RemoveAt rechecks the item that shifted into slot i. For
                // example, with [A*, B*, C], where * marks this assistant's tag, A is removed at
                // i=0, i returns to 0, B is removed, and C stays.
                --i;
            }
        }

        private void CreateCommandCentralImportEntries(IAlfaView aView, object[] selectedDataConnNames)
        {
            // The steps run in order: copy the scheme, load the standard scheme, add its entries,
            // then set the scheme-level properties from it.
            CreateSchemeCopy();
            var schemeDef = CreateStandardImportSchemeFromXmlObj();
            CopyImportEntriesFromStandardImportScheme(schemeDef, selectedDataConnNames);
            SetImportSchemeProperties(schemeDef, selectedDataConnNames);
        }

        private ADIF_ImportScheme CreateStandardImportSchemeFromXmlObj()
        {
            var schemeDef = new ADIF_ImportScheme();
            var xmlObj = CommonUtils.GetXmlObject(Cntx, CommandCentralStandardImportScheme);
            schemeDef.ReadFromXml(xmlObj.XmlDef);
            return schemeDef;
        }

        private void CopyImportEntriesFromStandardImportScheme(ADIF_ImportScheme stdImportScheme,
            object[] selectedDataConnNames)
        {
            for (var i = 0; i < stdImportScheme.Items.Count; i++)
            {
                var item = stdImportScheme.Items[i];
                SetImportEntryProperties(item, selectedDataConnNames);
                // Each item is configured before it is added, so GetUniqueName checks its name
                // against the items already in the target scheme.
                scheme.Items.Add(item);
            }
        }

        private void SetImportEntryProperties(ADIF_IBase item, object[] selectedDataConnNames)
        {
            var accessibility = CommonUtils.GetAccessibility(Cntx);
            // Items that are not ADIF_BaseObject are still added by the caller but get no
            // Assistant tag, so a later rebuild does not delete them.
            if (!(item is ADIF_BaseObject importData))
            {
                return;
            }

            importData.Accessibility = accessibility;
            importData.ExecutionInstructions = string.Join(",", selectedDataConnNames);
            importData.Assistant = ADIF_CommandCentralImportAssistant;
            importData.Name = scheme.Items.GetUniqueName(importData.Name);
        }

        private void SetImportSchemeProperties(ADIF_ImportScheme stdImportScheme, object[] selectedDataConnNames)
        {
            // The assembly name and class come from the standard scheme, so the edited scheme
            // points at the same assembly and class.
            scheme.AssemblyName = stdImportScheme.AssemblyName;
            scheme.AssemblyClass = stdImportScheme.AssemblyClass;
            (scheme as ADIF_ImportScheme).ImportDataRequired = false;
            scheme.ExecutionInstructions = string.Join(",", selectedDataConnNames);
            // The description joins names with ", " while ExecutionInstructions uses ","; for
            // ["A", "B"] these give "A, B" and "A,B".
            scheme.Description = string.Format(
                ExtensionsTr.Tr(Constants.Messages.Info.CommandCentralAdifImportAssistantComments),
                string.Join(", ", selectedDataConnNames));
        }

        private void ModifyScheme(object[] selectedDataConnNames)
        {
            scheme.ExecutionInstructions = string.Join(",", selectedDataConnNames);
            // Every item is rewritten, including items not tagged by this assistant; entries are
            // neither added nor removed here.
            foreach (var item in scheme.Items)
            {
                (item as ADIF_BaseObject).ExecutionInstructions = string.Join(",", selectedDataConnNames);
            }
        }
    }
}
