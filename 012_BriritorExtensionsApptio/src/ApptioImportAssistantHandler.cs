/*
 * Runs an editor where a user picks an Apptio table or report component and turns the choice into
 * an entry of an import scheme. On entering the view it calls Init and CreateSchemeCopy, opens a
 * transaction and loads the saved entries into a list. That list is shared through view globals
 * with the presentation-object handler, which displays it and marks entries for deletion. Before
 * an edit it puts the chosen element, connector and database connection into globals and records
 * which entry is being edited; after the edit it marks that entry Edited or appends a New one. On
 * a confirmed exit the list is written into the scheme and the transaction is committed; on a
 * cancelled exit it is rolled back.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlan;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Helpers;



namespace Briritor.Extensions.Apptio
{

    [AlfaClass("EditorHandler")]
    public class ApptioImportAssistantHandler : ApptioAssistantsBaseHandler
    {
        /// <summary>
        /// Name of the report component combo: OnBeforeEdit reads it for the report Id, and
        /// UpdateControlStatuses shows or hides it.
        /// </summary>
        private const string sCtrl_cmbReportComponent = "cmbReportComponent";

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Init and CreateSchemeCopy run before ReadExistingImportEntries, which reads the
            // scheme's items.
            Init(aView);
            CreateSchemeCopy();

            // The transaction opened here is ended only in OnExitView, with a commit or a rollback
            // depending on bRes.
            this.Cntx.StartTransaction();
            ReadExistingImportEntries();
            // The list itself is stored, not a copy, so Delete marks set through this global by
            // the presentation-object handler reach SyncronizeEntries.
            aView.Globals[ApptioConstants.glob_ApptioListofEntries] = _lstEntryInfo;
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Without the select-table control there is nothing to build, so the edit proceeds
            // with no globals set.
            var sCtrlDataValue = anObject.View.FindControlByName(_ctrlName_cmbSelectTable);
            if (sCtrlDataValue == null)
            {
                return;
            }

            var selectedValue = sCtrlDataValue.Data;
            anInfo.Instance = this.Cntx.CreateTmpInstance("CntxDummy");
            var anCurrentTableInfo = new ApptioElement { Name = selectedValue };
            // For a report the Id comes from the report combo, and Name and Path come from the
            // matching report record. If no record matches a selection of "Sales", Name stays
            // "Sales" and Path is null.
            if (!IsTableSelected(anObject.View))
            {
                var ctrl_ReportComponent = anObject.View.FindControl(sCtrl_cmbReportComponent);
                anCurrentTableInfo.IsReport = true;
                anCurrentTableInfo.Id = ctrl_ReportComponent.Data;
                var anReportInfo = GetSelectedReportComponent(anObject.View);
                anCurrentTableInfo.Name = anReportInfo?.Name ?? selectedValue;
                anCurrentTableInfo.Path = anReportInfo?.Path;
            }
            anObject.Globals[ApptioConstants.glob_ApptioCurTableInfo] = anCurrentTableInfo;
            // The connector placed in globals follows IsReport: the report connector for reports,
            // the table connector otherwise.
            if (!anCurrentTableInfo.IsReport)
                anObject.Globals[ApptioConstants.glob_ApptioConnector] = _anApptioTableCon;
            else
                anObject.Globals[ApptioConstants.glob_ApptioConnector] = _anApptioReportCon;

            anObject.Globals[ApptioConstants.glob_ApptioDBConnection] = GetSelectedDbConnection();

            // OnAfterEdit looks for a list entry with this reference and appends a New entry when
            // none matches.
            _anEditEntryRef = anObject.View.BaseReference;
        }

        /// <summary>
        /// Registered for the same OnBeforeEdit event. anInfo.Reference is matched against the
        /// EntryReference values that the list rows carry.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforePOEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            var anArrList = (List<ApptioEntryInfo>)anObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries];
            // Every matching entry sets the globals, so the last match wins. With no match the
            // globals stay as they were, but the edit reference and view are still set.
            anArrList.ForEach(item =>
            {
                if (!item.EntryReference.Equals(anInfo.Reference))
                {
                    return;
                }
                anObject.Globals[ApptioConstants.glob_ApptioCurTableInfo] = item.EntryApptioTable;
                anObject.Globals[ApptioConstants.glob_ApptioDBConnection] = item.EntryApptioTable.dbConRef;
                // Connectors are rebuilt for the entry's own database connection before one of
                // them is placed in globals.
                InitializeConnectors(item.EntryApptioTable.dbConRef);
                if (!item.EntryApptioTable.IsReport)
                {
                    anObject.Globals[ApptioConstants.glob_ApptioConnector] = _anApptioTableCon;
                }
                else
                {
                    anObject.Globals[ApptioConstants.glob_ApptioConnector] = _anApptioReportCon;
                }
            });
            _anEditEntryRef = anInfo.Reference;
            anInfo.View = "ApptioTableEntry_Editor";
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            ShowProcessingMessage("htmProcessingMessage", string.Empty, anObject.View);

            // Reads the element under glob_ApptioCurrentTableInfo. When it is absent, a warning is
            // shown and the list is left unchanged.
            var anCurrentTableInfo = (ApptioElement)anObject.Globals[ApptioConstants.glob_ApptioCurrentTableInfo];
            if (anCurrentTableInfo == null)
            {
                ShowProcessingMessage("htmProcessingMessage", Briritor.Extensions.Helpers.ExtensionsTr.Tr(ApptioCommon.msgInfo_ReportComponentNA), anObject.View, MessageType.Warning);
                return;
            }

            bool bFoundEntry = false;
            // Every entry whose reference equals _anEditEntryRef gets the new element and Edited
            // status, including one loaded as Saved.
            _lstEntryInfo.ForEach(item =>
            {
                if (!_anEditEntryRef.Equals(item.EntryReference))
                {
                    return;
                }
                item.currentStatus = EntryStatus.Edited;
                item.EntryApptioTable = anCurrentTableInfo;
                bFoundEntry = true;
            });
            // A new entry gets a fresh dummy reference, so the list rows can address it before it
            // is ever saved.
            if (!bFoundEntry)
            {
                var anNewEntry = new ApptioEntryInfo
                {
                    sEntryName = anCurrentTableInfo.Name,
                    currentStatus = EntryStatus.New,
                    EntryApptioTable = anCurrentTableInfo,
                    EntryReference = GetDummyReference()
                };
                _lstEntryInfo.Add(anNewEntry);
            }
            // Clearing the global makes the next OnAfterEdit see null unless the editor sets it
            // again.
            anObject.Globals[ApptioConstants.glob_ApptioCurrentTableInfo] = null;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetFetchType(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Row 0 of the element-type enum is preselected, and the controls are switched to
            // match that value.
            var ds = this.Cntx.CreateEnumDataSet("ApptioElementTypes", false, false);
            ds.Select(0, true);
            aCtrl.DataSet = ds;
            UpdateControlStatuses(aView, aCtrl.DataSet.GetSelectedValue(0));
        }


        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetReportComponents(IAlfaView aView, IAlfaControl aCtrl)
        {
            // With no selected report there is nothing to query, and the control keeps its
            // previous data set.
            var selRecord = GetSelectedReportComponent(aView);
            if (selRecord == null) { return; }
            ShowProcessingMessage("htmProcessingMessage", string.Empty, aView);

            var oReportComponentParams = new ApptioElementProcessingParams
            {
                ElementName = selRecord.Name,
                sViewPath = selRecord.Path,
                ReadSection = ApptioElementReadSet.ReportComponents,
                SelDbConRef = GetSelectedDbConnection()
            };

            var anReportSet = _anApptioReportCon.GetReportComponentData(oReportComponentParams);
            var anDsTables = new AlfaDataSet(ApptioConstants.ApptioDBCon_Property_Name.Datum);
            if (anReportSet != null)
            {
                // Components whose name already matches an entry are skipped, ignoring case, so
                // one cannot be added twice. Components with a blank Id are also skipped. With an
                // entry "costs", components "Costs" and "Labor" (Id empty) add no rows.
                anReportSet.ApptioTables.ForEach(item =>
                {
                    var bExisting = _lstEntryInfo.FirstOrDefault(iApptio => string.Equals(iApptio.sEntryName, item.Name, StringComparison.OrdinalIgnoreCase));
                    if (bExisting != null)
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(item.Id))
                        return;

                    var aRow = anDsTables.AddEmptyRow();
                    // The Id is the row's value and the Name is its displayed text; OnBeforeEdit
                    // later reads this combo's Data as the report Id.
                    aRow[0].Set(item.Id).TranslatedDatum = item.Name;
                });
            }

            aCtrl.DataSet = anDsTables;
            // An empty result still replaces the control's data set, and a warning is shown.
            if (anDsTables.Rows.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", Briritor.Extensions.Helpers.ExtensionsTr.Tr(ApptioCommon.msgInfo_ReportComponentNA), aView, MessageType.Warning);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnFetchTypeClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateControlStatuses(aView, aCtrl.Data);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled view rolls back without touching the scheme.
            if (!bRes)
            {
                this.Cntx.EndTransaction(false);
                return;
            }
            // Synchronizing, which saves, happens before the commit.
            SyncronizeEntries();
            this.Cntx.EndTransaction(true);
            SetResultMessage(ApptioCommon.SCHEMAENTRY_INFO_UPDTEDENTRY);
        }


        private void SyncronizeEntries()
        {
            ADIF_JSONImportSet anTableDataSet = null;
            // A scheme with no sets gets one JSON import set whose ImportApptioTableData method is
            // registered for OnGetImportData. It becomes the only item and receives every new
            // entry.
            if (scheme.Items == null || scheme.Items.Count == 0)
            {
                anTableDataSet = new ADIF_JSONImportSet(scheme as ADIF_ImportScheme)
                {
                    Name = "Apptio Import",
                    ImportFile = "Apptio_IMPORT.JSON"
                };
                var anImportMethod = new QuanoLix.AlfaMethod { Name = "ImportApptioTableData", Type = "OnGetImportData" };
                anTableDataSet.Methods.Add(anImportMethod);
                scheme.Items.Clear();
                scheme.Items.Add(anTableDataSet);
            }

            _lstEntryInfo.ForEach(iEntryInfo =>
            {
                // Saved entries are unchanged and skipped; New and Edited entries are handled
                // alike.
                if (iEntryInfo.currentStatus == EntryStatus.Saved)
                    return;

                var anApptioTable = iEntryInfo.EntryApptioTable;
                for (int i = 0; i < scheme.Items.Count; i++)
                {
                    bool bNewEntry = false;

                    // The lookup reads the set at index i. An entry is changed in the sets that hold
                    // it; one that no set holds yet is added to the first set only.
                    var aDataEntry = GetExistingEntry(i, iEntryInfo.sEntryName);
                    // With three sets and an entry held only in set 2: at i=0 it is skipped
                    // because set 2 holds it, at i=1 it is skipped, and at i=2 it is updated. With
                    // one set, Range(1, 0) is empty, so set 0 is always processed.
                    if (aDataEntry == null && (i > 0 || Enumerable.Range(1, scheme.Items.Count - 1).Any(j => GetExistingEntry(j, iEntryInfo.sEntryName) != null)))
                        continue;
                    // A Delete entry is removed only from sets that hold it. One that was never
                    // saved changes nothing.
                    if (iEntryInfo.currentStatus == EntryStatus.Delete)
                    {
                        if (aDataEntry != null)
                        {
                            ((ADIF_XmlImportSet)scheme.Items[i]).Entries.Remove(aDataEntry);
                        }
                        continue;
                    }
                    else
                    {
                        if (aDataEntry != null)
                        {
                            // Here the flag marks an entry already in the set; it blocks the Add
                            // at the end so the entry is updated in place rather than added twice.
                            bNewEntry = true;
                            FileHelper.WriteToLogHelper("Exisitng entry remove.", LogSubjects.Core, Helpers.LogHelperType.Debug);
                        }
                        else
                        {
                            // A new entry is hidden, and its temp table name comes from
                            // NormalizeNameForDB with the "TMP_" prefix and _aTableName.
                            aDataEntry = new ADIF_ImportEntry(scheme as ADIF_ImportScheme);

                            aDataEntry.Name = anApptioTable.Name;
                            aDataEntry.DateFormat = "M/dd/yyyy";
                            aDataEntry.TempDBTable = Briritor.Extensions.Helpers.CommonUtils.NormalizeNameForDB(anApptioTable.Name, "TMP_", _aTableName);
                            aDataEntry.ImportTable = anApptioTable.Name ?? "";
                            aDataEntry.Accessibility = Briritor.Extensions.Helpers.CommonUtils.GetAccessibility(this.Cntx);
                            aDataEntry.Visibility = Visibility.Hidden;
                        }

                        // Each column's attribute is removed and re-added only when the column is
                        // included. Unticking a column drops its attribute, and a changed type or
                        // size replaces it.
                        anApptioTable.TableColumns.ForEach(item =>
                        {
                            var aColAttr = aDataEntry.Attributes.FindByColumn(item.BriritorColumnName);
                            if (aColAttr != null)
                            {
                                aDataEntry.Attributes.Remove(aColAttr);
                            }
                            if (item.bColInclude)
                            {
                                var aNewColAttr = new ADIF_Attribute(item.BriritorColumnName, item.eColType, item.ColSize)
                                {
                                    Column = item.BriritorColumnName,
                                    TruncateToSize = true
                                };
                                aDataEntry.Attributes.Add(aNewColAttr);
                            }
                        });
                        var anExecutionInfo = new AdifExecutionInfo
                        {
                            anApptioTable = anApptioTable,
                        };
                        // ReadExecutionInstruction deserializes this XML on the next load. An
                        // entry without it is not listed.
                        aDataEntry.ExecutionInstructions = XmlSerializableUtils.SerializeToXml(anExecutionInfo, System.Text.Encoding.UTF8);

                        if (!bNewEntry)
                            ((ADIF_XmlImportSet)scheme.Items[i]).Entries.Add(aDataEntry);
                    }
                }
            });
            // Class details and the save run once, after all entries are processed.
            UpdateSchemeClassDetails();

            this.SaveChanges();
        }

        private void UpdateSchemeClassDetails()
        {
            // The assembly name and class are filled in only when blank, so existing values are
            // kept.
            if (string.IsNullOrWhiteSpace(scheme.AssemblyName))
            {
                scheme.AssemblyName = typeof(Apptio_ADIFImportHandler).Assembly.GetName().Name;
            }

            if (string.IsNullOrWhiteSpace(scheme.AssemblyClass))
            {
                scheme.AssemblyClass = typeof(Apptio_ADIFImportHandler).FullName;
            }

            // Both flags are set on every synchronization, whatever their earlier values.
            scheme.CommitAfterRun = true;

            var anImportScheme = scheme as ADIF_ImportScheme;
            if (anImportScheme != null)
            {
                anImportScheme.ImportDataRequired = false;
            }

        }

        private ADIF_ImportEntry GetExistingEntry(int iSchema, string sEntryName)
        {
            // Returns null when the item at iSchema is not an ADIF_ImportSet or has no entry with
            // that name. iSchema must be within Items.
            var aDataSet = scheme.Items[iSchema] as ADIF_ImportSet;
            if (aDataSet != null)
            {
                var anEntry = aDataSet.Entries.FindByName(sEntryName);
                if (anEntry != null)
                {
                    return anEntry;
                }
            }
            return null;
        }



        private void ReadExistingImportEntries()
        {
            // The list is rebuilt on every call. Each loaded entry is Saved and gets a fresh
            // reference from GetDummyReference.
            _lstEntryInfo = new List<ApptioEntryInfo>();
            if (scheme.Items == null || scheme.Items.Count <= 0)
            {
                return;
            }
            foreach (ADIF_IBase adifSet in scheme.Items)
            {
                var anEntryInfo = new ApptioEntryInfo();
                // A type check is used, so ADIF_XmlImportSet and its subclasses are read
                // here.
                if (adifSet is ADIF_XmlImportSet)
                {
                    foreach (ADIF_ImportEntry adifEntry in (adifSet as ADIF_XmlImportSet).Entries)
                    {
                        anEntryInfo = new ApptioEntryInfo
                        {
                            sEntryName = adifEntry.Name,
                            currentStatus = EntryStatus.Saved
                        };
                        // Entries whose execution instructions cannot be read are left out of the
                        // list.
                        if (ReadExecutionInstruction(adifEntry, ref anEntryInfo))
                            _lstEntryInfo.Add(anEntryInfo);
                    }
                }

                // An exact type match, so only plain ADIF_ImportEntry items are read here, not
                // subclasses.
                if (adifSet.GetType() == typeof(ADIF_ImportEntry))
                {
                    var adifEntry = adifSet as ADIF_ImportEntry;
                    anEntryInfo = new ApptioEntryInfo
                    {
                        sEntryName = adifEntry.Name,
                        currentStatus = EntryStatus.Saved,
                    };
                    if (ReadExecutionInstruction(adifEntry, ref anEntryInfo))
                        _lstEntryInfo.Add(anEntryInfo);
                }

            }
        }

        private bool ReadExecutionInstruction(ADIF_ImportEntry? anImportEntry, ref ApptioEntryInfo anEntry)
        {
            // The reference is set before the checks, so it is assigned even when false is
            // returned.
            anEntry.EntryReference = GetDummyReference();
            // Returns false for a null entry, blank instructions, or XML that does not
            // deserialize.
            if (anImportEntry == null || string.IsNullOrWhiteSpace(anImportEntry.ExecutionInstructions))
            {
                return false;
            }
            AdifExecutionInfo? anExecutionInfo = XmlSerializableUtils.DeserializeFromXml<AdifExecutionInfo>(anImportEntry.ExecutionInstructions);
            if (anExecutionInfo == null)
            {
                return false;
            }

            anEntry.EntryApptioTable = anExecutionInfo.anApptioTable;
            return true;
        }

        private ApptioElement GetSelectedReportComponent(IAlfaView aView)
        {
            var anCtrl = aView.FindControl(_ctrlName_cmbSelectTable);

            if (anCtrl == null)
            {
                return null;
            }
            var sSelReport = anCtrl.Data;
            if (string.IsNullOrWhiteSpace(sSelReport)) { return null; }
            // Id is matched before Name, both ignoring case. A selection "r12" matches a record
            // with Id "R12" before any record named "r12".
            var selRecord = _anReportsDetail.ApptioTables.Find(item => string.Equals(item.Id, sSelReport, StringComparison.OrdinalIgnoreCase));
            if (selRecord == null)
            {
                selRecord = _anReportsDetail.ApptioTables.Find(item => string.Equals(item.Name, sSelReport, StringComparison.OrdinalIgnoreCase));
            }
            return selRecord;
        }

        private void UpdateControlStatuses(IAlfaView aView, string? sSelValue)
        {
            var anCtrl = aView.FindControl(_ctrlName_cmbSelectTable);
            if (anCtrl == null)
            {
                return;
            }

            // The caption shows the selected type inserted into the translated prompt.
            anCtrl.Caption = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(ApptioCommon.msgInfo_SelectToCreateEntry), sSelValue);

            bool isTable = IsTableSelected(aView);
            var anCtrl_ForTable = aView.FindControl("prtCreateTableImportEntry");
            var anCtrl_ForReport = aView.FindControl("prtCreateReportImportEntry");
            var anCtrl_cmbReport = aView.FindControl(sCtrl_cmbReportComponent);
            // The report part and the report combo are enabled and visible exactly when no table
            // is selected; the table part is the opposite. Missing controls are skipped.
            if (anCtrl_ForReport != null)
            {
                anCtrl_ForReport.Enabled = !isTable;
                anCtrl_ForReport.Visible = !isTable;
            }
            if (anCtrl_ForTable != null)
            {
                anCtrl_ForTable.Enabled = isTable;
                anCtrl_ForTable.Visible = isTable;
            }
            if (anCtrl_cmbReport != null)
            {
                anCtrl_cmbReport.Enabled = !isTable;
                anCtrl_cmbReport.Visible = !isTable;
            }
        }
    }
}
