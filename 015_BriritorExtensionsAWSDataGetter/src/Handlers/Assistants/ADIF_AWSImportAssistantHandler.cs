/*
 * Editor handler for the AWS import assistant, which adds AWS import entries to an ADIF import
 * scheme or updates existing ones. When the view opens, the handler loads the AWS data connection
 * names from the AmazonWebServicesConfig XML object into a selection control. It preselects the
 * names stored earlier in the scheme's or an entry's execution instructions. On a confirmed exit,
 * it either copies the entries of a standard import scheme template into an empty scheme or
 * rewrites the stored connection list in an existing one. Both paths run inside one transaction.
 * The selected names travel as a comma-joined string in `ExecutionInstructions`, which is both
 * written and read back here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.Helpers;
using A = PrideRen;
using Messages = Briritor.Extensions.AWSDataGetter.Constants.Messages;

namespace Briritor.Extensions.AWSDataGetter.Handlers.Assistants
{
    [AlfaClass("EditorHandler")]
    public class ADIF_AWSImportAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Name of the view control that shows status and error text for this assistant.
        /// </summary>
        private const string ProcessingMessageControl = "htmProcessingMessage";
        /// <summary>
        /// Name of the XML object that holds the template import scheme whose entries are copied
        /// in.
        /// </summary>
        private const string AWSStandardImportScheme = "AWSStandardImportScheme";
        /// <summary>
        /// Marker written to each entry's `Assistant` property; `IsNewScheme`,
        /// `GetSelectedDataConnections` and `ModifyScheme` find this assistant's entries by
        /// comparing against it.
        /// </summary>
        private const string ADIF_AWSImportAssistant = "AWSImport_Assistant";
        private const string AmazonWebServicesConfig = "AmazonWebServicesConfig";

        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            // An empty scheme passes with `AppError.None`; any existing item turns the result into
            // a Warning carrying the confirmation text.
            ErrorState result = new ErrorState { Error = AppError.None };

            if (scheme.Items.Count == 0)
                return result; // OK

            result.Error = AppError.Warning;
            result.Message = ExtensionsTr.Translate("Modifying an existing AWS ADIF scheme using the AWS Import Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the AWS Import Assistant? You may want to consider setting a restore point using the Set Restore Point function.", true);

            return result;
        }

        /*
         * Entry
         */
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // `Init` runs first, and only then is an empty Info message put into the
                // processing message control.
                base.Init(aView);

                ShowProcessingMessage(ProcessingMessageControl, string.Empty, aView, MessageType.Info);
            }
            catch (Exception exc)
            {
                // Combines the messages of the whole exception chain into the translated load
                // error and records it on the view instead of rethrowing.
                Exception er = new Exception(string.Format(ExtensionsTr.Tr(Messages.Error.AWS_ADIF_ASSISTANT_LOAD_ERROR), exc.GetCombinedMessageFromExceptions()));
                aView.ErrorState.Set(er, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataConnections(IAlfaView aView,
                IAlfaControl aCtrl)
        {
            try
            {
                // The configuration is rebuilt from the XML object on every control data request.
                DataGetterConfig config = GetConfig();

                // With no connections, an error is shown and the control's dataset is left unset,
                // so there is nothing to select.
                if (config.DataConnections.Count == 0)
                {
                    ShowProcessingMessage(ProcessingMessageControl, ExtensionsTr.Tr(Messages.Error.AWS_ADIF_ASSISTANT_NO_DATA_CONNECTIONS), 
                        aView, MessageType.Error);
                    return;
                }

                SetDataConnections(aCtrl, config.DataConnections);
            }
            catch (Exception exc)
            {
                ShowProcessingMessage(ProcessingMessageControl, string.Format(ExtensionsTr.Tr(Messages.Error.AWS_ADIF_ASSISTANT_GET_CONTROL_DATA_ERROR), 
                    exc.GetCombinedMessageFromExceptions()), aView, MessageType.Error);
                return;
            }
        }

        private DataGetterConfig GetConfig()
        {
            var awsConfig = CommonUtils.GetXmlObject(Cntx, AmazonWebServicesConfig);
            var serverVars = new List<string>();

            // The same `serverVars` list instance is passed both to `ApplyServerVarsToXmlObject`
            // and to the `DataGetterConfig` constructor.
            var config = new DataGetterConfig(AlfaUtils.ApplyServerVarsToXmlObject(Cntx.ModelSource, awsConfig, serverVars, false), serverVars);

            return config;
        }

        private void SetDataConnections(IAlfaControl aCtrl, IEnumerable<DataConnection> dataConnections)
        {
            // Only connection names go into the control, so the names are what get stored and
            // matched later.
            AlfaStrArray strArray = new AlfaStrArray();

            foreach (DataConnection dataConnection in dataConnections)
                strArray.Add(dataConnection.Name);

            AlfaDataSet dSet = this.Cntx.CreateStringDataSet(strArray, false, false, false);
            aCtrl.DataSet = dSet;
            var selectedDataConnections = GetSelectedDataConnections();

            if (selectedDataConnections.Length == 0)
                return;

            // Preselects the names saved by an earlier run, using the precedence of
            // `GetSelectedDataConnections`.
            foreach (string dataConnName in selectedDataConnections)
                dSet.Select(dataConnName, true);

        }

        /// <summary>
        /// Scheme-level instructions win; otherwise the first entry tagged with this assistant is
        /// used; otherwise the result is empty. For example, "Prod,Test" splits into ["Prod",
        /// "Test"]. No trimming is done, which matches the comma-only `Join` used when saving.
        /// </summary>
        private string[] GetSelectedDataConnections()
        {
            if (!String.IsNullOrEmpty(scheme.ExecutionInstructions))
                return scheme.ExecutionInstructions.Split(',');

            for (int i = 0; i < scheme.Items.Count; i++)
            {
                // An item that is not an `ADIF_BaseObject`, or has a null `Assistant`, throws
                // `NullReferenceException` on the next line; `GetDataConnections` catches that and
                // shows it as an error.
                var item = scheme.Items[i] as ADIF_BaseObject;

                if (item.Assistant.Equals(ADIF_AWSImportAssistant))
                    return item.ExecutionInstructions.Split(',');
            }

            return new string[0];
        }

        /*
         * Exit handling
         */
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            // A cancelled exit changes nothing and opens no transaction.
            if (!bRes)
                return;

            // `transActive` ensures `EndTransaction` runs only if `StartTransaction` ran; `commit`
            // becomes true only after every step succeeded.
            bool transActive = false;
            bool commit = false;

            try
            {
                // The selection is read before the transaction starts, so a failure here needs no
                // transaction cleanup.
                AlfaStrArray selectedDataConnections = this.Cntx.GetStrArrayValue(view.BaseReference, "DataConnections");

                Cntx.StartTransaction();

                transActive = true;

                if (IsNewScheme())
                    CreateNewScheme(view, selectedDataConnections.ToArray());
                else
                    ModifyScheme(selectedDataConnections.ToArray());

                // SaveChanges runs inside the transaction. On failure the exception is reported in
                // the view, and the transaction is ended without committing.
                base.SaveChanges();

                base.SetResultMessage(ExtensionsTr.Tr(Messages.Info.AWS_ADIF_IMPORT_ASSISTANT_LOGOUT_MSG));
                commit = true;
            }
            catch (Exception exc)
            {
                view.ErrorState.SetError(string.Format(ExtensionsTr.Tr(Messages.Error.AWS_ADIF_ASSISTANT_IMPORT_ENTRIES_CREATION_ERROR), exc.GetCombinedMessageFromExceptions()));
            }
            finally
            {
                if (transActive)
                    Cntx.EndTransaction(commit);
            }
        }

        /// <summary>
        /// A scheme counts as new only when it has neither scheme-level instructions nor any entry
        /// tagged with this assistant.
        /// </summary>
        private bool IsNewScheme()
        {
            // If the following value is set, the scheme does already run the AWS Data Getter.
            if (!String.IsNullOrEmpty(scheme.ExecutionInstructions))
                return false;

            // If the following value is not set, check if the ADIF scheme contains AWS import entries.
            for (int i = 0; i < scheme.Items.Count; i++)
            {
                if (((scheme.Items[i] as ADIF_BaseObject).Assistant).Equals(ADIF_AWSImportAssistant))
                    return false;
            }

            return true;
        }

        private void CreateNewScheme(IAlfaView view, object[] selectedDataConnNames)
        {
            CreateAWSImportEntries(view, selectedDataConnNames);
        }

        private void CreateAWSImportEntries(IAlfaView aView, object[] selectedDataConnNames)
        {
            // The following method initializes the backup of the original ADIF Scheme.
            base.CreateSchemeCopy();

            ADIF_ImportScheme stdImportScheme = CreateStandardImportSchemeFromXmlObj();
            CopyImportEntriesFromStandardImportScheme(stdImportScheme, selectedDataConnNames);
            // Runs after the entries are copied, because it reads `AssemblyName` and
            // `AssemblyClass` from the same template object.
            SetImportSchemeProperties(stdImportScheme, selectedDataConnNames);
        }

        private ADIF_ImportScheme CreateStandardImportSchemeFromXmlObj()
        {
            ADIF_ImportScheme importScheme = new ADIF_ImportScheme();

            AlfaXmlObject xaImportScheme = CommonUtils.GetXmlObject(this.Cntx, AWSStandardImportScheme);
            importScheme.ReadFromXml(xaImportScheme.XmlDef);

            return importScheme;
        }

        private void CopyImportEntriesFromStandardImportScheme(ADIF_ImportScheme stdImportScheme, object[] selectedDataConnNames)
        {
            // Entry objects are moved from the template into this scheme as they are, after their
            // properties have been adjusted.
            for (int idx = 0; idx < stdImportScheme.Items.Count; idx++)
            {
                ADIF_IBase importEntry = stdImportScheme.Items[idx];

                SetImportEntryProperties(importEntry, selectedDataConnNames);

                scheme.Items.Add(importEntry);
            }
        }

        private void SetImportEntryProperties(ADIF_IBase item, object[] selectedDataConnNames)
        {
            AlfaAccessibility accessibility = CommonUtils.GetAccessibility(this.Cntx);

            var importEntry = item as ADIF_BaseObject;

            // Entries that are not `ADIF_BaseObject` are still added to the scheme, just without
            // these properties set.
            if (importEntry == null)
                return;

            importEntry.Accessibility = accessibility;
            // Stores the selection in the same form read back later; for example, ["Prod", "Test"]
            // becomes "Prod,Test".
            importEntry.ExecutionInstructions = string.Join(",", selectedDataConnNames);
            importEntry.Assistant = ADIF_AWSImportAssistant;
            // Entries are added one at a time, so each name is made unique against the entries
            // already added, including earlier copies from this template.
            importEntry.Name = scheme.Items.GetUniqueName(importEntry.Name);
        }

        private void SetImportSchemeProperties(ADIF_ImportScheme stdImportScheme, object[] selectedDataConnNames)
        {
            //Copy Assembly Name and Class Name from the standard import scheme.
            scheme.AssemblyName = stdImportScheme.AssemblyName;
            scheme.AssemblyClass = stdImportScheme.AssemblyClass;
            ((ADIF_ImportScheme)scheme).ImportDataRequired = false;
            scheme.ExecutionInstructions = string.Join(",", selectedDataConnNames);

            // Set scheme properties
            scheme.Description = string.Format(
                ExtensionsTr.Tr(Messages.Info.AWS_ADIF_IMPORT_ASSISTANT_COMMENTS),
                string.Join(", ", selectedDataConnNames));
        }

        private void ModifyScheme(object[] selectedDataConnNames)
        {
            // Only the stored connection lists change; no entries are added or removed, so entries
            // from the template are not refreshed.
            scheme.ExecutionInstructions = string.Join(",", selectedDataConnNames);

            for (int i = 0; i < scheme.Items.Count; i++)
            {
                // Same `as` cast as in `GetSelectedDataConnections`, so a non-`ADIF_BaseObject`
                // item throws here; this is caught and reported by `OnExitView`.
                var item = scheme.Items[i] as ADIF_BaseObject;

                // Search the import entries added by this ADIF Assistant.
                if (item.Assistant.Equals(ADIF_AWSImportAssistant))
                    item.ExecutionInstructions = string.Join(",", selectedDataConnNames);
            }
        }
    }
}
