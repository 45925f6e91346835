/*
 * Runs an editor assistant that lists, edits and marks for deletion the export entries of a
 * scheme, then writes them into the scheme when the assistant closes. OnEnterView initialises,
 * copies the scheme, starts a transaction and publishes _lstEntryInfo in the view globals. The
 * entries presentation object and both edit handlers read and change that same list instance. The
 * before-edit handlers pass table name, connection, connector and report to the entry editor
 * through object globals. OnAfterEdit merges the editor's result back into the list by the
 * reference kept in _anEditEntryRef. On a positive exit every entry not yet Saved is synchronised
 * into the scheme before the commit.
 */
#region Namespaces

using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Briritor.Extensions.Apptio

{
    [AlfaClass("EditorHandler")]
    public partial class ApptioExportAssistantHandler : ApptioAssistantsBaseHandler
    {
        #region Event Handlers

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
            CreateSchemeCopy();
            // The transaction is started after the scheme copy, and OnExitView ends it, committing only when bRes is true.
            // Edits made while the assistant is open are only written when that exit runs.
            Cntx.StartTransaction();
            ReadExistingExportEntries();
            // The list is stored by reference, so status changes made by the entries presentation
            // object are seen here at exit without copying back.
            aView.Globals[ApptioConstants.glob_ApptioListofEntries] = _lstEntryInfo;
        }
        #endregion

        /// <summary>
        /// Handles the new-entry path. A DB connection must be selected first; otherwise the view
        /// gets an error state and no instance is assigned. The current table info and report
        /// globals are seeded with plain objects, which OnAfterEdit's exact AlfaReport type check
        /// treats as no report.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            ShowProcessingMessage("htmProcessingMessage", String.Empty, anObject.View, MessageType.Info);
            IAlfaControl anApptioTable = anObject.View.FindControlByName(_ctrlName_cmbSelectTable);
            if (anApptioTable == null)
            {
                // Without the table selector on the view the edit is not prepared, and the info
                // message shown above stays visible.
                return;
            }

            AlfaReference anDBConRef = GetSelectedDbConnection();
            if (AlfaReference.IsNullOrEmpty(anDBConRef))
            {
                anObject.View.ErrorState.SetError(ExtensionsTr.Tr(ApptioCommon.msgInfo_SelectDbConnectionToProceed));
                anObject.View.ErrorState.Error = AppError.Error;
                return;
            }
            string sTableToCreate = anApptioTable.Data;
            anInfo.Instance =
                Cntx.GetInstance(GetDummyReference(true));
            anObject.Globals[ApptioConstants.glob_ApptioTableToCreate] = sTableToCreate;
            anObject.Globals[ApptioConstants.glob_ApptioDBConnection] = anDBConRef;
            anObject.Globals[ApptioConstants.glob_ApptioConnector] = _anApptioTableCon;
            anObject.Globals[ApptioConstants.glob_ApptioCurTableInfo] = new object();
            anObject.Globals[ApptioConstants.glob_BriritorReport] = new object();
            // OnAfterEdit compares list entries against this reference, and if none matches it
            // adds a new entry.
            _anEditEntryRef = anObject.View.BaseReference;
        }

        /// <summary>
        /// Handles editing an existing row. It finds the list item whose EntryReference equals the
        /// clicked row's reference and loads its table, report and connection into the globals. It
        /// re-initialises the connectors for that entry's connection so that _anApptioTableCon
        /// belongs to it, then routes to the ApptioExport_EntryEditor view.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforePOEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            List<ApptioEntryInfo> lstDatEntries =
                (List<ApptioEntryInfo>)anObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries];
            // The return inside the lambda only skips the current item, so iteration continues;
            // with duplicate references the last match sets the globals. If nothing matches, the
            // globals keep their previous values while _anEditEntryRef is still updated.
            lstDatEntries.ForEach(item =>
            {
                if (!item.EntryReference.Equals(anInfo.Reference))
                {
                    return;
                }
                anObject.Globals[ApptioConstants.glob_ApptioTableToCreate] = item.EntryApptioTable.Name;
                anObject.Globals[ApptioConstants.glob_ApptioCurTableInfo] = item.EntryApptioTable;
                anObject.Globals[ApptioConstants.glob_BriritorReport] = item.SelAlfaReport;
                anObject.Globals[ApptioConstants.glob_ApptioDBConnection] = item.EntryApptioTable.dbConRef;
                InitializeConnectors(item.EntryApptioTable.dbConRef);
                anObject.Globals[ApptioConstants.glob_ApptioConnector] = _anApptioTableCon;
            });
            _anEditEntryRef = anInfo.Reference;
            anInfo.View = "ApptioExport_EntryEditor";

        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            var anCurrentTableInfo = (ApptioElement)anObject.Globals[ApptioConstants.glob_ApptioCurrentTableInfo];

            AlfaReport selAlfaReport = null;
            Object reportObject = anObject.Globals[ApptioConstants.glob_BriritorReport];

            // The exact type comparison rejects the string.Empty and plain object placeholders
            // written by the other handlers, leaving selAlfaReport null.
            if (reportObject != null && reportObject.GetType() == typeof(AlfaReport))
            {
                selAlfaReport = (AlfaReport)reportObject;
            }

            string? sNetChange = (anObject.Globals[ApptioConstants.glob_BriritorReportNetChange])?.ToString();

            ShowProcessingMessage("htmProcessingMessage", string.Empty, anObject.View, MessageType.None);

            // If either value is missing, only an info message is shown; the list and the globals
            // are left as they were.
            if (anCurrentTableInfo == null || selAlfaReport == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(ApptioCommon.msgInfo_NoDetailsAvailable), anObject.View, MessageType.Info);
                return;
            }

            bool bFoundEntry = false;
            // Every item matching the edited reference is set to Edited, including one that was
            // still New. SyncronizeEntries handles both statuses the same way.
            _lstEntryInfo.ForEach(item =>

            {
                if (!_anEditEntryRef.Equals(item.EntryReference))
                {
                    return;
                }
                item.currentStatus = EntryStatus.Edited;
                item.EntryApptioTable = anCurrentTableInfo;
                item.SelAlfaReport = selAlfaReport;
                item.NetChangeParam = sNetChange;
                bFoundEntry = true;
            }
            );

            if (!bFoundEntry)
            {
                // The table info's Name becomes the entry name, and at sync it is also used as the
                // scheme entry's Name and ExportTable.
                _lstEntryInfo.Add(
                    new ApptioEntryInfo()
                    {
                        sEntryName = anCurrentTableInfo.Name,
                        currentStatus = EntryStatus.New,
                        EntryApptioTable = anCurrentTableInfo,
                        SelAlfaReport = selAlfaReport,
                        NetChangeParam = sNetChange,
                        EntryReference = GetDummyReference(true)
                    });
            }

            // Clearing the globals keeps the next edit from picking up this entry's table,
            // connection or report.
            anObject.Globals[ApptioConstants.glob_ApptioTableToCreate] = string.Empty;
            anObject.Globals[ApptioConstants.glob_ApptioDBConnection] = AlfaReference.Empty;
            anObject.Globals[ApptioConstants.glob_ApptioConnector] = new object();
            anObject.Globals[ApptioConstants.glob_BriritorReport] = string.Empty;
            anObject.Globals[ApptioConstants.glob_ApptioCurrentTableInfo] = null;
        }


        #region OnExit View

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled exit rolls back and skips synchronisation, so all list changes made in
            // this session are discarded.
            if (!bRes)
            {
                Cntx.EndTransaction(false);
                return;
            }

            //Save entries and add entries to scheme.
            SyncronizeEntries();

            Cntx.EndTransaction(true);
            SetResultMessage(ApptioCommon.SCHEMAENTRY_INFO_UPDTEDENTRY);
        }
        #endregion
        #region Utility Functions
        /// <summary>
        /// Saves unsaved entries State to scheme and adds to the scheme.
        /// </summary>
        private void SyncronizeEntries()
        {
            // One method object is shared, and it is attached only to newly created scheme
            // entries.
            AlfaMethod oAlfaMthd = new AlfaMethod() { Name = "OnProcessEntry", Type = "OnProcess" };
            _lstEntryInfo.ForEach(
                iEntryInfo =>
                {
                    // Saved entries are skipped, so only New, Edited and Delete entries touch the
                    // scheme.
                    if (iEntryInfo.currentStatus == EntryStatus.Saved)
                    {
                        return;
                    }
                    var anApptioTable = iEntryInfo.EntryApptioTable;
                    var anAlfaReport = iEntryInfo.SelAlfaReport;


                    ADIF_ExportEntry? entryToOperate = null;
                    bool bExistingEntry = false;

                    // Entries are matched by name, ignoring case. With an empty Items collection
                    // no lookup happens and entryToOperate stays null.
                    for (int iSchema = 0; iSchema < scheme.Items.Count; iSchema++)
                    {
                        entryToOperate = GetExistingEntry(iSchema, iEntryInfo.sEntryName);
                        if (entryToOperate != null)
                        {
                            break;
                        }
                    }

                    // A delete sets IsActive to false instead of removing the entry from Items. A
                    // Delete entry with no counterpart in the scheme writes nothing.
                    if (iEntryInfo.currentStatus == EntryStatus.Delete)
                    {
                        if (entryToOperate != null)
                        {
                            entryToOperate.IsActive = false;
                        }
                        return;
                    }

                    // An existing scheme entry keeps its other settings; only its
                    // ExecutionInstructions are replaced below.
                    if (entryToOperate != null)
                    {
                        bExistingEntry = true;
                        FileHelper.WriteToLogHelper("Exisitng entry remove.", LogSubjects.Import, LogHelperType.Info);
                    }
                    else
                    {
                        entryToOperate = new ADIF_ExportEntry((ADIF_ExportScheme)scheme)
                        {
                            ExportType = ADIF_ExportType.SYSTEM,
                            Name = iEntryInfo.sEntryName,
                            ExportTable = iEntryInfo.sEntryName,
                            Accessibility = CommonUtils.GetAccessibility(Cntx),
                            Assistant = scheme.Assistant,
                            Visibility = Visibility.Visible
                        };
                        entryToOperate.Methods.Add(oAlfaMthd);
                    }

                    var oAdifExecutionInfo = new AdifExecutionInfo()
                    {
                        anApptioTable = anApptioTable,
                        NetChangeParameter = iEntryInfo.NetChangeParam,
                        SelectedAlfaReport = anAlfaReport
                    };

                    // The report is serialised on its own into the SelAlfaReport string, and then
                    // the whole info object is serialised. ReadExecutionInstruction reverses this
                    // in the same two steps.
                    oAdifExecutionInfo.SelAlfaReport = XmlSerializableUtils.WriteXml(oAdifExecutionInfo.SelectedAlfaReport, Encoding.UTF8);
                    entryToOperate.ExecutionInstructions = XmlSerializableUtils.SerializeToXml(oAdifExecutionInfo, Encoding.UTF8);

                    // Existing entries were changed in place, so only new ones are appended.
                    if (!bExistingEntry)
                    {
                        scheme.Items.Add(entryToOperate);
                    }
                }
             );

            // Class details are filled in before saving so that the saved scheme includes them.
            UpdateSchemeClassDetails();
            SaveChanges();
        }

        /// <summary>
        /// The assembly name and class point to Apptio_ADIFExportHandler only when they are blank,
        /// so values already set are kept. CommitAfterRun is always set, and an import scheme also
        /// gets ImportDataRequired set to false.
        /// </summary>
        private void UpdateSchemeClassDetails()
        {
            if (string.IsNullOrWhiteSpace(scheme.AssemblyName))
            {
                scheme.AssemblyName = typeof(Apptio_ADIFExportHandler).Assembly.GetName().Name;
            }
            if (string.IsNullOrWhiteSpace(scheme.AssemblyClass))
            {
                scheme.AssemblyClass = typeof(Apptio_ADIFExportHandler).FullName;
            }

            scheme.CommitAfterRun = true;
            if (scheme is ADIF_ImportScheme impScheme)
            {
                impScheme.ImportDataRequired = false;
            }
        }

        /// <summary>
        /// Scans a snapshot array of the items. Because ForEach does not stop at a hit, the last
        /// entry with a matching name is returned, or null when there is none.
        /// </summary>
        private ADIF_ExportEntry GetExistingEntry(int iSchema, string sEntryName)
        {
            ADIF_ExportEntry? aDataEntry = null;
            scheme.Items.ToArray().ToList().ForEach(item =>
            {
                if (item is ADIF_ExportEntry currentEntry && currentEntry.Name.Equals(sEntryName, StringComparison.OrdinalIgnoreCase))
                {
                    aDataEntry = item as ADIF_ExportEntry;
                }
            }
          );
            return aDataEntry;
        }


        /// <summary>
        /// A fresh dummy reference is assigned first, even on the false paths. It returns false for
        /// a null entry, blank instructions, a failed deserialisation or blank report XML; in the
        /// last case EntryApptioTable has already been set. On true the report is rebuilt from its
        /// XML string and the net change parameter is copied.
        /// </summary>
        private bool ReadExecutionInstruction(ADIF_ExportEntry anImportEntry, ref ApptioEntryInfo anEntry)
        {
            anEntry.EntryReference = GetDummyReference(true);
            if (anImportEntry == null || string.IsNullOrWhiteSpace(anImportEntry.ExecutionInstructions))
            {
                return false;
            }
            var oExecInfo =
                XmlSerializableUtils.DeserializeFromXml<AdifExecutionInfo>(anImportEntry.ExecutionInstructions);
            if (oExecInfo == null)
            {
                return false;
            }

            anEntry.EntryApptioTable = oExecInfo.anApptioTable;
            if (string.IsNullOrWhiteSpace(oExecInfo.SelAlfaReport))
            {
                return false;
            }
            AlfaReport? anAlfaReport = new AlfaReport();

            XmlSerializableUtils.ReadXml(anAlfaReport, anAlfaReport.XmlElementTag, oExecInfo.SelAlfaReport);

            anEntry.SelAlfaReport = anAlfaReport;
            anEntry.NetChangeParam = oExecInfo.NetChangeParameter;

            return true;
        }

        #endregion
    }
}
