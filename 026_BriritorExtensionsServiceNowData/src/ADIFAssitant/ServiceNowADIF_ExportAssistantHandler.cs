/*
 * Drives an editor assistant that turns configured data connection entries into export entries of
 * an ADIF export scheme. On entering the view it builds two parallel instruction lists. One is a
 * stored baseline, made from the scheme's saved execution instructions merged with the extension
 * configuration; the other is a working copy that the controls edit. Choosing a report loads its
 * class properties and fetches the web service fields, which a grid maps to report properties;
 * creating an entry serializes the working instruction into the scheme. A transaction opened in
 * OnEnterView is committed on a confirmed exit and rolled back on a cancelled one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrideRen;
using ITPlanSolution;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Reflection;
using System.Dynamic;

namespace Briritor.Extensions.ServiceNowDataGetter.ADIFAssitant
{
    /// <summary>
    /// The fields below carry state between the event handlers: OnEnterView and the control data
    /// handlers fill them, and the button handlers and OnExitView read them back.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class ServiceNowADIF_ExportAssistantHandler : ADIF_AssistantHandlerBase
    {

        /// <summary>
        /// Replaced in InitializeEditEntryDataSet by the "ServiceNowExportConfig" configuration
        /// read from the context. Its data transfer mappings supply the connections and entries,
        /// and its data type mappings decide which report properties are offered for each web
        /// service field.
        /// </summary>
        private ServiceNowExtensionConfig _extCnfg = new ServiceNowExtensionConfig();
        /// <summary>
        /// Stored baseline: one instruction per entry of every active data transfer mapping,
        /// carrying the content saved in the scheme when the entry already exists. The combo lists,
        /// the button caption and the change statuses in GetMergedAttributes read from it.
        /// </summary>
        private List<EntryExecutionInstruction> _lstExecutionInstruction = new List<EntryExecutionInstruction>();
        private readonly string _cmbReportCombo = "cmboBriritorReport";
        /// <summary>
        /// Set when loading fails or an import scheme was opened. While it is true, the handlers
        /// that would otherwise clear the message area leave it alone, so the load error stays in
        /// place.
        /// </summary>
        private bool bOnLoadError = false;
        private readonly string _cmboSelectDataConnection = "cmboSelectDataConnection";
        /// <summary>
        /// Marks unsaved edits. Choosing a report, the attribute button and any property change in
        /// the grid set it, and a successful OnCreateEntryClick clears it. OnExitView refuses a
        /// confirmed close while it is true.
        /// </summary>
        private bool _bEditHappened = false;
        /// <summary>
        /// Working instructions edited by the assistant. Each item is a CreateCopy of its stored
        /// counterpart, added in the same loop, so both lists hold the same connection and entry
        /// pairs in the same order.
        /// </summary>
        private List<EntryExecutionInstruction> _lstCurrentExeInstruction = new List<EntryExecutionInstruction>();
        /// <summary>
        /// Class property lists keyed by report name. When a key is present,
        /// GetSelectedReportClassDetails skips the web service fetch for that report name, and
        /// GetMergedAttributes uses the list of the selected report to decide whether a saved
        /// mapping still exists.
        /// </summary>
        private readonly Dictionary<string, List<BriritorClassPropertyDetail>> _dtCurrentAlfaClassDetails = new Dictionary<string, List<BriritorClassPropertyDetail>>();
        /// <summary>
        /// Column indexes are set in CreateColumnEditScheme and read back in
        /// UpdateBriritorClassPropertySel, so the grid must be built before an entry is saved.
        /// </summary>
        private int _iColIdxSNOWWSColumnName = -1;
        private int _iColIdxAlfaClassPropertyName = -1;
        private int _iColIdxAlfaExistClassPropertyName = -1;
        private int _iColIdxSNOWCharacteristics = -1;
        private int _iColIdxSNOWPropertyName = -1;
        private int _iColIdxSNOWPropertyType = -1;
        private int _iColIdxSNOWTableName = -1;
        private int _iColIdxSNOWTransformMap = -1;

        /// <summary>
        /// Loaded in OnGetBriritorReportPropertiesDisplayOptions. ReadReportDisplayOption uses it
        /// to turn the translated text of the display combo back into an option index, and falls
        /// back to the default while it is null.
        /// </summary>
        private AlfaEnum? _aBriritorReportDisplayEnum;
        /// <summary>
        /// All reports known to the model, read on entering the view; GetValidReports filters this
        /// array and expects it to be set.
        /// </summary>
        private AlfaReportArray? _oAnAlfaReportArray;

 
        #region PreProcessing
        /// <summary>
        /// Returns no error only for a non-null scheme with a non-null item list of count zero;
        /// anything else, including a null scheme, yields a warning whose message asks for
        /// confirmation before the scheme is modified.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme oCurrentAdifScheme)
        {
            ErrorState oErrorState = new ErrorState() { Error = AppError.None };
            // With a null Items list the lifted comparison null <= 0 is false, so such a scheme
            // also gets the warning rather than a silent start.
            if (oCurrentAdifScheme != null && oCurrentAdifScheme.Items?.Count <= 0)
            {
                return oErrorState;
            }
            oErrorState.Error = AppError.Warning;
            oErrorState.Message = ExtensionsTr.Translate("Modifying an existing ServiceNow ADIF scheme using the ServiceNow Export Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the ServiceNow Export Assistant?", true);
            return oErrorState;
        }
        #endregion
        #region Events

        /// <summary>
        /// The order matters: the scheme copy and the instruction lists must exist before the
        /// reports are read, and the in-memory transaction is opened only after all of them. Any
        /// exception, or an import scheme, sets bOnLoadError and leaves an error in the message
        /// area.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                Init(aView);
                CreateSchemeCopy();
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView, MessageType.None);
                InitializeEditEntryDataSet(aView);
                ReadAlfaCurrentActiveReports(aView);
                UpdateInMemoryTransaction(true);
                // The import scheme check runs after the setup, so its message replaces the
                // cleared processing message and stays there because bOnLoadError is now set.
                if (scheme is ADIF_ImportScheme)
                {
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error occurred while loading import scheme used for export.", true), aView, MessageType.Error);
                    bOnLoadError = true;
                }
            }
            catch (Exception oEx)
            {
                bOnLoadError = true;
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while loading: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Lists each data connection named by the stored instructions once, in first-seen order.
        /// The duplicate check is List.Contains, which uses ordinal, case-sensitive string
        /// equality, so "Conn" and "conn" both appear while a second "Conn" does not. Example: "A",
        /// "B", "A" gives "A", "B".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetDataConnectionNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray oDataConNameArray = new AlfaStrArray();
                List<string> lstDataConName = new List<string>();
                _lstExecutionInstruction.ForEach(item =>
                {
                    if (!lstDataConName.Contains(item.DataConnectionName))
                    {
                        oDataConNameArray.Add(item.DataConnectionName);
                        lstDataConName.Add(item.DataConnectionName);
                    }
                });
                AlfaDataSet oDataConntDataSet = Cntx!.CreateStringDataSet(oDataConNameArray, false, false, false);
                oDataConntDataSet.SelectionMode = DataSetSelMode.Single;
                aCtrl.DataSet = oDataConntDataSet;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("An error occurred while loading the XML element DataConnection: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Lists the entries of the selected connection, compared case-insensitively, and
        /// preselects those whose instruction is active. Example: for connection "C1" with entry
        /// "E1" (saved, active) and entry "E2" (never created), the rows are "E1" and "E2" followed
        /// by the translated not-created suffix, and only "E1" is preselected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetListOfEntries(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray oDataConNameArray = new AlfaStrArray();
                string sSelectedDataConnection = aView.GetControlValue(_cmboSelectDataConnection, true);
                // A blank value or the translated placeholder counts as no selection, and the
                // control receives an empty data set.
                if (string.IsNullOrWhiteSpace(sSelectedDataConnection) || string.Equals(sSelectedDataConnection, ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_SELECTDATACONNECTIONNAME), StringComparison.OrdinalIgnoreCase))
                {
                    aCtrl.DataSet = new AlfaDataSet();
                    return;
                }
                AlfaStrArray oActiveEntries = new AlfaStrArray();
                _lstExecutionInstruction.ForEach(item =>
                {
                    if (string.Equals(item.DataConnectionName, sSelectedDataConnection, StringComparison.OrdinalIgnoreCase))
                    {
                        string sAppendedEntryName = item.DataConnectionEntryName;
                        if (!item.EntryExists)
                        {
                            // The suffix makes the display name differ from
                            // DataConnectionEntryName; UpdateEntryActiveState accepts both forms
                            // when it matches checked rows back to entries.
                            sAppendedEntryName += ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_ENTRYNOTCREATED);
                        }
                        oDataConNameArray.Add(sAppendedEntryName);
                        if (item.bIsActive)
                        {
                            oActiveEntries.Add(sAppendedEntryName);
                        }
                    }
                });

                AlfaDataSet ds = Cntx!.CreateStringDataSet(oDataConNameArray, false, false, false);
                BriritorServiceNowCommon.PreSelectRows(ref ds, oActiveEntries);
                aCtrl.DataSet = ds;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while loading entry names : {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Fills the single-selection entry list of the selected connection with the bare entry
        /// names, without the not-created suffix used in OnGetListOfEntries.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetListOfEditUpdateEntries(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sSelectedDataConnection = aView.GetControlValue(_cmboSelectDataConnection, true);
                AlfaStrArray oDataConNameArray = new AlfaStrArray();
                // An empty data set is assigned first, so the control is cleared even when no
                // connection is selected and the method returns early.
                aCtrl.DataSet = Cntx!.CreateStringDataSet(oDataConNameArray, false, false, false);

                if (string.IsNullOrWhiteSpace(sSelectedDataConnection) || string.Equals(sSelectedDataConnection, ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_SELECTDATACONNECTIONNAME), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _lstExecutionInstruction.ForEach(item =>
                {
                    if (string.Equals(item.DataConnectionName, sSelectedDataConnection, StringComparison.OrdinalIgnoreCase))
                    {
                        oDataConNameArray.Add(item.DataConnectionEntryName);
                    }
                });
                AlfaDataSet entryEditUpdateDataSet = Cntx!.CreateStringDataSet(oDataConNameArray, false, false, false);
                entryEditUpdateDataSet.SelectionMode = DataSetSelMode.Single;
                aCtrl.DataSet = entryEditUpdateDataSet;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while populating entries: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Offers the reports that pass GetValidReports for the category of the selected working
        /// instruction. When the entry already exists, its saved report is preselected; if the
        /// filter no longer admits that report, it is appended to the list first.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetActiveAlfaReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (!RequiredSelectionCompleted(aView, out string sSelectedDataConnection, out string sSelectedDataConEntry))
                {
                    return;
                }
                EntryExecutionInstruction? oCurrentExeInst = GetCurrentExecutionInstruction(aView, true);
                if (oCurrentExeInst == null)
                {
                    if (!bOnLoadError)
                    {
                        ShowProcessingMessage("htmProcessingMessage", string.Empty, aView, MessageType.None);
                    }
                    return;
                }
                AlfaStrArray oValidReports = GetValidReports(oCurrentExeInst.sAlfaReportCategory);
                // This first assignment leaves the control with the filtered list even when the
                // method stops at the empty case below.
                aCtrl.DataSet = Cntx!.CreateStringDataSet(oValidReports, false, false, false);
                if (oValidReports.Count <= 0)
                {
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("No reports have been found matching the specified values for the Type and Category attributes.", true), aView, MessageType.Error);
                    return;
                }
                AlfaDataSet ds = Cntx!.CreateStringDataSet(oValidReports, false, false, false);
                int iSelectedIndex = -1;
                if (oCurrentExeInst.EntryExists)
                {
                    // Example: the saved report "R1" is not among the valid reports "R2" and "R3",
                    // so it is appended, the data set is rebuilt and row 2 is selected. An
                    // existing entry is expected to carry a SelectedReport here.
                    iSelectedIndex = ds.FindRowIndexByValue(ds.Columns![0], oCurrentExeInst.SelectedReport!.Name);
                    if (iSelectedIndex == -1)
                    {
                        oValidReports.Add(oCurrentExeInst.SelectedReport!.Name);
                        ds = Cntx!.CreateStringDataSet(oValidReports, false, false, false);
                        iSelectedIndex = ds.FindRowIndexByValue(ds.Columns![0], oCurrentExeInst.SelectedReport!.Name);
                    }
                }
                if (iSelectedIndex != -1)
                {
                    ds.Select(iSelectedIndex, true);
                }
                ds.SelectionMode = DataSetSelMode.Single;
                aCtrl.DataSet = ds;
                // The caption follows the stored list, so it reads "Update Entry" only for entries
                // that have been saved.
                UpdateButtonsCaption(aView);

            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while populating report details: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Reads the report combo, loads the report's class details unless they are cached, and
        /// then marks the session as edited, even when the same report was chosen again.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void GetSelectedReportDetails(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sSelectedAlfaReport = aView.GetControlValue(_cmbReportCombo, true);
                if (string.IsNullOrWhiteSpace(sSelectedAlfaReport))
                {
                    return;
                }

                UpdateCurrentSelectionOnLoad(aView, sSelectedAlfaReport);
                _bEditHappened = true;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while populating report details: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Builds the mapping grid for the selected working instruction and does nothing while no
        /// report or the placeholder is chosen. The option read from the display combo decides how
        /// class and property names appear in the grid's drop-downs.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void GetTableColumnDetails(AlfaPresentationDataSet anObject)
        {
            try
            {
                string sSelectedAlfaReport = anObject.View.GetControlValue(_cmbReportCombo, true);
                if (string.IsNullOrWhiteSpace(sSelectedAlfaReport) || string.Equals(sSelectedAlfaReport, ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORT_SELECTBRIRITORREPORT), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                EntryExecutionInstruction? oCurrentExeInst = GetCurrentExecutionInstruction(anObject.View, true);
                if (oCurrentExeInst == null)
                {
                    return;
                }
                int iReportDisplayOption = ReadReportDisplayOption(anObject.View);
                anObject.DataSet = CreateColumnEditScheme(anObject.View, oCurrentExeInst, iReportDisplayOption);
                BriritorServiceNowCommon.CreateImageLegend(ref anObject, false);
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while populating attribute table parameters: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), anObject.View, MessageType.Error);
            }

        }

        /// <summary>
        /// Offers the Date and DateTime query parameters of the selected report as NetChange
        /// candidates. Before that it calls GetSelectedReportClassDetails, which attaches the
        /// report and its class list to the working instruction and fetches the web service fields
        /// only the first time a report name is seen.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetNetChangeParams(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sSelectedAlfaReport = aView.GetControlValue(_cmbReportCombo, true);
                if (string.IsNullOrWhiteSpace(sSelectedAlfaReport))
                {
                    return;
                }
                AlfaStrArray oAlfaQueryParams = new AlfaStrArray();
                aCtrl.DataSet = Cntx!.CreateStringDataSet(oAlfaQueryParams, false, false, false);
                GetSelectedReportClassDetails(aView, sSelectedAlfaReport);

                EntryExecutionInstruction? oCurrentExeInst = GetCurrentExecutionInstruction(aView, true);
                AlfaReport? oSelectedAlfaReport = oCurrentExeInst?.SelectedReport;
                // When the working instruction holds no report object, the report is looked up by
                // name. A report without a name ends the method with the empty list already in
                // place.
                if (oCurrentExeInst?.SelectedReport == null)
                {
                    oSelectedAlfaReport = Cntx!.ModelSource!.ReportManager.GetReport(sSelectedAlfaReport);
                }
                if (string.IsNullOrWhiteSpace(oSelectedAlfaReport?.Name))
                {
                    return;
                }
                // Example: parameters ":From" (Date), ":Until" (DateTime) and ":Owner" (String)
                // give the candidates ":From" and ":Until", with the names kept exactly as the
                // query reports them.
                oSelectedAlfaReport.GetQueryParamerterInfos(Cntx.ModelSource).ForEach(item =>
                {
                    if (item.ParamType == AlfaValueType.Date || item.ParamType == AlfaValueType.DateTime)
                    {
                        oAlfaQueryParams.Add(item.ParamName);
                    }
                });
                AlfaDataSet oAlfaQueryParamsDataSet = PopulateNetChangeParams(oAlfaQueryParams, oCurrentExeInst);
                aCtrl.DataSet = oAlfaQueryParamsDataSet;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while reading NetChange parameters: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Fills the display option combo from the "BriritorReportPropertiesDisplayOptions"
        /// enumeration. It preselects the option saved in the stored instruction, or
        /// DefinedClassAndPropertyNames when none is saved. The enumeration is kept in a field for
        /// ReadReportDisplayOption.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBriritorReportPropertiesDisplayOptions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                _aBriritorReportDisplayEnum = Cntx!.ModelSource!.EnumManager.FindEnum("BriritorReportPropertiesDisplayOptions");
                if (_aBriritorReportDisplayEnum == null)
                {
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("An error occurred while fetching the enumeration specifying the display options of the configured report.", true), aView, MessageType.Error);
                    return;
                }
                AlfaStrArray oEnumDataSetArray = new AlfaStrArray();
                foreach (string sDspOpt in _aBriritorReportDisplayEnum.Content)
                {
                    oEnumDataSetArray.Add(sDspOpt);
                }
                AlfaDataSet oAlfaEnumDataSet = Cntx!.CreateStringDataSet(oEnumDataSetArray, false, false, false);
                EntryExecutionInstruction? oCurrentExeInst = GetCurrentExecutionInstruction(aView);
                string? reportDisplayOpt = oCurrentExeInst?.EntrylstAttributes?.AlfaReportDisplayOption;
                // The option is used directly as a row index, so the order of the enumeration
                // content has to match the ReportPropDisplayOptions values. Example: a saved "2"
                // selects the third row. Convert.ToInt32 throws on text that is not a number, and
                // the catch below handles that.
                int iReportDisplayOpt = !string.IsNullOrWhiteSpace(reportDisplayOpt) ? System.Convert.ToInt32(reportDisplayOpt) : (int)ReportPropDisplayOptions.DefinedClassAndPropertyNames;
                oAlfaEnumDataSet.TranslateEnumValues("Name");
                oAlfaEnumDataSet.Select(iReportDisplayOpt, true);

                aCtrl.DataSet = oAlfaEnumDataSet;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while reading NetChange parameters: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Fetches the web service fields for the selected working instruction when it has no saved
        /// entry or when its report differs from the chosen one. For an unchanged saved entry it
        /// only reports that the entry exists. FindSelectedInstruction returns the list item
        /// itself, so the changes land in the working list.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCreateAttributesClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView, MessageType.None);
                EntryExecutionInstruction? oCurrentExeInst = FindSelectedInstruction(_lstCurrentExeInstruction, aView);
                if (oCurrentExeInst == null)
                {
                    return;
                }
                if (!ValidateReportSelection(aView, out string sAlfaReportName))
                {
                    return;
                }
                // Example: an entry saved with report "R1" and now set to "R2" is treated as new.
                // UpdateAttributeInfo replaces its attributes, and the grid is built without the
                // existing-property column. The report name comparison ignores case.
                if (oCurrentExeInst!.SelectedReport == null || !string.Equals(oCurrentExeInst!.SelectedReport!.Name, sAlfaReportName, StringComparison.OrdinalIgnoreCase))
                {
                    oCurrentExeInst!.EntryExists = false;
                }
                if (!oCurrentExeInst!.EntryExists)
                {
                    UpdateAttributeInfo(ref oCurrentExeInst, aView);
                }
                else
                {
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("The entry already exists.", true), aView, MessageType.Info);
                }
                _bEditHappened = true;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while creating attributes: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Writes the selected working instruction into the scheme in this order: read the grid and
        /// the NetChange value, validate the report, set NetChange and the active flag, and strip
        /// icon flags. Then it copies the grid choices into the attributes and serializes them,
        /// replaces or adds the export entry and saves, marks the stored instruction existing and
        /// active, refreshes the caption and rebuilds the scheme parameters.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCreateEntryClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView, MessageType.None);
                EntryExecutionInstruction? oCurrentExeInst = FindSelectedInstruction(_lstCurrentExeInstruction, aView);
                AlfaDataSet dsSchemaColumn = aView.GetControlDataSet("prtSchemaColumns");
                string sNetChangeParameter = aView.GetControlValue("cmboNetChangeReportParam", true);
                if (!ValidateReportSelection(aView, out string sAlfaReportName))
                {
                    return;
                }
                // The translated placeholder means no NetChange parameter. Example: with the
                // placeholder chosen, the list becomes a single empty string, and
                // CreateReportParameters then skips none of the named query parameters.
                sNetChangeParameter = !string.Equals(sNetChangeParameter, ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORT_NETCHANGEPARAMETER), StringComparison.OrdinalIgnoreCase) ? sNetChangeParameter : string.Empty;
                oCurrentExeInst!.NetChangeFields = new() { sNetChangeParameter };
                // The label is chosen before FormExecutionInstruction sets EntryExists to true;
                // after that call every entry would read as an update.
                string sOperation = oCurrentExeInst.EntryExists ? ExtensionsTr.Translate("update", true) : ExtensionsTr.Translate("Creation", true);
                oCurrentExeInst.bIsActive = true;
                int iReportDisplayOption = ReadReportDisplayOption(aView);
                // The report object on the instruction is replaced before serialization; the
                // returned flag only adds a note to the result message.
                bool isICon = UpdateShowIconPropertyFiled(oCurrentExeInst);
                string sExeInstruct = FormExecutionInstruction(oCurrentExeInst, dsSchemaColumn, iReportDisplayOption);
                CreateExportEntry(oCurrentExeInst, sExeInstruct);
                // Only the EntryExists and active flags of the stored instruction change here. Its
                // attributes stay as loaded, and GetMergedAttributes keeps comparing against them.
                EntryExecutionInstruction? oStoredExeInst = FindSelectedInstruction(_lstExecutionInstruction, aView);
                if (oStoredExeInst != null)
                {
                    oStoredExeInst.EntryExists = true;
                    oStoredExeInst.bIsActive = true;
                }
                // The caption reads the stored list, so it must follow the flag update above to
                // switch to "Update Entry".
                UpdateButtonsCaption(aView);
                CreateReportParameters(oCurrentExeInst!.SelectedReport!, sNetChangeParameter);
                string sResult = string.Format(ExtensionsTr.Translate("Entry {0} completed.", true), sOperation);
                if (isICon)
                {
                    sResult += ExtensionsTr.Translate("One or more of the report columns have specified ShowAsIcon=True. This setting will be ignored for the processing in the context of the ServiceNow export.", true);
                }
                ShowProcessingMessage("htmProcessingMessage", sResult, aView, MessageType.Info);
                // The entry is now in the scheme, so a confirmed close is allowed again.
                _bEditHappened = false;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while creating entry: {0}", true), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Any property change in the presentation marks the session as edited, which blocks a
        /// confirmed close until an entry is created or updated.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public void onPrtAlfaPropertyUpdate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            _bEditHappened = true;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled close keeps nothing: no save, and the transaction started in OnEnterView
            // is rolled back.
            if (!bRes)
            {
                Cntx!.EndTransaction(false);
                return;
            }
            // The close is refused while edits have not been written into an entry. The method
            // returns with the view's error state set, nothing saved, and the transaction still
            // open.
            if (_bEditHappened)
            {
                string sMessage = ExtensionsTr.Translate("You are trying to close the assistant without creating/updating the entries.", true);
                aView.ErrorState.SetError(sMessage);
                aView.ErrorState.Error = AppError.Error;
                return;
            }
            // The assembly and class are filled in first, the activity flags from the entry check
            // list are written into the entries, and the transaction is committed only after
            // SaveChanges.
            UpdateSchemeClassDetails();
            UpdateEntryActiveState(aView);
            SaveChanges();
            UpdateInMemoryTransaction(false);
            SetResultMessage(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_INFO_UPDTEDENTRY));
        }
        #endregion

        #region HelperMethods
        /// <summary>
        /// Reads the stored list, not the working one, so re-fetching a working instruction does
        /// not change the caption. With no complete selection it shows "Create Entry".
        /// </summary>
        void UpdateButtonsCaption(IAlfaView aView)
        {
            EntryExecutionInstruction? oCurrInstruction = GetCurrentExecutionInstruction(aView);
            if (oCurrInstruction != null && oCurrInstruction.EntryExists)
            {
                aView.FindControl("btnCreateEntry")!.Caption = ExtensionsTr.Translate("Update Entry", true);
                return;
            }
            aView.FindControl("btnCreateEntry")!.Caption = ExtensionsTr.Translate("Create Entry", true);
        }

        /// <summary>
        /// Rebuilds both instruction lists. First every export entry of the scheme is deserialized
        /// and indexed by display name. Then every entry of every data connection in each active
        /// data transfer mapping gets a stored instruction, seeded from the saved one when the
        /// display names match, plus a working copy. Configuration errors are shown, set
        /// bOnLoadError and leave both lists empty.
        /// </summary>
        void InitializeEditEntryDataSet(IAlfaView aView)
        {
            _lstExecutionInstruction = new();
            _lstCurrentExeInstruction = new();
            bool bUnknownTransMap = false;
            bool isEntryCreated = false;
            var bDoNotUseElevatedRights = false;
            // Keyed by GetDisplaySchemeName, for example "Incidents (Conn1)". The configured
            // entries below build the same format, which is how saved instructions are matched to
            // configured entries; the default comparer makes the match case-sensitive.
            Dictionary<string, EntryExecutionInstruction> dtProcessedExecutionInst = [];
            _extCnfg = BriritorServiceNowCommon.GetConfigFromContext(Cntx!, "ServiceNowExportConfig", out List<string> lstConfigErrors, true);
            if (lstConfigErrors != null && lstConfigErrors.Count > 0)
            {
                string ExtensionConfigErr = BriritorServiceNowCommon.ShowExceptionUponError(lstConfigErrors, Cntx);
                ShowProcessingMessage("htmProcessingMessage", ExtensionConfigErr, aView, MessageType.Error);
                bOnLoadError = true;
                return;
            }
            for (int i = 0; i < scheme!.Items!.Count; i++)
            {
                // Items that are not ADIF_ExportEntry, and entries with blank or undeserializable
                // instructions, are skipped and contribute no saved content.
                if (scheme.Items[i] is ADIF_ExportEntry oExpEntry)
                {
                    isEntryCreated = true;
                    EntryExecutionInstruction? oSNOWExeInst = GetValuefromExeInstruction(oExpEntry.ExecutionInstructions!);
                    if (oSNOWExeInst == null)
                    {
                        continue;
                    }
                    string displaySchemeName = GetDisplaySchemeName(oSNOWExeInst);
                    oSNOWExeInst.bIsActive = oExpEntry.IsActive;
                    // Dictionary.Add throws ArgumentException when two export entries share the
                    // same entry and connection name, and the exception reaches the catch in
                    // OnEnterView.
                    dtProcessedExecutionInst.Add(displaySchemeName, oSNOWExeInst);
                    // These comparisons are ordinal and case-sensitive, so only the exact text
                    // "Unknown" in a transform map's ID or name counts. Once set, the flag stays
                    // set for the rest of the loop.
                    if (oSNOWExeInst.EntryWebServiceInfo?.lstTransformMaps?.Find(item => string.Equals(item.TransformMapID, "Unknown") || string.Equals(item.TransformMapName, "Unknown")) != null && !bUnknownTransMap)
                    {
                        bUnknownTransMap = true;
                    }
                }
            }
            _extCnfg.DataTransferMappings!.lstDataTransferMapping.ForEach(iDataTransferMappings =>
            {
                if (!iDataTransferMappings.IsActive)
                {
                    return;
                }
                // Overwritten for each active mapping, so the last active mapping decides.
                // Example: if the first active mapping has "DonotUse" and the second has any other
                // value, the result is false.
                bDoNotUseElevatedRights = String.Equals(iDataTransferMappings.ServiceAccessDetails!.useElevatedRights, "DonotUse", StringComparison.OrdinalIgnoreCase);
                iDataTransferMappings.GenericConnectivity!.Dataconnections.ForEach((item) =>
                {
                    item.Entry.ForEach(iEntry =>
                    {
                        string sEntryDispName = GetDisplaySchemeName(iEntry.Name, item.DataConnectionName);
                        EntryExecutionInstruction oSNOWEExeInstInpt = new()
                        {
                            DataConnectionName = item.DataConnectionName,
                            DataConnectionEntryName = iEntry.Name,
                            sAlfaReportCategory = item.ReportCategory,
                            EntryWebServiceInfo = new WebServiceDetails()
                            {
                                WebServiceID = iEntry.ID
                            }
                        };
                        // A configured entry without a saved instruction starts from a new
                        // instruction, so EntryExists keeps its default value.
                        EntryExecutionInstruction oSNOWEExeInstDestiation = new();
                        if (dtProcessedExecutionInst.ContainsKey(sEntryDispName))
                        {
                            oSNOWEExeInstDestiation = dtProcessedExecutionInst[sEntryDispName].CreateCopy();
                        }

                        // The list holds the reference, so the assignments that follow still apply
                        // to the item just added.
                        _lstExecutionInstruction.Add(oSNOWEExeInstDestiation);
                        oSNOWEExeInstDestiation.DataConnectionName = oSNOWEExeInstInpt.DataConnectionName;
                        oSNOWEExeInstDestiation.DataConnectionEntryName = oSNOWEExeInstInpt.DataConnectionEntryName;
                        oSNOWEExeInstDestiation.sAlfaReportCategory = oSNOWEExeInstInpt.sAlfaReportCategory;
                        // Identity, report category and web service info come from the
                        // configuration. The new WebServiceDetails carries only the ID, so
                        // transform maps from the saved instruction are not kept on this item.
                        oSNOWEExeInstDestiation.EntryWebServiceInfo = oSNOWEExeInstInpt.EntryWebServiceInfo;

                        // The working copy is taken after the overwrite, so both lists start with
                        // the same values.
                        EntryExecutionInstruction oCurrentExeInst = oSNOWEExeInstDestiation.CreateCopy();
                        _lstCurrentExeInstruction.Add(oCurrentExeInst);
                    });
                });
            });
            UpdateButtonsCaption(aView);
            // The elevated rights check runs only when the scheme holds at least one export entry.
            if (isEntryCreated)
            {
                ShowElevatedRightsMessage(aView, bUnknownTransMap, bDoNotUseElevatedRights);
            }
        }


        /// <summary>
        /// Builds the lookup key of a saved instruction in the same format as the configured
        /// entries. Example: entry "Incidents" on connection "Conn1" gives "Incidents (Conn1)"; a
        /// null instruction gives an empty string.
        /// </summary>
        string GetDisplaySchemeName(EntryExecutionInstruction? oSNOWExeInst)
        {
            if (oSNOWExeInst == null)
            {
                return string.Empty;
            }
            string displaySchemeName = GetDisplaySchemeName(oSNOWExeInst.DataConnectionEntryName!, oSNOWExeInst.DataConnectionName!);
            if (string.IsNullOrWhiteSpace(displaySchemeName))
            {
                displaySchemeName = "NoDataConnectionName";
            }
            return displaySchemeName;
        }

        static string GetDisplaySchemeName(string oEntryInfoName, string sDataConnectionName)
        {
            return $"{oEntryInfoName} ({sDataConnectionName})";
        }

        /// <summary>
        /// Builds the mapping grid with one row per merged attribute: the web service field name, a
        /// drop-down of compatible report properties, the saved property, the field
        /// characteristics, and the target column, type, table and transform map. The column
        /// indexes are stored in fields because UpdateBriritorClassPropertySel reads the same
        /// columns when the entry is saved.
        /// </summary>
        AlfaDataSet CreateColumnEditScheme(IAlfaView aView, EntryExecutionInstruction oSNOWExeInst, int iReportDisplayOption)
        {
            AlfaDataSet dsSchemaColumn = Cntx!.CreateDataSet();
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICECOLUMNNAME, AlfaValueType.String, true);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_ALFAEXISTINGCLSPROP, AlfaValueType.String, false);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_BRIRITORCLASSPROPERTY, AlfaValueType.String, false);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_CHARACTERISTIC, AlfaValueType.String, false);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTY, AlfaValueType.String, false);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTYTYPE, AlfaValueType.String, false);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICETABLENAME, AlfaValueType.String, false);
            dsSchemaColumn.AddColumn(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICETRANSFORMMAPNAME, AlfaValueType.String, false);
            _iColIdxSNOWWSColumnName = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICECOLUMNNAME);
            _iColIdxAlfaExistClassPropertyName = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_ALFAEXISTINGCLSPROP);
            _iColIdxAlfaClassPropertyName = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_BRIRITORCLASSPROPERTY);
            _iColIdxSNOWCharacteristics = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_CHARACTERISTIC);
            _iColIdxSNOWPropertyName = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTY);
            _iColIdxSNOWPropertyType = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTYTYPE);
            _iColIdxSNOWTableName = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICETABLENAME);
            _iColIdxSNOWTransformMap = dsSchemaColumn.GetColIndex(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICETRANSFORMMAPNAME);
            dsSchemaColumn.Info = new AlfaDataSetInfo();
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICECOLUMNNAME), _iColIdxSNOWWSColumnName, 30);
            // For a new entry the existing-property column gets no column info, while its data
            // column is still added above and its values are still set below.
            if (oSNOWExeInst.EntryExists)
            {
                dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_ALFAEXISTINGCLSPROP), _iColIdxAlfaExistClassPropertyName, 30);
            }
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_BRIRITORCLASSPROPERTY), _iColIdxAlfaClassPropertyName, 30);
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_CHARACTERISTIC), _iColIdxSNOWCharacteristics, 30);
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTY), _iColIdxSNOWPropertyName, 30);
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICEPROPERTYTYPE), _iColIdxSNOWPropertyType, 30);
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICETABLENAME), _iColIdxSNOWTableName, 30);
            dsSchemaColumn.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORTATTRMAPCOLUMN_SERVICETRANSFORMMAPNAME), _iColIdxSNOWTransformMap, 30);
            // Starts at -1 and is incremented right after each row is added, so it equals the
            // index of the current row for the icon calls.
            int iRowIndex = -1;
            GetMergedAttributes(aView, oSNOWExeInst.EntryExists, oSNOWExeInst.EntrylstAttributes?.EntryAttributesDetail).ForEach(item =>
            {
                AlfaDataSetRow aDSRow = dsSchemaColumn.AddEmptyRow();
                iRowIndex++;
                aDSRow.Values[_iColIdxSNOWWSColumnName].Set(item.WSFieldName!);
                AlfaDataSet oReportClasses = GetCellInfoDataSet(item, oSNOWExeInst.AlfaClasslst!.AlfaClassInfo, iReportDisplayOption);
                oReportClasses.SelectionMode = DataSetSelMode.Single;
                AlfaDataSetCellInfo oCellInfoSel = aDSRow.CreateCellInfo(_iColIdxAlfaClassPropertyName, oReportClasses);
                oCellInfoSel.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                // Saved class and property names are defined names, so the lookup uses
                // DefinedClassAndPropertyNames and the match is then reformatted for the chosen
                // option. Example: "Server.Name" with alias "S" and show name "Host name" becomes
                // "S.Host name" under the alias option. A saved ReportProperty text takes the
                // place of the formatted one.
                BriritorClassPropertyDetail? oAlfaClassInfo = GetAlfaReportPropDetail(oSNOWExeInst.AlfaClasslst?.AlfaClassInfo!, $"{item.BriritorClassName}.{item.BriritorPropertyName}", (int)ReportPropDisplayOptions.DefinedClassAndPropertyNames);
                if (oAlfaClassInfo != null)
                {
                    var (sClassName, sPropertyName) = GetReportDispFormatted(oAlfaClassInfo, iReportDisplayOption);
                    if (!string.IsNullOrWhiteSpace(sClassName) && !string.IsNullOrWhiteSpace(sPropertyName))
                    {
                        string sReportProps = $"{sClassName}.{sPropertyName}";
                        if (!string.IsNullOrWhiteSpace(item.ReportProperty))
                        {
                            sReportProps = item.ReportProperty!;
                        }
                        aDSRow.Values[_iColIdxAlfaClassPropertyName].Set(sReportProps);
                        aDSRow.Values[_iColIdxAlfaExistClassPropertyName].Set(sReportProps);
                    }
                }
                else
                {
                    // When the saved property is missing from the report and GetMergedAttributes
                    // marked it Invalid, the raw saved "class.property" text is written to the
                    // existing-property column.
                    if (item.oAttributeStatus?.BriritorField == AlfaUtils.FieldStatus.Invalid)
                    {
                        aDSRow.Values[_iColIdxAlfaExistClassPropertyName].Set($"{item.BriritorClassName}.{item.BriritorPropertyName}");
                    }
                }
                aDSRow.Values[_iColIdxSNOWCharacteristics].Set(GetFieldCharacterictics(item));
                // An info icon on the property column flags a field whose internal type list holds
                // more than one distinct value.
                if (CheckMismatchSNOWDataTypes(item.WSFieldInternalType!))
                {
                    AddIcon(dsSchemaColumn, iRowIndex, _iColIdxSNOWPropertyName, "Info", AlfaDataSetColSubType.Icon);
                }
                aDSRow.Values[_iColIdxSNOWPropertyName].Set(GetDisplayFieldValue(item.WSFieldTargetColumnName!));
                // A drop-down with only its blank first row means no report property is compatible
                // with the field's types, and that case gets an info icon on the type column.
                if (oReportClasses.Rows!.Count <= 1)
                {
                    AddIcon(dsSchemaColumn, iRowIndex, _iColIdxSNOWPropertyType, "Info", AlfaDataSetColSubType.Icon);
                }
                aDSRow.Values[_iColIdxSNOWPropertyType].Set(GetDisplayFieldValue(item.WSFieldInternalType!));
                aDSRow.Values[_iColIdxSNOWTableName].Set(GetDisplayFieldValue(item.WSFieldTargetTableName!));
                aDSRow.Values[_iColIdxSNOWTransformMap].Set(GetDisplayFieldValue(item.WSFieldTransformMapName!));
                // Rows whose web service field is no longer among the stored fields can be neither
                // selected nor edited.
                aDSRow.IsSelectable = item.oAttributeStatus?.WsFieldName != AlfaUtils.FieldStatus.Invalid;
                aDSRow.IsReadOnly = item.oAttributeStatus?.WsFieldName == AlfaUtils.FieldStatus.Invalid;
                // Status icons are added only for existing entries, because only
                // GetMergedAttributes on an existing entry assigns statuses.
                if (oSNOWExeInst.EntryExists && item.oAttributeStatus != null)
                {
                    UpdateIcon(item.oAttributeStatus.WsFieldName, dsSchemaColumn, iRowIndex, _iColIdxSNOWWSColumnName);
                    UpdateIcon(item.oAttributeStatus.BriritorField, dsSchemaColumn, iRowIndex, _iColIdxAlfaExistClassPropertyName);
                    UpdateIcon(item.oAttributeStatus.WsFieldTargetColumn, dsSchemaColumn, iRowIndex, _iColIdxSNOWPropertyName);
                    UpdateIcon(item.oAttributeStatus.WsFieldInternalType, dsSchemaColumn, iRowIndex, _iColIdxSNOWPropertyType);
                    UpdateIcon(item.oAttributeStatus.WsFieldTargetTable, dsSchemaColumn, iRowIndex, _iColIdxSNOWTableName);
                    UpdateIcon(item.oAttributeStatus.WsFieldTransformMap, dsSchemaColumn, iRowIndex, _iColIdxSNOWTransformMap);
                }
            });
            return dsSchemaColumn;
        }

        /// <summary>
        /// True only when the list holds at least two distinct values, and Distinct uses ordinal,
        /// case-sensitive equality. Example: ["string", "string"] gives false, ["string",
        /// "integer"] gives true, and ["String", "string"] also gives true. A null or empty list
        /// gives false.
        /// </summary>
        bool CheckMismatchSNOWDataTypes(List<string> wSFieldInternalType)
        {
            if (wSFieldInternalType == null || wSFieldInternalType.Count <= 0)
            {
                return false;
            }
            List<string> lstResult = wSFieldInternalType.Distinct().ToList();
            if (lstResult.Count <= 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: ["u_name", "name"] becomes "u_name,\nname", with one value per line in the
        /// cell; an empty list gives an empty string.
        /// </summary>
        string GetDisplayFieldValue(List<string> lstInput)
        {
            return string.Join(",\n", lstInput);
        }

        /// <summary>
        /// Example: a field that is both coalesce and display gives "*C | *D", a coalesce-only
        /// field gives "*C", and a field that is neither gives "None".
        /// </summary>
        string GetFieldCharacterictics(AttributeMapping item)
        {
            string sCharacteristicVals = "None";
            if (item.WSFieldCoalesce && item.WSFieldDisplay)
            {
                sCharacteristicVals = "*C | *D";
            }
            else if (item.WSFieldCoalesce)
            {
                sCharacteristicVals = "*C";
            }
            else if (item.WSFieldDisplay)
            {
                sCharacteristicVals = "*D";
            }
            return sCharacteristicVals;
        }

        void UpdateInMemoryTransaction(bool bStart)
        {
            if (bStart)
            {
                // Started when the view opens and ended in OnExitView: committed on a confirmed
                // close, rolled back on cancel.
                Cntx!.StartTransaction();
                return;
            }
            Cntx!.EndTransaction(true);
        }

        /// <summary>
        /// Blank text yields null without calling the deserializer; callers treat null as an entry
        /// without a usable instruction.
        /// </summary>
        EntryExecutionInstruction? GetValuefromExeInstruction(string sExeInstructions)
        {
            if (string.IsNullOrWhiteSpace(sExeInstructions))
            {
                return null;
            }
            return BriritorServiceNowCommon.DeSerializeExecutionInstruction(sExeInstructions);
        }

        /// <summary>
        /// Fills the instruction's attributes and transform maps from the web service in four
        /// fetches: columns, transform maps, attribute details, then field details. Each empty
        /// result shows the fetcher's error message and stops, leaving whatever was already
        /// assigned. Service access comes from the data transfer mapping that matches the
        /// instruction, or from the first configured mapping when none matches.
        /// </summary>
        void UpdateAttributeInfo(ref EntryExecutionInstruction oSnowExeInst, IAlfaView aView)
        {
            if (oSnowExeInst == null)
            {
                return;
            }
            DateTime dtAttributesStart = DateTime.UtcNow;
            DataTransferMapping? oSNOWDataTransferMap = BriritorServiceNowCommon.GetDataTransferMapBasedonExecuteInstruct(oSnowExeInst, _extCnfg);
            ServiceAccessInfo? oSNOWServiceAccInfoEntry = (oSNOWDataTransferMap != null) ? oSNOWDataTransferMap.ServiceAccessDetails : _extCnfg?.DataTransferMappings?.lstDataTransferMapping?.FirstOrDefault()?.ServiceAccessDetails;
            ServiceNowHttpClient oSNOWServiceCon = new(oSNOWServiceAccInfoEntry);
            oSNOWServiceCon.CreateHttpClient(oSNOWServiceAccInfoEntry?.ProxyConnection);
            var strOAuthErrorMessage = oSNOWServiceCon.GetServiceNowOathToken();
            // An OAuth error is logged in every case. The method stops only when the access
            // details exist and AutomaticSwitchToBasic is false; otherwise it carries on with the
            // same client.
            if (!string.IsNullOrWhiteSpace(strOAuthErrorMessage))
            {
                FileHelper.WriteLogs(strOAuthErrorMessage, Cntx!.LogWriter!, AlfaLogEntryType.NONE);
                if (oSNOWServiceAccInfoEntry != null && !oSNOWServiceAccInfoEntry.AutomaticSwitchToBasic)
                {
                    ShowProcessingMessage("htmProcessingMessage", strOAuthErrorMessage, aView, MessageType.Error);
                    return;
                }
            }
            ServiceNowExportDetailsFetch oSNOWExportDetFetch = new ServiceNowExportDetailsFetch(oSNOWServiceCon);
            List<string> lstWSFields = oSNOWExportDetFetch.FetchWSColumns(oSNOWServiceAccInfoEntry, oSnowExeInst?.EntryWebServiceInfo?.WebServiceID, true);
            if (lstWSFields.Count <= 0)
            {
                // With no columns and no error text from the fetcher, the message names the web
                // service ID and the data connection instead.
                string sErrorMsg = oSNOWExportDetFetch._sErrorMessage;
                if (string.IsNullOrWhiteSpace(sErrorMsg))
                {
                    sErrorMsg = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_READINFO_INVALIDNUMRECORDS), oSnowExeInst?.EntryWebServiceInfo?.WebServiceID, oSnowExeInst?.DataConnectionName);
                }
                ShowProcessingMessage("htmProcessingMessage", sErrorMsg, aView, MessageType.Error);
                return;
            }
            List<AttributeMapping> lstAttributes = [];
            lstWSFields.ForEach(item =>
            {
                AttributeMapping oAttributeMapping = new()
                {
                    WSFieldName = item
                };
                lstAttributes.Add(oAttributeMapping);
            });
            // The class mapping starts blank and the three lists start empty, so the attributes
            // assigned below carry empty lists rather than null.
            lstAttributes.ForEach(item =>
            {
                item.BriritorClassName = string.Empty;
                item.BriritorPropertyName = string.Empty;
                item.WSFieldTargetColumnName = [];
                item.WSFieldTransformMapName = [];
                item.WSFieldTargetTableName = [];
            });
            // Assigned before the transform maps are fetched, so if a later call returns nothing,
            // the instruction keeps these bare attributes with empty target lists.
            oSnowExeInst!.EntrylstAttributes = new EntryAttributeDetails()
            {
                EntryAttributesDetail = lstAttributes
            };
            var lstTransformMap = oSNOWExportDetFetch.FetchWsTransformMaps(oSNOWServiceAccInfoEntry, oSnowExeInst?.EntryWebServiceInfo?.WebServiceID);
            if (lstTransformMap.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", oSNOWExportDetFetch._sErrorMessage!, aView, MessageType.Error);
                return;
            }
            if (oSnowExeInst.EntryWebServiceInfo != null)
            {
                oSnowExeInst.EntryWebServiceInfo.lstTransformMaps = lstTransformMap;
            }
            // The detail fetch works on the attributes just stored and on the transform maps; its
            // result, refined by the field details below, replaces the attribute list.
            List<AttributeMapping> lstAttrMore = oSNOWExportDetFetch.FetchWsAttributesMoreDetails(oSNOWServiceAccInfoEntry, oSnowExeInst?.EntryWebServiceInfo?.lstTransformMaps!, oSnowExeInst!.EntrylstAttributes!.EntryAttributesDetail!);
            if (lstAttrMore.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", oSNOWExportDetFetch._sErrorMessage!, aView, MessageType.Error);
                return;
            }
            lstAttrMore = oSNOWExportDetFetch.FetchWsFieldsDetails(oSNOWServiceAccInfoEntry, lstAttrMore!);
            oSnowExeInst.EntrylstAttributes!.EntryAttributesDetail = lstAttrMore;
            // Logs the elapsed seconds and the fetcher's API call count for the connection, for
            // example 3.2 seconds with 12 calls.
            TimeSpan dtAttributed = DateTime.UtcNow.Subtract(dtAttributesStart);
            FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Time to execute connection {0}: {1} seconds with {2} API calls.", true), oSnowExeInst?.DataConnectionName, dtAttributed.TotalSeconds, oSNOWExportDetFetch._iServiceCallCount), Cntx!.LogWriter!, AlfaLogEntryType.NONE);
            string sResult = ExtensionsTr.Translate("The creation of the attributes is complete.", true);
            ShowProcessingMessage("htmProcessingMessage", sResult, aView, MessageType.Info);

        }

        /// <summary>
        /// EntryExists is set before serialization, so the stored text describes an existing entry.
        /// The grid choices are copied into the attributes first.
        /// </summary>
        string FormExecutionInstruction(EntryExecutionInstruction oCurrentExeInst, AlfaDataSet oDataSet, int iReportDisplayOption)
        {
            oCurrentExeInst.EntryExists = true;
            UpdateBriritorClassPropertySel(oCurrentExeInst, oDataSet, iReportDisplayOption);
            return BriritorServiceNowCommon.SerializeExecutionInstruction(oCurrentExeInst);
        }

        /// <summary>
        /// Copies the grid choices into the attributes by position: row i of the grid belongs to
        /// attribute i. This holds because GetMergedAttributes lists the working attributes first
        /// and appends stored-only fields after them, so extra rows at the end are never read.
        /// Example: row 0 with "S.Host name" under the alias option resolves to class "Server" and
        /// property "Name".
        /// </summary>
        void UpdateBriritorClassPropertySel(EntryExecutionInstruction oCurrentExeInst, AlfaDataSet oDataSet, int iReportDisplayOption)
        {
            int iRowCounter = 0;
            oCurrentExeInst.EntrylstAttributes!.AlfaReportDisplayOption = iReportDisplayOption.ToString();
            oCurrentExeInst.EntrylstAttributes.EntryAttributesDetail.ForEach(item =>
            {
                // A text that matches no property leaves the attribute as it was, so an earlier
                // mapping survives. A blank choice, such as the single-space first row of the
                // drop-down, clears the mapping.
                string sRequiredReportDetails = oDataSet.Rows![iRowCounter].GetString(_iColIdxAlfaClassPropertyName, true)!;
                BriritorClassPropertyDetail? oSelReportProps = GetAlfaReportPropDetail(oCurrentExeInst.AlfaClasslst!.AlfaClassInfo!, sRequiredReportDetails, iReportDisplayOption);
                if (oSelReportProps != null)
                {
                    item.BriritorClassName = oSelReportProps.ClassName;
                    item.BriritorPropertyName = oSelReportProps.PropertyName;
                    item.ReportProperty = sRequiredReportDetails;
                }
                else if (string.IsNullOrWhiteSpace(sRequiredReportDetails))
                {
                    item.BriritorClassName = string.Empty;
                    item.BriritorPropertyName = string.Empty;
                    item.ReportProperty = string.Empty;
                }
                iRowCounter++;
            });
        }

        /// <summary>
        /// Splits the text at '.' and compares the first and last parts, ignoring case, with each
        /// property formatted under the given option. Example: "A.B.C" compares class "A" and
        /// property "C". Every property is checked, so the last match wins. The result is a new
        /// object holding the matched fields, and a null list gives null.
        /// </summary>
        BriritorClassPropertyDetail? GetAlfaReportPropDetail(List<BriritorClassPropertyDetail> lstSelReport, string sReportProp, int iReportDisplayOption)
        {
            List<string> lstReportProps = sReportProp.Split('.').ToList();
            string sAlfaClassName = lstReportProps.FirstOrDefault()!;
            string sAlfaPropName = lstReportProps.LastOrDefault()!;
            BriritorClassPropertyDetail? oAlfaClassProDetail = null;
            lstSelReport?.ForEach(iAlfaClassInfo =>
            {
                var (sDispAlfaClass, sDispAlfaProp) = GetReportDispFormatted(iAlfaClassInfo, iReportDisplayOption);
                if (string.Equals(sAlfaClassName, sDispAlfaClass, StringComparison.OrdinalIgnoreCase) && string.Equals(sAlfaPropName, sDispAlfaProp, StringComparison.OrdinalIgnoreCase))
                {
                    oAlfaClassProDetail = new BriritorClassPropertyDetail()
                    {
                        ClassName = iAlfaClassInfo.ClassName,
                        ClassAliasName = iAlfaClassInfo.ClassAliasName,
                        PropertyName = iAlfaClassInfo.PropertyName,
                        PropertyShowName = iAlfaClassInfo.PropertyShowName,
                        PropertySize = iAlfaClassInfo.PropertySize,
                        PropertyType = iAlfaClassInfo.PropertyType
                    };
                }
            });
            return oAlfaClassProDetail;
        }

        /// <summary>
        /// Builds the drop-down for one field: a single-space row for no mapping, then every report
        /// property whose type is accepted for the field's web service types. When
        /// UnknownServiceNowTypeAsString is set, every property is listed. The two "Both" display
        /// options sort the rows by text.
        /// </summary>
        AlfaDataSet GetCellInfoDataSet(AttributeMapping oSnowAttrb, List<BriritorClassPropertyDetail> lstReportClassProp, int iReportDisplayOption)
        {
            AlfaDataSet TypeRange = new AlfaDataSet("AlfaClassPropertyNames");
            AlfaDataSetRow functionRow = TypeRange.AddEmptyRow();
            functionRow.Values[0].Set(" ");
            List<string> lstAcceptibleType = CheckForAcceptibleType(oSnowAttrb.WSFieldInternalType!);
            lstReportClassProp.ForEach(item =>
            {
                // The property type's enum name is compared, ignoring case, with the ADIF types
                // mapped from the field's web service types. Example: field types ["integer"]
                // mapped to "Integer" admit only properties of type Integer.
                if (_extCnfg.DataTypeMappings!.UnknownServiceNowTypeAsString || lstAcceptibleType.Contains(item.PropertyType.ToString(), StringComparer.InvariantCultureIgnoreCase))
                {
                    functionRow = TypeRange.AddEmptyRow();
                    var (sClassName, sPropertyName) = GetReportDispFormatted(item, iReportDisplayOption);
                    functionRow.Values[0].Set(sClassName + "." + sPropertyName);
                }
            });
            if (iReportDisplayOption == (int)ReportPropDisplayOptions.BothDefAliasesAndDisplayLabels || iReportDisplayOption == (int)ReportPropDisplayOptions.BothDefNamesAndDisplayLabels)
            {
                TypeRange.SortByColumn("AlfaClassPropertyNames");
            }
            return TypeRange;
        }

        (string sClassName, string sPropertyName) GetReportDispFormatted(BriritorClassPropertyDetail oCurItem, int iReportDisplayOption)
        {
            // The defined-names options prefer ClassName and PropertyName and fall back to the
            // alias and show name; the alias option and any other value do the reverse. Example:
            // ClassName "Server", alias "S", PropertyName "Name" and show name "Host name" give
            // "Server"/"Name" under the first options and "S"/"Host name" under the others. A null
            // item gives two empty strings.
            string sClassName = string.Empty;
            string sPropertyName = string.Empty;
            if (oCurItem == null)
            {
                return (sClassName, sPropertyName);
            }
            switch (iReportDisplayOption)
            {
                case (int)ReportPropDisplayOptions.DefinedClassAndPropertyNames:
                case (int)ReportPropDisplayOptions.BothDefNamesAndDisplayLabels:
                    {
                        sClassName = !string.IsNullOrWhiteSpace(oCurItem.ClassName) ? oCurItem.ClassName : oCurItem.ClassAliasName!;
                        sPropertyName = !string.IsNullOrWhiteSpace(oCurItem.PropertyName) ? oCurItem.PropertyName : oCurItem.PropertyShowName!;
                        break;
                    }
                case (int)ReportPropDisplayOptions.BothDefAliasesAndDisplayLabels:
                default:
                    {
                        sClassName = !string.IsNullOrWhiteSpace(oCurItem.ClassAliasName) ? oCurItem.ClassAliasName : oCurItem.ClassName!;
                        sPropertyName = !string.IsNullOrWhiteSpace(oCurItem.PropertyShowName) ? oCurItem.PropertyShowName : oCurItem.PropertyName!;
                        break;
                    }
            }
            return (sClassName, sPropertyName);
        }

        /// <summary>
        /// Collects the ADIF type of every configured mapping whose web service type equals one of
        /// the given types, ignoring case. Example: types ["string", "date"] with mappings
        /// string→String and date→Date give ["String", "Date"]. A type listed twice in the input is
        /// added twice.
        /// </summary>
        List<string> CheckForAcceptibleType(List<string> lstSNOWPropType)
        {
            List<string> lstRetVal = [];
            _extCnfg.DataTypeMappings!.DataType.ForEach(item =>
            {
                lstSNOWPropType.ForEach(sSNOWPropType =>
                {
                    if (string.Equals(sSNOWPropType, item.ServiceNowDataType, StringComparison.OrdinalIgnoreCase))
                    {
                        lstRetVal.Add(item.ADIFDataType!);
                    }
                });
            });
            return lstRetVal;
        }

        /// <summary>
        /// Resolves the type and size of one property, first from the cached property array of its
        /// class, matched by name ignoring case, and then from the model class. When neither has
        /// the property, the type is left as it was. The caller must add the class name to the
        /// dictionary first, or the indexer throws KeyNotFoundException.
        /// </summary>
        void GetBriritorClassDetails(ref BriritorClassPropertyDetail objAlfaPropDetails, Dictionary<string, AlfaPropertyArray> dtClassDetails)
        {
            AlfaPropertyArray oAlfaPropLst = dtClassDetails[objAlfaPropDetails.ClassName];
            for (int iPropCounter = 0; iPropCounter < oAlfaPropLst.Count; iPropCounter++)
            {
                AlfaProperty oAlfaProp = oAlfaPropLst[iPropCounter];
                if (string.Equals(objAlfaPropDetails.PropertyName, oAlfaProp.Name, StringComparison.OrdinalIgnoreCase))
                {
                    objAlfaPropDetails.PropertyType = oAlfaProp.Type;
                    objAlfaPropDetails.PropertySize = oAlfaProp.Size;
                    return;
                }
            }
            AlfaProperty? oAlfaPropDet = Cntx!.ModelSource!.FindClassByName(objAlfaPropDetails.ClassName!)?.GetProperty(objAlfaPropDetails.PropertyName!);
            if (oAlfaPropDet != null)
            {
                objAlfaPropDetails.PropertyType = oAlfaPropDet.Type;
                objAlfaPropDetails.PropertySize = oAlfaPropDet.Size;
            }
        }

        /// <summary>
        /// Builds an export entry named "&lt;connection&gt;_&lt;entry&gt;" with one OnProcessEntry
        /// method. It then replaces the scheme item whose saved instruction names the same
        /// connection and entry, ignoring case, or appends the new entry when there is none.
        /// Example: "Conn1" and "Incidents" give the name "Conn1_Incidents". The scheme is saved
        /// right away.
        /// </summary>
        void CreateExportEntry(EntryExecutionInstruction oCurrentExeInst, string sExeInstruct)
        {
            ADIF_ExportEntry oCurrentExpEntry = new((ADIF_ExportScheme)scheme!)
            {
                ExportType = ADIF_ExportType.SYSTEM,
                Name = $"{oCurrentExeInst.DataConnectionName}_{oCurrentExeInst.DataConnectionEntryName}",
                ExportTable = oCurrentExeInst.DataConnectionEntryName,
                Accessibility = CommonUtils.GetAccessibility(Cntx!),
                Assistant = scheme.Assistant,
                Visibility = Visibility.Visible,
                ExecutionInstructions = sExeInstruct
            };
            AlfaMethod methOnProcessEntry = new() { Name = "OnProcessEntry", Type = "OnProcess" };
            oCurrentExpEntry.Methods!.Add(methOnProcessEntry);
            EntryExecutionInstruction? oCurrExeInst = BriritorServiceNowCommon.DeSerializeExecutionInstruction(sExeInstruct);
            bool isExists = false;
            // Each scheme item is cast to ADIF_ExportEntry, so the scheme is expected to hold only
            // export entries here; an item of another type throws InvalidCastException.
            for (int iExpEntryCount = 0; iExpEntryCount < scheme!.Items!.Count; iExpEntryCount++)
            {
                ADIF_ExportEntry existingExpEntry = (ADIF_ExportEntry)scheme.Items[iExpEntryCount];
                EntryExecutionInstruction? oExstExeInst = GetValuefromExeInstruction(existingExpEntry.ExecutionInstructions!);
                if (oExstExeInst != null && string.Equals(oExstExeInst.DataConnectionEntryName, oCurrExeInst!.DataConnectionEntryName!, StringComparison.OrdinalIgnoreCase) && string.Equals(oExstExeInst.DataConnectionName, oCurrExeInst.DataConnectionName!, StringComparison.OrdinalIgnoreCase))
                {
                    // Replacing in place keeps the entry's position in the scheme.
                    scheme.Items[iExpEntryCount] = oCurrentExpEntry;
                    isExists = true;
                    break;
                }
            }
            if (!isExists)
            {
                scheme.Items.Add(oCurrentExpEntry);
            }
            SaveChanges();
        }

        /// <summary>
        /// Sets the assembly and class of ServiceNowExportInvoker only where the scheme has none,
        /// and sets CommitAfterRun on every call.
        /// </summary>
        void UpdateSchemeClassDetails()
        {
            if (string.IsNullOrWhiteSpace(scheme!.AssemblyName))
            {
                scheme.AssemblyName = typeof(ServiceNowExportInvoker).Assembly.GetName().Name;
            }
            if (string.IsNullOrWhiteSpace(scheme.AssemblyClass))
            {
                scheme.AssemblyClass = typeof(ServiceNowExportInvoker).FullName;
            }
            scheme.CommitAfterRun = true;
        }

        /// <summary>
        /// Returns the CreateCopy of the instruction for the current selection, taken from the
        /// stored list by default or from the working list when bCurrentExeInst is true. It returns
        /// null when the selection is incomplete. A complete selection is expected to name an entry
        /// in the list.
        /// </summary>
        EntryExecutionInstruction? GetCurrentExecutionInstruction(IAlfaView aView, bool bCurrentExeInst = false)
        {
            string sSelectedDataConnection = string.Empty;
            string sSelectedDataConEntry = string.Empty;
            if (!RequiredSelectionCompleted(aView, out sSelectedDataConnection, out sSelectedDataConEntry))
            {
                return null;
            }
            EntryExecutionInstruction? currExeObj;
            if (!bCurrentExeInst)
            {
                currExeObj = _lstExecutionInstruction.Find(item => string.Equals(sSelectedDataConnection, item.DataConnectionName, StringComparison.OrdinalIgnoreCase) && string.Equals(sSelectedDataConEntry, item.DataConnectionEntryName, StringComparison.OrdinalIgnoreCase))!.CreateCopy();
            }
            else
            {
                currExeObj = _lstCurrentExeInstruction.Find(item => string.Equals(sSelectedDataConnection, item.DataConnectionName, StringComparison.OrdinalIgnoreCase) && string.Equals(sSelectedDataConEntry, item.DataConnectionEntryName, StringComparison.OrdinalIgnoreCase))!.CreateCopy();
            }
            return currExeObj;
        }

        /// <summary>
        /// Unlike GetCurrentExecutionInstruction, this returns the list item itself, so callers
        /// change the list directly. It returns null for an incomplete selection or when nothing
        /// matches.
        /// </summary>
        private EntryExecutionInstruction? FindSelectedInstruction(List<EntryExecutionInstruction> lstInstructions, IAlfaView aView)
        {
            if (!RequiredSelectionCompleted(aView, out string sSelectedDataConnection, out string sSelectedDataConEntry))
            {
                return null;
            }
            return lstInstructions.Find(item => string.Equals(sSelectedDataConnection, item.DataConnectionName, StringComparison.OrdinalIgnoreCase) && string.Equals(sSelectedDataConEntry, item.DataConnectionEntryName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Both the connection combo and the entry combo must hold a non-blank value that differs,
        /// ignoring case, from its translated placeholder. The out values are set even when the
        /// check fails.
        /// </summary>
        bool RequiredSelectionCompleted(IAlfaView aView, out string sSelectedDataConnection, out string sSelectedDataConEntry)
        {
            sSelectedDataConnection = aView.GetControlValue(_cmboSelectDataConnection, true)!;
            sSelectedDataConEntry = aView.GetControlValue("cmboEntryToEditUpdate", true)!;
            if (string.IsNullOrWhiteSpace(sSelectedDataConnection) || string.Equals(sSelectedDataConnection, ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_SELECTDATACONNECTIONNAME), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(sSelectedDataConEntry) || string.Equals(sSelectedDataConEntry, ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_SELECTSCHEMA), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the single-selection NetChange list from the candidate names and preselects the
        /// first saved NetChange field, or the translated placeholder when none is saved. Example:
        /// candidates ":From" and ":Until" with saved ":Until" select row 1; a name that is not in
        /// the list selects nothing.
        /// </summary>
        AlfaDataSet PopulateNetChangeParams(AlfaStrArray oAlfaQueryParams, EntryExecutionInstruction? oSNOWExeInst)
        {
            AlfaStrArray oAlfaQueryParamsDataSet = new AlfaStrArray();
            for (int iQueryParamsCnt = 0; iQueryParamsCnt < oAlfaQueryParams.Count; iQueryParamsCnt++)
            {
                oAlfaQueryParamsDataSet.Add(oAlfaQueryParams[iQueryParamsCnt]!);
            }
            AlfaDataSet oFilteredNetChangeParams = Cntx!.CreateStringDataSet(oAlfaQueryParamsDataSet, false, false, false);
            string sNetChangeParameter = ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORT_NETCHANGEPARAMETER);
            if (!string.IsNullOrWhiteSpace(oSNOWExeInst?.NetChangeFields?.FirstOrDefault()))
            {
                sNetChangeParameter = oSNOWExeInst!.NetChangeFields!.FirstOrDefault()!;
            }
            int iSelectedIndex = oFilteredNetChangeParams.FindRowIndexByValue(oFilteredNetChangeParams.Columns![0], sNetChangeParameter);
            if (iSelectedIndex != -1)
            {
                oFilteredNetChangeParams.Rows![iSelectedIndex].IsSelected = true;
            }
            oFilteredNetChangeParams.SelectionMode = DataSetSelMode.Single;
            return oFilteredNetChangeParams;
        }

        /// <summary>
        /// A blank or placeholder report choice shows a hint and returns false; the chosen text is
        /// returned either way.
        /// </summary>
        bool ValidateReportSelection(IAlfaView aView, out string sSelectedAlfaReport)
        {
            sSelectedAlfaReport = aView.GetControlValue(_cmbReportCombo, true)!;
            if (string.IsNullOrWhiteSpace(sSelectedAlfaReport) || string.Equals(sSelectedAlfaReport, ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWEXPORT_SELECTBRIRITORREPORT), StringComparison.OrdinalIgnoreCase))
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Please select a valid report to create attributes", true), aView, MessageType.Info);
                return false;
            }
            return true;
        }

        int ReadReportDisplayOption(IAlfaView aView)
        {
            var reportConfigDisplayOption = aView.GetControlValue("cmboBriritorReportDisplay", true);
            // Falls back to DefinedClassAndPropertyNames when the display enum has not been loaded
            // by OnGetBriritorReportPropertiesDisplayOptions.
            return _aBriritorReportDisplayEnum?.GetTranslatedValueIndex(reportConfigDisplayOption!) ?? (int)ReportPropDisplayOptions.DefinedClassAndPropertyNames;
        }

        /// <summary>
        /// Returns null for an unknown report. Reports of a known type are read from the shown
        /// properties of their query, and reports of type Unknown from the columns of their value
        /// data set. In both cases a fixed "NA"/"PageSetREFSTR" String entry of size 50 is
        /// appended.
        /// </summary>
        List<BriritorClassPropertyDetail>? FetchBriritorClassPropFromReport(string sSelectedAlfaReport)
        {
            AlfaReport? oAnAlfaReport = Cntx!.ModelSource!.ReportManager.GetReport(sSelectedAlfaReport);
            if (string.IsNullOrWhiteSpace(oAnAlfaReport?.Name))
            {
                return null;
            }
            List<BriritorClassPropertyDetail> lstCldClasses = oAnAlfaReport.Type != AlfaReport.Types.Unknown ? ReadPropertiesForAQL(oAnAlfaReport) : ReadPropertiesForSQL(oAnAlfaReport);
            BriritorClassPropertyDetail oClassProdetail = new()
            {
                ClassName = "NA",
                PropertyName = "PageSetREFSTR",
                PropertyType = AlfaValueType.String,
                PropertySize = 50
            };
            lstCldClasses.Add(oClassProdetail);
            return lstCldClasses;
        }

        /// <summary>
        /// For an existing entry, compares the working attributes with the stored ones by field
        /// name and sets statuses. Working fields found in the stored list are Existing and the
        /// others Added; stored-only fields are appended as Invalid. A class mapping is none when
        /// blank, Invalid when the selected report's cached list lacks it, and Existing otherwise.
        /// Each target list is none when equal to the stored one and Changed otherwise.
        /// </summary>
        List<AttributeMapping> GetMergedAttributes(IAlfaView aView, bool bExisting, List<AttributeMapping> entryAttributesDetail)
        {
            List<AttributeMapping> lstAttributes = [];
            EntryExecutionInstruction? dstExecutionInstruction = GetCurrentExecutionInstruction(aView);
            // A new entry, or a stored instruction without attributes, gets the working attributes
            // unchanged and without statuses.
            if (!bExisting || dstExecutionInstruction?.EntrylstAttributes?.EntryAttributesDetail == null)
            {
                if (entryAttributesDetail != null && entryAttributesDetail.Count > 0)
                {
                    lstAttributes.AddRange(entryAttributesDetail);
                }
                return lstAttributes;
            }
            string sAlfaReport = aView.GetControlValue(_cmbReportCombo, true)!;
            // When the report has no cached class list, an empty one is used, so every non-blank
            // mapping is marked Invalid.
            List<BriritorClassPropertyDetail> lstNewAlfaClassProp = _dtCurrentAlfaClassDetails.ContainsKey(sAlfaReport) ? _dtCurrentAlfaClassDetails[sAlfaReport] : [];
            entryAttributesDetail.ForEach(iExisting =>
            {
                iExisting.oAttributeStatus = new AttributeStatus();
                AttributeMapping? attrMapping = dstExecutionInstruction.EntrylstAttributes?.EntryAttributesDetail?.Find(item => string.Equals(item.WSFieldName, iExisting.WSFieldName, StringComparison.OrdinalIgnoreCase));
                // Set to Invalid for now; the last loop changes working fields that are missing
                // from the stored list to Added.
                iExisting.oAttributeStatus.WsFieldName = attrMapping == null ? AlfaUtils.FieldStatus.Invalid : AlfaUtils.FieldStatus.Existing;
                BriritorClassPropertyDetail? AlfaPropDispFormat = lstNewAlfaClassProp?.Find(item => string.Equals(iExisting.BriritorClassName, item.ClassName, StringComparison.OrdinalIgnoreCase) && string.Equals(iExisting.BriritorPropertyName, item.PropertyName, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrWhiteSpace(iExisting.BriritorClassName) && string.IsNullOrWhiteSpace(iExisting.BriritorPropertyName))
                {
                    iExisting.oAttributeStatus.BriritorField = AlfaUtils.FieldStatus.none;
                }
                else if (AlfaPropDispFormat == null)
                {
                    iExisting.oAttributeStatus.BriritorField = AlfaUtils.FieldStatus.Invalid;
                }
                else
                {
                    iExisting.oAttributeStatus.BriritorField = AlfaUtils.FieldStatus.Existing;
                }
                if (attrMapping != null)
                {
                    bool bStatus;
                    bStatus = Extensions.Helpers.CommonExtensions.CompareList(attrMapping.WSFieldTargetColumnName!, iExisting.WSFieldTargetColumnName!);
                    iExisting.oAttributeStatus.WsFieldTargetColumn = bStatus ? AlfaUtils.FieldStatus.none : AlfaUtils.FieldStatus.Changed;
                    bStatus = Extensions.Helpers.CommonExtensions.CompareList(attrMapping.WSFieldInternalType!, iExisting.WSFieldInternalType!);
                    iExisting.oAttributeStatus.WsFieldInternalType = bStatus ? AlfaUtils.FieldStatus.none : AlfaUtils.FieldStatus.Changed;
                    bStatus = Extensions.Helpers.CommonExtensions.CompareList(attrMapping.WSFieldTargetTableName!, iExisting.WSFieldTargetTableName!);
                    iExisting.oAttributeStatus.WsFieldTargetTable = bStatus ? AlfaUtils.FieldStatus.none : AlfaUtils.FieldStatus.Changed;
                    bStatus = Extensions.Helpers.CommonExtensions.CompareList(attrMapping.WSFieldTransformMapName!, iExisting.WSFieldTransformMapName!);
                    iExisting.oAttributeStatus.WsFieldTransformMap = bStatus ? AlfaUtils.FieldStatus.none : AlfaUtils.FieldStatus.Changed;
                }
                lstAttributes.Add(iExisting);
            });

            // Stored-only fields go after all working fields, which keeps the grid rows aligned
            // with the working attributes for UpdateBriritorClassPropertySel.
            dstExecutionInstruction.EntrylstAttributes?.EntryAttributesDetail?.ForEach(iNew =>
            {
                if (entryAttributesDetail.Find(item => string.Equals(item.WSFieldName, iNew.WSFieldName, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    iNew.oAttributeStatus ??= new AttributeStatus();
                    iNew.oAttributeStatus.WsFieldName = AlfaUtils.FieldStatus.Invalid;
                    lstAttributes.Add(iNew);
                }
            });
            // Example: working field "u_new", absent from the stored list, ends as Added, so its
            // row stays selectable, while stored-only "u_old" stays Invalid and read-only.
            entryAttributesDetail.ForEach(iNew =>
            {
                if (dstExecutionInstruction.EntrylstAttributes?.EntryAttributesDetail?.Find(item => string.Equals(item.WSFieldName, iNew.WSFieldName, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    iNew.oAttributeStatus ??= new AttributeStatus();
                    iNew.oAttributeStatus.WsFieldName = AlfaUtils.FieldStatus.Added;
                }
            });
            return lstAttributes;
        }

        /// <summary>
        /// Adds the icon that AlfaUtils.GetRequiredIcon names for the status; a blank icon name
        /// adds nothing.
        /// </summary>
        void UpdateIcon(AlfaUtils.FieldStatus oFldStatus, AlfaDataSet dsSchemaColumn, int iRowIndex, int icolIndex)
        {
            string sWsFldStatus = AlfaUtils.GetRequiredIcon(oFldStatus);
            if (!string.IsNullOrWhiteSpace(sWsFldStatus))
            {
                AddIcon(dsSchemaColumn, iRowIndex, icolIndex, sWsFldStatus, AlfaDataSetColSubType.Icon);
            }
        }

        void AddIcon(AlfaDataSet dsSchemaColumn, int iRowIndex, int iColumnIndex, string sIcon, AlfaDataSetColSubType oIconSubType)
        {
            dsSchemaColumn.CreateCellInfo(iRowIndex, iColumnIndex, oIconSubType).Data = sIcon;
        }

        /// <summary>
        /// Instructions without a report, and reports of type Unknown, are left alone and return
        /// false. Otherwise the report is replaced by the one RemoveShowIconFlag returns, and its
        /// flag tells OnCreateEntryClick to add the ShowAsIcon note.
        /// </summary>
        bool UpdateShowIconPropertyFiled(EntryExecutionInstruction oCurrentExeInst)
        {
            if (oCurrentExeInst?.SelectedReport == null)
            {
                return false;
            }
            if (oCurrentExeInst.SelectedReport.Type == AlfaReport.Types.Unknown)
            {
                return false;
            }
            (bool isIcon, AlfaReport anAlfaReport) = CommonUtils.RemoveShowIconFlag(Cntx!, oCurrentExeInst.SelectedReport);
            oCurrentExeInst.SelectedReport = anAlfaReport;
            return isIcon;
        }

        /// <summary>
        /// Decides whether a report's category admits it. With configured categories, the report
        /// passes only when its category contains one of the comma-separated configured items as a
        /// case-sensitive substring. Without them, it passes when any comma-separated part of its
        /// own category is among the use-case categories. Example: configured "CMDB,Export" admits
        /// "CMDB-Servers"; with none configured, "Sync,Other" passes for use-case categories
        /// {"Sync"}.
        /// </summary>
        bool CheckReportConfigCategories(string sReportCategory, string? sSnowConfigCategory, AlfaStrArray oUseCaseCategories)
        {
            if (string.IsNullOrWhiteSpace(sReportCategory))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(sSnowConfigCategory))
            {
                // With no configured category, an empty use-case list fails at once. A null list
                // makes the lifted comparison false and falls through to the last loop, which then
                // finds nothing.
                if (oUseCaseCategories?.Count <= 0)
                {
                    return false;
                }
            }
            bool bRes = false;
            if (!string.IsNullOrWhiteSpace(sSnowConfigCategory))
            {
                sSnowConfigCategory.Split(',').ToList().ForEach(iSnowConfigtem =>
                {
                    if (sReportCategory.Contains(iSnowConfigtem))
                    {
                        bRes = true;
                    }
                });
            }
            if (bRes)
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(sSnowConfigCategory))
            {
                return false;
            }
            // The parts are not trimmed, so "Sync, Other" yields " Other" with a leading space.
            sReportCategory.Split(',').ToList().ForEach(iReportCat =>
            {
                if (oUseCaseCategories is not null && oUseCaseCategories.Contains(iReportCat))
                {
                    bRes = true;
                }
            });
            return bRes;
        }

        /// <summary>
        /// Writes the activity state from the entry check list into the scheme. Every export entry
        /// of the selected connection becomes active only when a checked row names its entry, with
        /// or without the not-created suffix. Entries of other connections are untouched, and the
        /// state is written both to the entry and into its serialized instruction.
        /// </summary>
        void UpdateEntryActiveState(IAlfaView aView)
        {
            PrideRen.AlfaControl oConnectionEntry = aView.FindControl("chkCboConnectionEntries") as PrideRen.AlfaControl;
            if (oConnectionEntry!.DataSet == null || oConnectionEntry.DataSet.Rows?.Count <= 0)
            {
                return;
            }
            AlfaIntArray? arrSelRows = oConnectionEntry.DataSet?.SelectedIndexes;
            AlfaDataSet? oDataSet = oConnectionEntry.DataSet;
            string sSelectedDataConnection = aView.GetControlValue(_cmboSelectDataConnection, true);
            // Every stored export entry of the selected connection is first set inactive, then
            // reactivated only if one of the checked rows names it.
            for (int expEntry = 0; expEntry < scheme!.Items!.Count; expEntry++)
            {
                if (scheme.Items[expEntry] is ADIF_ExportEntry oExpEntry)
                {
                    EntryExecutionInstruction? oCurrentExeInst = BriritorServiceNowCommon.DeSerializeExecutionInstruction(oExpEntry.ExecutionInstructions!);
                    if (oCurrentExeInst != null && string.Equals(oCurrentExeInst.DataConnectionName, sSelectedDataConnection, StringComparison.OrdinalIgnoreCase))
                    {
                        oCurrentExeInst.bIsActive = false;
                        for (int iRowCounter = 0; iRowCounter < oDataSet!.Rows!.Count; iRowCounter++)
                        {
                            if (arrSelRows != null && arrSelRows.Contains(iRowCounter))
                            {
                                string sDisplayEntryName = oDataSet!.Rows[iRowCounter].GetString(0, true)!;
                                // The display name can carry the "entry not created" suffix added
                                // in OnGetListOfEntries, so a match with that suffix is accepted as
                                // well as an exact one.
                                if (string.Equals(oCurrentExeInst.DataConnectionEntryName, sDisplayEntryName, StringComparison.OrdinalIgnoreCase) || string.Equals(oCurrentExeInst.DataConnectionEntryName + ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_ENTRYNOTCREATED), sDisplayEntryName, StringComparison.OrdinalIgnoreCase))
                                {
                                    oCurrentExeInst.bIsActive = true;
                                }
                            }
                        }
                        // For an ADIF_ExportSet, the set and its first entry receive the state,
                        // and the rewritten instruction goes to that first entry.
                        ADIF_ExportSet? oAdifExportSet = scheme!.Items[expEntry] as ADIF_ExportSet;
                        if (oAdifExportSet is ADIF_ExportSet expSet)
                        {
                            oExpEntry = expSet.Entries![0];
                        }
                        UpdateActiveStatus(oAdifExportSet, oExpEntry, oCurrentExeInst.bIsActive);
                        oExpEntry.ExecutionInstructions = BriritorServiceNowCommon.SerializeExecutionInstruction(oCurrentExeInst);
                    }
                }
            }
        }

        /// <summary>
        /// The set's flag changes only when the set has entries; the entry's flag changes whenever
        /// the entry is not null.
        /// </summary>
        void UpdateActiveStatus(ADIF_ExportSet? aDifExport, ADIF_ExportEntry aDataEntry, bool bActivate)
        {
            if (aDifExport?.Entries != null && aDifExport.Entries.Count > 0)
            {
                aDifExport.IsActive = bActivate;
            }
            if (aDataEntry != null)
            {
                aDataEntry.IsActive = bActivate;
            }
        }

        void CreateReportParameters(AlfaReport anSelectedAlfaReport, string sNetChange)
        {
            scheme!.Parameters.Clear();
            var anQueryParams = anSelectedAlfaReport?.GetQueryParamerterInfos(Cntx!.ModelSource!);
            if (anQueryParams == null || anQueryParams.Count <= 0)
            {
                return;
            }

            anQueryParams.ForEach(item =>
            {
                if (string.Equals(sNetChange, item.ParamName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                AlfaParameterDef oAlfaParameterDef = new();
                string sParamName = item.ParamName!.StartsWith(":") ? item.ParamName!.Substring(1) : item.ParamName;
                oAlfaParameterDef.Name = $"@{sParamName}";
                oAlfaParameterDef.Type = item.ParamType;
                oAlfaParameterDef.Accessibility = AlfaAccessibility.ReadOnly;
                scheme.Parameters.Add(oAlfaParameterDef);
            });
        }


        /// <summary>
        /// Attaches the chosen report and its class list to the working instruction of the current
        /// selection, and fetches the web service fields the first time a report name is seen. The
        /// class and property names saved in the stored instruction are then copied onto the
        /// working attributes by field name, ignoring case, so earlier mappings survive a new
        /// fetch. Finally the class list is cached under the report name.
        /// </summary>
        void GetSelectedReportClassDetails(IAlfaView aView, string sSelectedAlfaReport)
        {
            List<BriritorClassPropertyDetail>? lstAlfaClassDetail = FetchBriritorClassPropFromReport(sSelectedAlfaReport);
            if (lstAlfaClassDetail == null && !bOnLoadError)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView, MessageType.None);
            }
            if (!RequiredSelectionCompleted(aView, out string sSelectedDataConnection, out string sSelectedDataConEntry))
            {
                return;
            }
            // The selection is expected to be complete and to name an entry in the working list.
            EntryExecutionInstruction oCurrentExeInst = _lstCurrentExeInstruction.Find(itm => string.Equals(itm.DataConnectionName, sSelectedDataConnection, StringComparison.OrdinalIgnoreCase) && string.Equals(itm.DataConnectionEntryName, sSelectedDataConEntry, StringComparison.OrdinalIgnoreCase))!;
            oCurrentExeInst.sAlfaReport = sSelectedAlfaReport;
            oCurrentExeInst.SelectedReport = Cntx!.ModelSource!.ReportManager.GetReport(sSelectedAlfaReport);
            oCurrentExeInst.AlfaClasslst = new AlfaClassDetails()
            {
                AlfaClassInfo = lstAlfaClassDetail
            };
            if (!_dtCurrentAlfaClassDetails.ContainsKey(sSelectedAlfaReport))
            {
                UpdateAttributeInfo(ref oCurrentExeInst, aView);
            }

            var lstCurrentAttributes = oCurrentExeInst?.EntrylstAttributes?.EntryAttributesDetail;
            // The working instruction is expected to hold attributes by now; stored fields that
            // are not among them are skipped.
            GetCurrentExecutionInstruction(aView, false)?.EntrylstAttributes?.EntryAttributesDetail.ForEach(itm =>
            {
                var SelectedProperties = lstCurrentAttributes!.FirstOrDefault(item => string.Equals(itm.WSFieldName, item.WSFieldName, StringComparison.OrdinalIgnoreCase));
                if (SelectedProperties != null)
                {
                    SelectedProperties.BriritorClassName = itm.BriritorClassName;
                    SelectedProperties.BriritorPropertyName = itm.BriritorPropertyName;
                }
            });
            // A report that is not found is cached with a null list, which GetMergedAttributes
            // reads through a null-conditional call.
            if (!_dtCurrentAlfaClassDetails.ContainsKey(sSelectedAlfaReport))
            {
                _dtCurrentAlfaClassDetails.Add(sSelectedAlfaReport, lstAlfaClassDetail!);
            }
        }

        /// <summary>
        /// Takes the reports already loaded. Only when there are none and the model has no
        /// ExpandManager are they read from the database; if the array is still empty, an error is
        /// shown.
        /// </summary>
        void ReadAlfaCurrentActiveReports(IAlfaView aView)
        {
            _oAnAlfaReportArray = Cntx!.ModelSource!.ReportManager.Reports;
            if (_oAnAlfaReportArray == null || _oAnAlfaReportArray.Count <= 0)
            {
                if (Cntx!.ModelSource!.ExpandManager == null)
                {
                    Cntx!.ModelSource!.ReportManager.ReadFromDatabase();
                    _oAnAlfaReportArray = Cntx!.ModelSource!.ReportManager.Reports;
                }
            }
            if (_oAnAlfaReportArray == null || _oAnAlfaReportArray.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("No reports are available to display", true), aView, MessageType.Error);
            }
        }

        /// <summary>
        /// A report qualifies when its type is Query, Extern or Unknown, its state is Plan, and
        /// CheckReportConfigCategories admits its category. The use-case categories of the export
        /// use case are set to case-insensitive before the check.
        /// </summary>
        AlfaStrArray GetValidReports(string sReportCategory)
        {
            AlfaStrArray oValidReports = new();
            var useCaseCategories = MMUseCaseManager.GetCategories(Cntx!.ModelSource!, MMUseCaseManager.UseCases.ServiceNowExport, MMUseCaseManager.Scopes.Report);
            useCaseCategories.CaseInsensitive = true;
            for (int iReportCounter = 0; iReportCounter < _oAnAlfaReportArray!.Count; iReportCounter++)
            {
                AlfaReport oReport = _oAnAlfaReportArray[iReportCounter];
                bool bCategoryStatus = CheckReportConfigCategories(oReport.Category!, sReportCategory, useCaseCategories!);
                if ((oReport.Type == AlfaReport.Types.Query || oReport.Type == AlfaReport.Types.Extern || oReport.Type == AlfaReport.Types.Unknown) && bCategoryStatus && oReport.State == AlfaReport.States.Plan)
                {
                    oValidReports.Add(oReport.Name!);
                }
            }
            return oValidReports;
        }

        /// <summary>
        /// A cached report only clears the message area, unless a load error must stay; the first
        /// choice of a report name goes through GetSelectedReportClassDetails.
        /// </summary>
        void UpdateCurrentSelectionOnLoad(IAlfaView aView, string sSelectedAlfaReport)
        {
            if (_dtCurrentAlfaClassDetails.ContainsKey(sSelectedAlfaReport))
            {
                if (!bOnLoadError)
                {
                    ShowProcessingMessage("htmProcessingMessage", string.Empty, aView, MessageType.None);
                }
                return;
            }
            GetSelectedReportClassDetails(aView, sSelectedAlfaReport);
        }

        /// <summary>
        /// The message appears only when exactly one of the two flags is true and no load error is
        /// pending. Example: an "Unknown" transform map while elevated rights are not "DonotUse"
        /// shows it; both flags true, or both false, do not.
        /// </summary>
        void ShowElevatedRightsMessage(IAlfaView aView, bool bUnknownTransMap, bool bDoNotUseElevatedRights)
        {
            if (bOnLoadError)
            {
                return;
            }
            if (bUnknownTransMap && bDoNotUseElevatedRights)
            {
                return;
            }
            if (!bUnknownTransMap && !bDoNotUseElevatedRights)
            {
                return;
            }
            ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(BriritorServiceNowConstants.SERVICENOWCONFIG_ELEVATEDRIGHTSMISMATCH), aView, MessageType.Info);
        }

        /// <summary>
        /// Lists the shown properties of the report's query with their resolved types, caching each
        /// class's property array by class name. A property with a resolved type is kept. An
        /// unresolved one is kept as String unless its query item type is "Property", in which case
        /// it is dropped.
        /// </summary>
        List<BriritorClassPropertyDetail> ReadPropertiesForAQL(AlfaReport oAnAlfaReport)
        {
            List<BriritorClassPropertyDetail> lstCResults = [];
            _ = AlfaSqlParser.GetParser(oAnAlfaReport.Query, Cntx!.ModelSource!);
            AlfaSqlQuery oAqlQuery = oAnAlfaReport.CreateQuery(Cntx!.ModelSource!);
            Dictionary<string, AlfaPropertyArray> dtClassPropDetails = [];
            for (int iShowCnt = 0; iShowCnt < oAqlQuery.ShowProperties.Count; iShowCnt++)
            {
                AlfaQueryProperty oAqlShowProp = oAqlQuery.ShowProperties[iShowCnt];
                if (!dtClassPropDetails.ContainsKey(oAqlShowProp.ClassName!))
                {
                    dtClassPropDetails.Add(oAqlShowProp.ClassName!, Cntx.ModelSource!.GetClassProperties(oAqlShowProp.ClassName!));
                }
                BriritorClassPropertyDetail briritorClassPropertyDetail = new()
                {
                    ClassName = oAqlShowProp.ClassName,
                    PropertyName = oAqlShowProp.Name,
                    PropertyShowName = oAqlShowProp.ShowName,
                    ClassAliasName = oAqlShowProp.ClassAlias
                };
                GetBriritorClassDetails(ref briritorClassPropertyDetail, dtClassPropDetails);
                if (briritorClassPropertyDetail.PropertyType != AlfaValueType.Unknown)
                {
                    lstCResults.Add(briritorClassPropertyDetail);
                }
                else
                {
                    if (!string.Equals(oAqlShowProp.Type, "Property", StringComparison.OrdinalIgnoreCase))
                    {
                        briritorClassPropertyDetail.PropertyType = AlfaValueType.String;
                        lstCResults.Add(briritorClassPropertyDetail);
                    }
                }
            }
            return lstCResults;
        }

        /// <summary>
        /// Reads the report's value data set and turns each column into an entry of class "NA"
        /// named after the column, typed String with size 250. A missing data set or column list
        /// gives an empty list.
        /// </summary>
        List<BriritorClassPropertyDetail> ReadPropertiesForSQL(AlfaReport oAnAlfaReport)
        {
            List<BriritorClassPropertyDetail> lstCResults = [];
            AlfaDataSet? oAlfaReportList = AlfaReportExtensions.GetReportValueDataSet(Cntx!, oAnAlfaReport.Reference, 60000);
            if (oAlfaReportList == null || oAlfaReportList.Columns == null)
            {
                return lstCResults;
            }
            for (int iColIndex = 0; iColIndex < oAlfaReportList.Columns.Count; iColIndex++)
            {
                _ = oAlfaReportList.GetColumnType(iColIndex);
                BriritorClassPropertyDetail briritorClassPropertyDetail = new()
                {
                    ClassName = "NA",
                    PropertyName = oAlfaReportList.Columns[iColIndex],
                    PropertyType = AlfaValueType.String,
                    PropertySize = 250
                };
                lstCResults.Add(briritorClassPropertyDetail);
            }
            return lstCResults;
        }
        #endregion

    }

}
