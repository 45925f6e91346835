/*
 * Intercepts export actions for ".pdf" and ".docx" so that a page-setup dialog runs before the
 * file is written. The handshake takes two passes and shares state through the sender's Globals
 * under one key. On the first pass no exchange data exists, so the incoming event is copied into a
 * pending event. It is then rewritten into a custom action that opens the dialog form, and the
 * user's saved setup, or a default one, is stored in Globals. The dialog reports its outcome
 * through PassSetupDialogResult. On the next pass that result decides whether the export proceeds
 * and whether the setup is saved for the user, and Globals and the pending event are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using MibeNor;

namespace PrideRen
{
    public class ExportPageSetupManager
    {
        /// <summary>
        /// Holds the state shared by the two passes and the dialog. One instance lives in the
        /// presentation object's Globals while the dialog cycle runs.
        /// </summary>
        private class ExportPageSetupExchangeData

        {
            internal ExportPageSetup PageSetup;
            /// <summary>
            /// Starts false when stored, so a dialog that never reports back counts as cancelled.
            /// </summary>
            internal bool DialogResult;
            /// <summary>
            /// True only when the exporting object is business graphics; the dialog reads it
            /// through IsFitToPageSettingAllowed.
            /// </summary>
            internal bool AllowFitToPageSetting;
        }

        private const string TempClassName = "CntxExportPageSetup";
        private const string DialogFormViewName = "ExportPageSetupDialog";
        private const string ConfiguredObjectType = "ExportPageSetup";
        private const string GlobalStorageKey = "ExportPageSetupExchangeData";

        // "Per-User settings" is the dummy object used to store per-user settings in an analogous way 
        // to the visualization configuration entry.
        private const string DatabaseDummyObjectName = "Per-UserSettings";

        private static readonly string[] _handledExtensions = new[] { ".pdf", ".docx" };

        /// <summary>
        /// Loads the current user's last confirmed setup. Null or empty stored XML yields null, so
        /// the caller falls back to the default setup.
        /// </summary>
        private static ExportPageSetup ReadFromDb(AlfaModelSource aMs)
        {
            string xml = aMs.POConfigurationManager.ReadFromDB(aMs.Context.GetCurrentUserName(), DatabaseDummyObjectName,
                ConfiguredObjectType);
            return xml.IsEmptyOrNull() ? null : ExportPageSetup.ReadXml(xml);
        }

        private static void WriteToDb(AlfaModelSource aMs, ExportPageSetup aSetup)
        {
            string xml = XmlSerializableUtils.WriteXml(aSetup);
            aMs.POConfigurationManager.WriteToDB(aMs.Context.GetCurrentUserName(), DatabaseDummyObjectName, ConfiguredObjectType, xml);
        }

        /// <summary>
        /// Returns true when the export should go ahead now. A null OperationInfo is not in the
        /// handled list, so such exports proceed without a dialog.
        /// </summary>
        public static bool ShouldCreateExportFile(PresentationEvent ev, AlfaModelSource aMs)
        {
            var fileExtension = ev.ActionInfo?.Button?.OperationInfo;
            if (!_handledExtensions.Contains(fileExtension))
                return true;

            var spo = ev.Sender;

            // Null means no exchange data exists yet, which is the first pass. A value means the
            // data was stored, holding either the initial false or the dialog's reported result.
            var isResponseFromSetup = GetSetupDialogResultFromGlobalStorage(spo);
            if (!isResponseFromSetup.HasValue)
            {
                PreparePageSetupDialog(ev, aMs, fileExtension);
                // False suspends this export; the rewritten event opens the dialog instead.
                return false;
            }

            var res = isResponseFromSetup.Value;
            if (res)
            {
                var pageSetupSettings = GetPageSetupFromGlobalStorage(spo);
                // Only a confirmed dialog saves the settings and hands them to the exporter as the
                // action argument.
                WriteToDb(aMs, pageSetupSettings);
                ev.ActionInfo.Argument = pageSetupSettings;
            }
            // Cleared on both outcomes, so the next export starts a fresh first pass.
            CleanGlobalStorage(spo);
            ev.PendingEvent = null;
            return res;
        }

        /// <summary>
        /// The pending copy must be taken before ev's Type, Sender and ActionInfo are overwritten,
        /// because it carries the original action.
        /// </summary>
        private static void PreparePageSetupDialog(PresentationEvent ev, AlfaModelSource aMs, string aFileExtension)
        {
            AlfaPresentationObject po = ev.Sender as AlfaPresentationObject;
            AlfaView view = po as AlfaView;
            PresentationEvent pendingEvent = new PresentationEvent(ev) { Type = PresentationEventType.Action };
            if (ev.EventPayload != null)
            {
                pendingEvent.CopyEventPayload(ev);
            }
            var eventObjAttributes = pendingEvent.XmlAttributes;
            var attributes = ev.XmlAttributes;
            // Copies every XML attribute so the pending event matches the original.
            foreach (var key in attributes.AllKeys)
            {
                eventObjAttributes[key] = attributes[key];
            }
            pendingEvent.ActionInfo.DisableInteraction = true;
            // The dialog is raised on a view: the sender itself if it is one, otherwise the view
            // it belongs to.
            ev.Sender = view ?? po.View;
            ev.PendingEvent = pendingEvent;

            var setup = ReadFromDb(aMs) ?? ExportPageSetup.CreateDefaultExportPageSetup(aMs);

            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Custom;

            AlfaButton actionButton = new AlfaButton(TempClassName)
            {
                Operation = ButtonOperation.Custom,
                ApplyTo = "System",
                View = DialogFormViewName,
                Transaction = false,
                OperationInfo = aFileExtension,
            };
            // The dialog edits a temporary instance of the context class and then saves it. The
            // setup travels as the argument, and the original file extension travels in the
            // button's OperationInfo.
            ev.ActionInfo = new AlfaActionInfo(actionButton)
            {
                Instance = aMs.CreateTmpInstance(aMs.FindClassByName(TempClassName)),
                NextOperation = ButtonOperation.Save,
                RescanAfterExecution = false,
                Argument = setup,
                JavaScriptResult = ev.ActionInfo?.JavaScriptResult ?? string.Empty,
                ExecuteOnBeforeEdit = false,
                ExecuteOnAfterEdit = false,
            };

            // Stored under the original sender, captured before ev.Sender was reassigned.
            SavePageSetupIntoGlobalStorage(po, setup);
        }

        /// <summary>
        /// Falls back from the object's own name as a view, to its owning view's name, to the
        /// object's name, and finally to "(unknown)".
        /// </summary>
        private static string GetViewName(IPresentationObject anObject)
        {
            if (anObject is AlfaView view)
                return view.Name;
            if (anObject is AlfaPresentationObject alfaPo)
            {
                string s = alfaPo.View?.Name;
                return s.HasContent() ? s : alfaPo.Name;
            }
            return "(unknown)";
        }

        private static void CleanGlobalStorage(IPresentationObject aPresentationObject)
        {
            aPresentationObject.Globals.Remove(GlobalStorageKey);
        }

        private static ExportPageSetupExchangeData GetPageSetupExchangeDataFromGlobalStorage(IPresentationObject aPresentationObject)
        {
            return aPresentationObject.Globals[GlobalStorageKey] as ExportPageSetupExchangeData;
        }

        private static void StoreExportPageSetupExchangeDataToGlobalStorage(IPresentationObject aPresentationObject, ExportPageSetupExchangeData aData)
        {
            aPresentationObject.Globals[GlobalStorageKey] = aData;
        }

        private static void SavePageSetupIntoGlobalStorage(IPresentationObject aPresentationObject, ExportPageSetup aSetup)
        {
            var exportPageSetupExchangeData = new ExportPageSetupExchangeData
            {
                DialogResult = false,
                AllowFitToPageSetting = aPresentationObject is AlfaPresentationBusinessGraphics,
                PageSetup = aSetup,
            };
            StoreExportPageSetupExchangeDataToGlobalStorage(aPresentationObject, exportPageSetupExchangeData);
        }

        public static ExportPageSetup GetPageSetupFromGlobalStorage(IPresentationObject aPresentationObject)
        {
            return GetPageSetupExchangeDataFromGlobalStorage(aPresentationObject)?.PageSetup;
        }

        public static bool IsFitToPageSettingAllowed(IPresentationObject aPresentationObject)
        {
            return GetPageSetupExchangeDataFromGlobalStorage(aPresentationObject)?.AllowFitToPageSetting ?? false;
        }

        /// <summary>
        /// Throws when no exchange data is stored, that is, when called outside a dialog cycle
        /// started by PreparePageSetupDialog.
        /// </summary>
        public static void PassSetupDialogResult(IPresentationObject aPresentationObject, bool bResult)
        {
            var exchangeData = GetPageSetupExchangeDataFromGlobalStorage(aPresentationObject);
            if (exchangeData == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Incorrect storage settings."));
            }
            exchangeData.DialogResult = bResult;
        }

        private static bool? GetSetupDialogResultFromGlobalStorage(IPresentationObject aPresentationObject)
        {
            return GetPageSetupExchangeDataFromGlobalStorage(aPresentationObject)?.DialogResult;
        }
    }
}
