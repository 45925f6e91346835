/*
 * Builds and edits ServiceNow-sourced import entries inside the current ADIF scheme through an
 * assistant view. On entering the view, the handler copies the scheme and rebuilds
 * _dtSchemeDetails, which holds one EntryExecutionInstruction per entry, keyed by display name,
 * each with an editable column grid. It then starts a context transaction. Control-data callbacks
 * fill combos and lists from that dictionary and from the import configuration in Cntx. Button
 * handlers create entries through ServiceNowConfigInvoker or write grid edits back into entry
 * attributes and serialized execution instructions. On a confirmed exit, the selected data
 * connections set each entry's active flag and the transaction ends with true; a cancel ends it
 * with false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    /// <summary>
    /// Registered under "EditorHandler" so that its AlfaMethod-tagged members act as assistant
    /// callbacks. The fields below carry state from one callback to the next. For example,
    /// OnGetDataTrimColumns sets _sSelVal and OnGetNetChangeFields reads it.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class ServiceNow_ADIFAssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Keyed by the display name taken from each entry's execution instruction. Each value
        /// holds connection names, fetch type, active and include-all flags, net change fields and
        /// the column grid in oImportDataSet. The dictionary compares keys case-sensitively, but
        /// the lookup loops in this class compare ignoring case. InitializeEditEntryDataSet
        /// replaces it with a new dictionary and adds one key per scheme item, in item order.
        /// </summary>
        Dictionary<string, EntryExecutionInstruction> _dtSchemeDetails = new Dictionary<string, EntryExecutionInstruction>();
        /// <summary>
        /// Display names of entries that existed when the view opened. Each maps to fetched
        /// metadata, or to null until GetCurrentSchemeDetails fetches it. Names created in this
        /// session are removed, so AddIcon leaves their grids without comparison icons.
        /// </summary>
        Dictionary<string, ServiceNowSchemeInfo> _dtExistingDetails = new Dictionary<string, ServiceNowSchemeInfo>();
        /// <summary>
        /// Display name currently chosen in cmboAvailableSchemas. It is written by
        /// OnGetDataTrimColumns and GetTableColumnDetails and read by the net change, update and
        /// icon code. It stays empty until the combo is first read.
        /// </summary>
        private string _sSelVal = string.Empty;
        /// <summary>
        /// Column positions inside the grids built by CreateColumnEditScheme, and -1 until the
        /// first grid is built. Every grid gets the same five columns in the same order, so one set
        /// of indexes serves every entry.
        /// </summary>
        private int _iColIndexReq = -1, _iColIndexSize = -1, _iColIndexName = -1, _iColIndexType = -1, _iColIndexNetChange = -1;
        /// <summary>
        /// Display names of every entry that has a name, filled alongside the _dtSchemeDetails
        /// keys. It feeds the data connection list and InitExistingEntries.
        /// </summary>
        private AlfaStrArray _oDataEntryNames = new AlfaStrArray();
        /// <summary>
        /// Position of the "all columns" value in the ServiceNowColumnSelection enumeration.
        /// _iSnowColSelManual holds position 0, the manual choice.
        /// </summary>
        private int _iSnowColSelAll = 1;
        /// <summary>
        /// Loaded by OnGetDataTrimColumns. GetTableColumnDetails dereferences it, so the trim combo
        /// must be filled before the grid is presented.
        /// </summary>
        AlfaEnum _aSnowColSelEnum = null;
        int _iSnowColSelManual = 0;
        /// <summary>
        /// Set when the grid is presented and cleared when an update starts. While true, OnExitView
        /// refuses a confirmed close.
        /// </summary>
        bool _bEditHappened = false;

        #region Pre-process Logic

        /// <summary>
        /// Lets the assistant start silently only on a scheme that exists and has no items; any
        /// other case returns a warning asking the user to confirm. Example: a scheme with 0 items
        /// gives Ok. A scheme with 2 items, a null scheme, or null Items all give Warning.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme oCurrentAdifScheme)
        {
            ErrorState oErrState = new ErrorState();
            oErrState.Error = AppError.Ok;
            // With Items null, the lifted comparison null <= 0 is false, so control falls through
            // to the warning.
            if (oCurrentAdifScheme != null && oCurrentAdifScheme.Items?.Count <= 0)
            {
                return oErrState;
            }

            oErrState.Error = AppError.Warning;
            oErrState.Message = ExtensionsTr.Translate("Modifying an existing ServiceNow ADIF scheme using the ServiceNow Import Assistant may make the ADIF scheme unusable. Are you sure that you want to modify the ADIF scheme via the ServiceNow Import Assistant?");

            return oErrState;
        }

        #endregion Pre-process Logic

        #region OnGetControlData

        /// <summary>
        /// Order matters here. InitializeEditEntryDataSet fills _oDataEntryNames, which
        /// InitExistingEntries then copies. The transaction is started only after both, and
        /// OnExitView ends it.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                Init(aView);
                CreateSchemeCopy();
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView);
                InitializeEditEntryDataSet(aView);
                InitExistingEntries();
                UpdateInMemoryTransaction(true);

                // An export scheme still loads fully; the user only sees a warning.
                if (scheme is ADIF_ExportScheme)
                {
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("Error occurred while loading export scheme used for import."), aView, MessageType.Warning);
                }
            }
            catch (Exception oEX)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while loading: {0}"), oEX.GetCombinedMessageFromAllExceptions()), aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Lists every entry of every active data transfer mapping as "entry(connection)" display
        /// names, the values offered for CreateSchemas. When the configuration is missing, the
        /// control keeps whatever data set it had.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetDataConnectionsValues(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ServiceNowExtensionConfig oConfig = BriritorServiceNowCommon.GetConfigFromContext(Cntx, "ServiceNowImportConfig");
                if (oConfig == null)
                {
                    return;
                }

                AlfaStrArray oDataConNameArray = new AlfaStrArray();
                // Inactive mappings are skipped here. ReadFetchTypeFromConfig, by contrast,
                // searches all mappings.
                oConfig.DataTransferMappings?.lstDataTransferMapping?.ForEach(iDataTransferMappings =>
                {
                    if (!iDataTransferMappings.IsActive)
                    {
                        return;
                    }

                    (iDataTransferMappings.GenericConnectivity).Dataconnections.ForEach(item =>
                    {
                        item.Entry.ForEach(iEntry =>
                        {
                            oDataConNameArray.Add(BriritorServiceNowCommon.GetDisplaySchemeName(iEntry.Name, item.DataConnectionName));
                        });
                    });
                });

                AlfaDataSet alfaDataSet = Cntx.CreateStringDataSet(oDataConNameArray, false, false, false);
                aCtrl.DataSet = alfaDataSet;
            }
            catch (Exception oEx)
            {
                ShowProcessingMessage("htmProcessingMessage", string.Format(ExtensionsTr.Translate("Error occurred while loading: {0}"), oEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Creates the entries chosen in CreateSchemas, then rebuilds the grid dictionary. The
        /// rebuild also resets RunDataConnections to the active entries.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCreateSchemaClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView);
                AlfaStrArray lstSchematoCreate = Cntx.GetStrArrayValue(aView.BaseReference, "CreateSchemas");
                if (CreateSelectedSchema(lstSchematoCreate, aView))
                {
                    InitializeEditEntryDataSet(aView);
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("The creation of the entries has been completed."), aView, MessageType.Info);
                    // Created names are dropped from _dtExistingDetails so that AddIcon treats
                    // them as new and draws no added or removed icons for them.
                    lstSchematoCreate.ToList().ForEach(item =>
                    {
                        if (_dtExistingDetails.ContainsKey(item.ToString()))
                        {
                            _dtExistingDetails.Remove(item.ToString());
                        }
                    });
                }
                else
                {
                    ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("No entries were created."), aView, MessageType.Warning);
                }
            }
            catch (Exception oEX)
            {
                string sMsg = oEX.GetCombinedMessageFromAllExceptions();
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("An error occurred while creating entries: ") + sMsg, aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Lists the dictionary keys in enumeration order and preselects the key equal to _sSelVal,
        /// ignoring case. Example: keys "A(x)", "B(x)" and _sSelVal "b(X)" select row 1. With no
        /// match, nothing is selected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetDataListOfScehmas(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaStrArray lstScheme = new AlfaStrArray();
            int iIndex = 0, iIdx = -1;
            foreach (var oItem in _dtSchemeDetails)
            {
                lstScheme.Add(oItem.Key);
                if (string.Equals(_sSelVal, oItem.Key, StringComparison.OrdinalIgnoreCase))
                {
                    iIdx = iIndex;
                }

                iIndex++;
            }
            AlfaDataSet aDataSet = Cntx.CreateStringDataSet(lstScheme, false, false, false);
            if (iIdx != -1)
            {
                aDataSet.Select(iIdx, true);
            }

            aCtrl.DataSet = aDataSet;
        }

        /// <summary>
        /// Fills the column-trim combo. It first applies the pending net change list to the grid of
        /// the entry still held in _sSelVal, and only then reads the new selection.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetDataTrimColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateNetChangeColumns(aView);
            _aSnowColSelEnum = Cntx.ModelSource.EnumManager.FindEnum("ServiceNowColumnSelection");
            if (_aSnowColSelEnum == null)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("An error occurred while fetching the ServiceNow Column Selection enumeration."), aView, MessageType.Warning);
                return;
            }

            // From here on, _sSelVal refers to the entry now shown in the schemes combo.
            _sSelVal = aView.GetControlValue("cmboAvailableSchemas", true);
            AlfaStrArray oColSelEnumArray = new AlfaStrArray();
            foreach (var oSelItem in _aSnowColSelEnum.Content)
            {
                oColSelEnumArray.Add(oSelItem);
            }

            AlfaDataSet oDataSetOfEnumContent = Cntx.CreateStringDataSet(oColSelEnumArray, false, false, false);
            // Defaults to row 1, the "all columns" position. The combo is enabled only when the
            // selected entry uses the Table fetch type, and row 0 is chosen when that entry
            // excludes some columns.
            int iRowIndex = 1;
            aCtrl.Enabled = false;
            foreach (var item in _dtSchemeDetails)
            {
                if (string.Equals(_sSelVal, item.Key, StringComparison.OrdinalIgnoreCase) && IsColumnTrimApplicable(_dtSchemeDetails[item.Key].oFetchType))
                {
                    aCtrl.Enabled = true;
                    if (!_dtSchemeDetails[item.Key].bIncludeAllColumns)
                    {
                        iRowIndex = 0;
                    }
                }
            }

            // Enum content is translated for display. Selection is by row position, so it does not
            // depend on the translated text.
            oDataSetOfEnumContent.TranslateEnumValues("Name");
            oDataSetOfEnumContent.Select(iRowIndex, true);
            aCtrl.DataSet = oDataSetOfEnumContent;
            // Stores the combo's current value so GetTableColumnDetails can read the trim choice
            // from the context.
            Cntx.PutValue(aView.BaseReference, "ColumnTrimSelection", aView.GetControlValue("cmboTrimColumns", true));
        }

        /// <summary>
        /// Presents the selected entry's grid. It applies the trim choice to the Required cells,
        /// persists a changed include-all flag to the scheme, adds comparison icons and marks an
        /// edit as pending.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void GetTableColumnDetails(AlfaPresentationDataSet anObject)
        {
            _sSelVal = anObject.View.GetControlValue("cmboAvailableSchemas", true);
            // Nothing is drawn when no entry, or the translated placeholder, is selected.
            if (string.IsNullOrWhiteSpace(_sSelVal) || string.Equals(_sSelVal, ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_SELECTSCHEMA), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // iIndex is the key's position in _dtSchemeDetails and is used later as an index into
            // scheme.Items. The two line up only while each scheme item contributed one key, in
            // item order.
            int iIndex = 0;
            var aFoundSchemeDetail = new KeyValuePair<string, EntryExecutionInstruction>();
            foreach (var oSchemeKeyValPair in _dtSchemeDetails)
            {
                if (string.Equals(oSchemeKeyValPair.Key, _sSelVal, StringComparison.OrdinalIgnoreCase))
                {
                    aFoundSchemeDetail = oSchemeKeyValPair;
                    break;
                }

                iIndex++;
            }

            string sTrimSelection = Cntx.GetStrValue(anObject.View.BaseReference, "ColumnTrimSelection");
            // Without a stored trim choice, the entry's flag picks the default: true gives the
            // native value at position 1, false the one at position 0.
            if (string.IsNullOrWhiteSpace(sTrimSelection))
            {
                sTrimSelection = (aFoundSchemeDetail.Value.bIncludeAllColumns) ? _aSnowColSelEnum.GetNativeValue(_iSnowColSelAll) : _aSnowColSelEnum.GetNativeValue(_iSnowColSelManual);
            }

            // True only when the trim text equals the "all columns" native value, ignoring case.
            // Any other text counts as manual selection.
            var bInclueAllCols = string.Equals(sTrimSelection, _aSnowColSelEnum.GetNativeValue(_iSnowColSelAll), StringComparison.OrdinalIgnoreCase);
            for (int k = 0; k < aFoundSchemeDetail.Value.oImportDataSet.Rows.Count; k++)
            {
                // Each Required cell's info is removed and recreated with the trim flag, the same
                // flag CreateColumnEditScheme derives from bIncludeAllColumns.
                aFoundSchemeDetail.Value.oImportDataSet.Rows[k].RemoveCellInfo(_iColIndexReq);
                aFoundSchemeDetail.Value.oImportDataSet.Rows[k].CreateCellInfo(_iColIndexReq, bInclueAllCols);
            }

            // The scheme entry's serialized instruction is rewritten only when the flag actually
            // changes.
            if (aFoundSchemeDetail.Value.bIncludeAllColumns != bInclueAllCols)
            {
                aFoundSchemeDetail.Value.bIncludeAllColumns = bInclueAllCols;
                UpdateExecutionInstruction(iIndex, aFoundSchemeDetail.Value);
            }

            // AddIcon works on the stored grid itself, so rows it appends stay in the entry's grid
            // after this call.
            AlfaDataSet oDataSet = AddIcon(aFoundSchemeDetail.Value.oImportDataSet);
            anObject.DataSet = oDataSet;
            BriritorServiceNowCommon.CreateImageLegend(ref anObject, true);
            // From now on a confirmed exit is refused until OnUpdateSchemaClick runs.
            _bEditHappened = true;
        }

        /// <summary>
        /// Fills the net change list for the entry in _sSelVal. When there is no grid or the fetch
        /// type is Report, the control is disabled and emptied. Otherwise the list offers the Text
        /// columns and preselects the rows whose net change flag is set.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetNetChangeFields(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaStrArray lstScheme = new AlfaStrArray();
            var aFoundSchemeDetail = new KeyValuePair<string, EntryExecutionInstruction>();
            foreach (var oSchemeKeyValPair in _dtSchemeDetails)
            {
                if (string.Equals(oSchemeKeyValPair.Key, _sSelVal, StringComparison.OrdinalIgnoreCase))
                {
                    aFoundSchemeDetail = oSchemeKeyValPair;
                    break;
                }
            }

            if (aFoundSchemeDetail.Value?.oImportDataSet == null || !IsNetChangeApplicable(aFoundSchemeDetail.Value.oFetchType))
            {
                aCtrl.Enabled = false;
                aCtrl.DataSet = new AlfaDataSet();
                return;
            }

            AlfaStrArray lstPreSelecteNetChangeRows = new AlfaStrArray();
            for (int i = 0; i < aFoundSchemeDetail.Value.oImportDataSet.Rows.Count; i++)
            {
                string sColumnType = aFoundSchemeDetail.Value.oImportDataSet.Rows[i].GetString(_iColIndexType);
                // Enum.Parse ignores case here and throws on type text that names no ADIF_DataType
                // value.
                ADIF_DataType dt = (ADIF_DataType)Enum.Parse(typeof(ADIF_DataType), sColumnType, true);
                string sColumnName = aFoundSchemeDetail.Value.oImportDataSet.Rows[i].GetString(_iColIndexName);
                if (dt == ADIF_DataType.Text || dt == ADIF_DataType.Text)
                {
                    lstScheme.Add(sColumnName);
                }

                if (aFoundSchemeDetail.Value.oImportDataSet.Rows[i].GetBool(_iColIndexNetChange))
                {
                    lstPreSelecteNetChangeRows.Add(sColumnName);
                }
            }

            AlfaDataSet ds = Cntx.CreateStringDataSet(lstScheme, false, false, false);
            ds.SelectionMode = DataSetSelMode.Multiple;
            BriritorServiceNowCommon.PreSelectRows(ref ds, lstPreSelecteNetChangeRows);
            aCtrl.Enabled = true;
            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// Offers every entry's display name for multi-selection and preselects the names stored in
        /// RunDataConnections. InitializeEditEntryDataSet stores the active entries there. The list
        /// is disabled when no entries exist.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetActiveDataConnectionsValues(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.Enabled = _oDataEntryNames.Count > 0;
            AlfaStrArray lstPreSelecteRows = new AlfaStrArray();
            AlfaStrArray oTempArray = Cntx.GetStrArrayValue(aView.BaseReference, "RunDataConnections");
            if (oTempArray != null)
            {
                lstPreSelecteRows.Add(oTempArray);
            }

            AlfaDataSet ds = Cntx.CreateStringDataSet(_oDataEntryNames, false, false, false);
            ds.SelectionMode = DataSetSelMode.Multiple;
            BriritorServiceNowCommon.PreSelectRows(ref ds, lstPreSelecteRows);
            aCtrl.DataSet = ds;
        }

        #endregion OnGetControlData

        #region Button Method

        /// <summary>
        /// Writes grid edits back to the scheme. For each scheme item whose display name matches a
        /// grid, required rows update size and type, unrequired rows are removed, and net change
        /// rows are collected. After that, the changes are saved and the grids rebuilt from the
        /// saved scheme.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnUpdateSchemaClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The pending-edit flag is cleared before anything else, so even an early return
                // or a caught exception lets the assistant close.
                _bEditHappened = false;
                ShowProcessingMessage("htmProcessingMessage", string.Empty, aView);
                if (string.IsNullOrWhiteSpace(_sSelVal) || string.Equals(_sSelVal, ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMALIST_SELECTSCHEMA), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Pending net change picks for the selected entry are copied into its grid before
                // the flags are read below.
                UpdateNetChangeColumns(aView);
                for (int i = 0; i < scheme.Items.Count; i++)
                {
                    AlfaDataSet aRequiredSchema = GetRequiredDataSet(i, out string sSchemeName);
                    ADIF_AttributeArray attributes = new ADIF_AttributeArray();
                    List<string> lstRemoveAttributes = new List<string>();
                    attributes = GetAttributes(i, sSchemeName);
                    // Skipped when the item has no import entry, when the entry's display name
                    // does not match, or when no grid exists for it.
                    if (attributes != null && aRequiredSchema != null)
                    {
                        List<string> lsNetChangeColumn = new List<string>();
                        for (int iIndex = 0; iIndex < aRequiredSchema.Count; iIndex++)
                        {
                            bool bStatus = aRequiredSchema.Rows[iIndex].GetBool(_iColIndexReq);
                            string sColumn = aRequiredSchema.Rows[iIndex].GetString(_iColIndexName, false);
                            if (bStatus)
                            {
                                // Size and type travel as text from the grid and are parsed inside
                                // UpdateAttributes.
                                UpdateAttributes(ref attributes, sColumn, aRequiredSchema[iIndex].GetString(_iColIndexSize, false), aRequiredSchema[iIndex].GetString(_iColIndexType, false));
                            }
                            else
                            {
                                // Column 0 is the name column, since CreateColumnEditScheme adds
                                // it first.
                                lstRemoveAttributes.Add(aRequiredSchema.Rows[iIndex].GetString(0, false));
                            }

                            if (aRequiredSchema.Rows[iIndex].GetBool(_iColIndexNetChange))
                            {
                                lsNetChangeColumn.Add(sColumn);
                            }
                        }

                        StoreUserSelectionToScheme(i, sSchemeName, attributes, lstRemoveAttributes, lsNetChangeColumn);
                    }
                }

                SaveChanges();
                InitializeEditEntryDataSet(aView);
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("The update of the entries has been completed."), aView, MessageType.Info);
            }
            catch (Exception oEX)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("An error occurred updating the entries: ") + oEX.GetCombinedMessageFromAllExceptions(), aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Copies the NetChangeColumns selection into the selected entry's grid. Every row's flag
        /// is cleared, then set again for rows whose name is in the list, ignoring case. Example:
        /// list ["A","C"] over rows A, B, C gives true, false, true. Without a stored list nothing
        /// changes.
        /// </summary>
        private void UpdateNetChangeColumns(IAlfaView aView)
        {
            AlfaStrArray oNetChangeColStrArray = Cntx.GetStrArrayValue(aView.BaseReference, "NetChangeColumns");
            if (oNetChangeColStrArray == null)
            {
                return;
            }

            oNetChangeColStrArray.CaseInsensitive = true;
            foreach (var oSchemeKeyValuePair in _dtSchemeDetails)
            {
                if (string.Equals(oSchemeKeyValuePair.Key, _sSelVal, StringComparison.OrdinalIgnoreCase) && oSchemeKeyValuePair.Value.oImportDataSet != null && oSchemeKeyValuePair.Value.oImportDataSet.Count > 0)
                {
                    for (int i = 0; i < oSchemeKeyValuePair.Value.oImportDataSet.Rows.Count; i++)
                    {
                        oSchemeKeyValuePair.Value.oImportDataSet.Rows[i].Values[_iColIndexNetChange].Set(false);
                        if (oNetChangeColStrArray.Contains(oSchemeKeyValuePair.Value.oImportDataSet.Rows[i].GetString(_iColIndexName)))
                        {
                            oSchemeKeyValuePair.Value.oImportDataSet.Rows[i].Values[_iColIndexNetChange].Set(true);
                        }
                    }
                }
            }

            // A non-empty list is replaced with an empty one after use.
            if (oNetChangeColStrArray.Count > 0)
            {
                Cntx.PutValue(aView.BaseReference, "NetChangeColumns", new AlfaStrArray());
            }
        }

        #endregion Button Method

        #region On ExitView

        /// <summary>
        /// A cancel ends the transaction with false. A confirmed exit is refused while a grid edit
        /// is pending; otherwise the active flags are applied, the transaction ends with true and a
        /// result message is set.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                Cntx.EndTransaction(false);
                return;
            }

            if (_bEditHappened)
            {
                bRes = false;
                string sError = ExtensionsTr.Translate("You are trying to close the assistant without creating/updating the entries.");
                aView.ErrorState.SetError(sError);
                aView.ErrorState.Error = AppError.Error;
                return;
            }

            // UpdateEntryActiveState saves the scheme before the transaction is ended below.
            UpdateDataConnectionStatus(aView);
            UpdateInMemoryTransaction(false);
            SetResultMessage(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAENTRY_INFO_UPDTEDENTRY));
        }

        #endregion On ExitView

        #region Methods

        /// <summary>
        /// Applies one entry's collected choices to the scheme. Removing any column also turns off
        /// the include-all flag. An empty net change list leaves the stored NetChangeFields
        /// unchanged. The instruction is reserialized only when one of the two applied.
        /// </summary>
        private void StoreUserSelectionToScheme(int iSchema, string sSchemeName, ADIF_AttributeArray attributes, List<string> lstRemoveAttributes, List<string> lsNetChangeFields)
        {
            bool bUpdate = false;
            if (lstRemoveAttributes.Count > 0)
            {
                bUpdate = true;
                _dtSchemeDetails[sSchemeName].bIncludeAllColumns = false;
                lstRemoveAttributes.ForEach(iRemoveCol =>
                {
                    // Removal goes by attribute Column name, the same text the grid's name column
                    // holds.
                    ADIF_Attribute oRemoveAttribute = attributes.FindByColumn(iRemoveCol);
                    attributes.RemoveObject(oRemoveAttribute);
                });
            }

            if (lsNetChangeFields.Count > 0)
            {
                bUpdate = true;
                _dtSchemeDetails[sSchemeName].NetChangeFields = lsNetChangeFields;
            }

            if (bUpdate)
            {
                UpdateExecutionInstruction(iSchema, _dtSchemeDetails[sSchemeName]);
            }
        }

        /// <summary>
        /// Returns false for a null or empty request, and also after showing the message of any
        /// exception. Otherwise it reports whether CreateSchemaInADIFTree added anything.
        /// </summary>
        private bool CreateSelectedSchema(AlfaStrArray CreateSchemas, IAlfaView aView)
        {
            try
            {
                if (CreateSchemas == null || CreateSchemas.Count <= 0)
                {
                    return false;
                }

                ServiceNowConfigInvoker oServiceNowConfigInvoker = new ServiceNowConfigInvoker();
                List<ServiceNowSchemeInfo> lstSnowInfo = oServiceNowConfigInvoker.CreateSelectedSchemas(CreateSchemas, Cntx);
                return CreateSchemaInADIFTree(lstSnowInfo, aView);
            }
            catch (Exception oEX)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Translate("An error occurred while creating the schema: ") + oEX.GetCombinedMessageFromAllExceptions(), aView, MessageType.Warning);
                return false;
            }
        }

        /// <summary>
        /// Builds the editable grid for one entry, one row per attribute, with columns for name,
        /// required, net change, type and size. The headers are translated, and the index fields
        /// are looked up by those same translated headers, so they match whatever language is
        /// active. Every row starts as required, and its net change flag is set when the
        /// instruction's NetChangeFields lists the column.
        /// </summary>
        private AlfaDataSet CreateColumnEditScheme(ADIF_AttributeArray attributes, EntryExecutionInstruction oExeInst)
        {
            AlfaDataSet oDataSet = Cntx.CreateDataSet();
            bool bAllColUnitlCheck = oExeInst.bIncludeAllColumns;
            oDataSet.AddColumn(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNAME), AlfaValueType.String, false);
            oDataSet.AddColumn(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNREQUIRED), AlfaValueType.Boolean, false);
            oDataSet.AddColumn(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNETCHANGE), AlfaValueType.Boolean, false);
            oDataSet.AddColumn(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNTYPE), AlfaValueType.String, false);
            oDataSet.AddColumn(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNSIZE), AlfaValueType.Integer, false);
            _iColIndexName = oDataSet.GetColIndex(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNAME));
            _iColIndexReq = oDataSet.GetColIndex(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNREQUIRED));
            _iColIndexNetChange = oDataSet.GetColIndex(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNETCHANGE));
            _iColIndexType = oDataSet.GetColIndex(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNTYPE));
            _iColIndexSize = oDataSet.GetColIndex(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNSIZE));

            oDataSet.Info = new AlfaDataSetInfo();
            oDataSet.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNAME), _iColIndexName, 30);
            oDataSet.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNREQUIRED), _iColIndexReq, 30);
            oDataSet.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNETCHANGE), _iColIndexNetChange, 30);
            oDataSet.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNTYPE), _iColIndexType, 20);
            oDataSet.Info.CreateColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNSIZE), _iColIndexSize, 20);
            for (int i = 0; i < attributes.Count; i++)
            {
                AlfaDataSetRow rDataRow = oDataSet.AddEmptyRow();
                rDataRow.Values[_iColIndexName].Set(attributes[i].Column);
                // The Required cell info carries the include-all flag; GetTableColumnDetails
                // recreates it when the trim choice changes.
                rDataRow.CreateCellInfo(_iColIndexReq, bAllColUnitlCheck);
                rDataRow.Values[_iColIndexReq].Set(true);
                rDataRow.CreateCellInfo(_iColIndexNetChange, false);
                rDataRow.Values[_iColIndexNetChange].Set(false);
                if (oExeInst.NetChangeFields != null && oExeInst.NetChangeFields.Contains(attributes[i].Column))
                {
                    rDataRow.Values[_iColIndexNetChange].Set(true);
                }

                // The type cell is given the full list of ADIF_DataType names as its value range.
                rDataRow.CreateCellInfo(_iColIndexType, GenerateDataTypeRange());
                rDataRow.CreateCellInfo(_iColIndexType, false);
                rDataRow.Values[_iColIndexType].Set(attributes[i].DataType.ToString());
                rDataRow.CreateCellInfo(_iColIndexSize, false);
                rDataRow.Values[_iColIndexSize].Set(attributes[i].Size);
                rDataRow.IsSelectable = true;
                rDataRow.IsReadOnly = false;
            }

            // The net change column stays in the grid but is hidden; it is edited through the
            // separate net change list instead.
            oDataSet.GetColInfo(ExtensionsTr.Tr(BriritorServiceNowConstants.SCHEMAEDIT_COLUMNNETCHANGE)).Hide();
            return oDataSet;
        }

        /// <summary>
        /// Returns false for a null or empty list, or for one holding any null. Failed results
        /// carry their error text in SchemeContent, which is shown as a message. Successful ones
        /// become entries, and the scheme is saved once if at least one succeeded. Example: three
        /// results with one failure give two entries, one message and true.
        /// </summary>
        private bool CreateSchemaInADIFTree(List<ServiceNowSchemeInfo> lstSnowInfo, IAlfaView aView)
        {
            if (lstSnowInfo == null || lstSnowInfo.Count <= 0 || lstSnowInfo.Any(item => item == null))
            {
                return false;
            }

            List<string> lstErrorMessages = new List<string>();
            lstSnowInfo.ForEach(item =>
            {
                if (!item.Success)
                {
                    lstErrorMessages.Add(item.SchemeContent);
                    return;
                }

                CreateFetchedScheme(item, aView);
            });

            lstErrorMessages.ForEach(item =>
            {
                ShowProcessingMessage("htmProcessingMessage", item, aView, MessageType.Info);
            });

            if (lstSnowInfo.Any(item => item.Success))
            {
                SaveChanges();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns one fetched result into a scheme item. The content is parsed into a temporary
        /// scheme according to the file name, using the temp table hash of copyScheme. Parse errors
        /// are only logged. The result is either the temporary scheme's first import set or a plain
        /// entry, each given attribute rules, accessibility, assistant, the ImportServiceNowData
        /// method, the serialized instruction and a comma delimiter.
        /// </summary>
        private void CreateFetchedScheme(ServiceNowSchemeInfo oSNOWInfo, IAlfaView aView)
        {
            if (!(copyScheme is ADIF_ImportScheme oBackupImportScheme))
            {
                return;
            }

            string sFileName = oSNOWInfo.EntryFileName;
            string sData = oSNOWInfo.SchemeContent; // Fetched Content
            ADIF_ImportEntry aEntry = null;
            ADIF_ImportScheme oTemporaryScheme = new ADIF_ImportScheme();
            AlfaMethod aMethod = new AlfaMethod()
            {
                Name = "ImportServiceNowData",
                Type = "OnGetImportData"
            };

            try
            {
                Hashtable htTmp = oBackupImportScheme.GetTempTablesHash();
                using (Stream oStream = Briritor.Extensions.Helpers.FileHelper.GetStreamFromString(sData))
                {
                    AlfaFileStream oFileStream = new AlfaFileStream(sFileName, oStream);
                    // The extension test searches anywhere in the name, ignoring case, so
                    // "data.JSON.txt" is read as JSON.
                    if (sFileName.IndexOf(".json", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        oTemporaryScheme.AddJsonSource(oFileStream, htTmp);
                    }
                    else if (sFileName.IndexOf(".xml", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        oTemporaryScheme.AddXmlSource(oFileStream, htTmp);
                    }
                    else
                    {
                        // Other content becomes a plain entry. ConvertFromEntry may wrap it in an
                        // import set, which then sends it down the import-set branch below.
                        aEntry = oTemporaryScheme.CreateEntryFromFile(oFileStream, htTmp);
                        ConvertFromEntry(ref oTemporaryScheme, aEntry, oSNOWInfo);
                    }
                }
            }
            catch (Exception oEX)
            {
                Briritor.Extensions.Helpers.FileHelper.WriteLogs(oEX.GetCombinedMessageFromAllExceptions(), null, AlfaLogEntryType.ERROR);
            }

            AlfaAccessibility acc = CommonUtils.GetAccessibility(Cntx);
            // Called before the parse result is checked, so _dtSchemeDetails gains or refreshes
            // this key even when nothing is added to the scheme.
            string sUserSelection = PrepareUpdateExecutionInstruction(oSNOWInfo);
            if (oTemporaryScheme.Items.Count > 0)
            {
                // Only the temporary scheme's first item and that item's first entry are used.
                ADIF_ImportSet oSrcImportSet = (ADIF_ImportSet)oTemporaryScheme.Items[0];
                UpdateAttributes(((ADIF_Entry)oSrcImportSet.Entries[0]).Attributes, oSNOWInfo);
                // An existing item with the same name is removed first, so creating an entry again
                // replaces it rather than duplicating it.
                RemoveDuplicateSchemItem(oSrcImportSet.Name);
                oSrcImportSet.Accessibility = acc;
                oSrcImportSet.Assistant = scheme.Assistant;
                if (oSrcImportSet is ADIF_IMethodContainer)
                {
                    ((ADIF_IMethodContainer)oSrcImportSet).Methods.Add(aMethod);
                }

                oSrcImportSet.PropagateAccessibility();
                oSrcImportSet.Entries[0].ExecutionInstructions = sUserSelection;
                oSrcImportSet.Entries[0].Delimiter = ",";
                oSrcImportSet.Scheme = oTemporaryScheme;
                UpdateEntryToJson(oTemporaryScheme, oSrcImportSet, oSNOWInfo);
                scheme.Items.Add(oSrcImportSet);
            }
            else if (aEntry != null)
            {
                RemoveDuplicateSchemItem(aEntry.Name);
                UpdateAttributes(aEntry.Attributes, oSNOWInfo);
                aEntry.Accessibility = acc;
                aEntry.Assistant = scheme.Assistant;
                if (aEntry is ADIF_IMethodContainer)
                {
                    ((ADIF_IMethodContainer)aEntry).Methods.Add(aMethod);
                }

                aEntry.ExecutionInstructions = sUserSelection;
                aEntry.Delimiter = ",";
                scheme.Items.Add(aEntry);
            }

            if (scheme is ADIF_ImportScheme oSch)
            {
                oSch.ImportDataRequired = false;
            }
        }

        /// <summary>
        /// Builds a fresh, active, all-columns instruction for a fetched result and stores it under
        /// its display name. An existing key keeps its grid but loses its other settings, such as
        /// net change fields. Returns the serialized instruction written into the entry.
        /// </summary>
        private string PrepareUpdateExecutionInstruction(ServiceNowSchemeInfo oSNOWInfo)
        {
            string sScheme = BriritorServiceNowCommon.GetDisplaySchemeName(oSNOWInfo.EntryItemName, oSNOWInfo.DataConnectionName);

            EntryExecutionInstruction _oExeInst = new EntryExecutionInstruction()
            {
                DataConnectionName = oSNOWInfo.DataConnectionName,
                DataConnectionEntryName = oSNOWInfo.EntryItemName,
                oFetchType = oSNOWInfo.FetchType,
                bIsActive = true,
                bIncludeAllColumns = true,
            };

            if (_dtSchemeDetails.ContainsKey(sScheme))
            {
                _oExeInst.oImportDataSet = _dtSchemeDetails[sScheme].oImportDataSet;
                _dtSchemeDetails[sScheme] = _oExeInst;
            }
            else
            {
                _dtSchemeDetails.Add(sScheme, _oExeInst);
            }

            return BriritorServiceNowCommon.SerializeExecutionInstruction(_dtSchemeDetails[sScheme]);
        }

        /// <summary>
        /// Applies the database rules to new attributes. Each attribute truncates to size and gets
        /// the column prefix, uppercased, in front of its DBColumn. Database views take size and
        /// type from the fetched column details. On Oracle, a String of size 2000 becomes 1999 and
        /// DBColumn goes through GetTruncatedColumnName with limit 30. Example: prefix "sn_" and
        /// DBColumn "NAME" give "SN_NAME".
        /// </summary>
        private void UpdateAttributes(ADIF_AttributeArray attributes, ServiceNowSchemeInfo oSNOWInfo)
        {
            AlfaDbDriverType dbDriver = Cntx.ModelSource.DatabaseDriver;
            // Shared across all attributes of this call and handed to every GetTruncatedColumnName
            // call.
            Hashtable htTables = new Hashtable();

            for (int iAtt = 0; iAtt < attributes.Count; iAtt++)
            {
                attributes[iAtt].TruncateToSize = true;
                if (!string.IsNullOrWhiteSpace(oSNOWInfo.ColumnPrefix))
                {
                    attributes[iAtt].DBColumn = oSNOWInfo.ColumnPrefix.ToUpper() + attributes[iAtt].DBColumn;
                }

                if (oSNOWInfo.FetchType == ServiceNowFetchType.DatabaseView)
                {
                    var aColItem = oSNOWInfo.ColDetails.Find(item => string.Equals(item.ColName, attributes[iAtt].Column, StringComparison.OrdinalIgnoreCase));
                    if (aColItem != null)
                    {
                        attributes[iAtt].Size = aColItem.ColSize;
                        attributes[iAtt].DataType = (ADIF_DataType)Enum.Parse(typeof(ADIF_DataType), aColItem.ColType, true);
                    }
                }

                if (dbDriver == AlfaDbDriverType.Oracle)
                {
                    if (attributes[iAtt].DataType == ADIF_DataType.String && attributes[iAtt].Size == 2000)
                    {
                        attributes[iAtt].Size -= 1;
                    }

                    attributes[iAtt].DBColumn = CommonUtils.GetTruncatedColumnName(30, htTables, attributes[iAtt].DBColumn);
                }
            }
        }

        /// <summary>
        /// Applies one grid row's size and type to every attribute whose Column matches, ignoring
        /// case. The method does nothing when any argument is blank. int.Parse and the
        /// case-sensitive Enum.Parse throw on bad text, ending the caller's update loop in its
        /// catch.
        /// </summary>
        private void UpdateAttributes(ref ADIF_AttributeArray attributes, string sSourceName, string sSize, string sType)
        {
            if (string.IsNullOrWhiteSpace(sSourceName) || string.IsNullOrWhiteSpace(sSize) || string.IsNullOrWhiteSpace(sType))
            {
                return;
            }

            for (int iIndex = 0; iIndex < attributes.Count; iIndex++)
            {
                if (string.Equals(attributes[iIndex].Column, sSourceName, StringComparison.OrdinalIgnoreCase))
                {
                    attributes[iIndex].Size = int.Parse(sSize);
                    attributes[iIndex].DataType = (ADIF_DataType)Enum.Parse(typeof(ADIF_DataType), sType);
                }
            }
        }

        /// <summary>
        /// Returns the attributes of the item's import entry only when that entry's display name
        /// equals sSchemeName, ignoring case. Otherwise it returns null. An entry without a name is
        /// compared as "NoDataConnectionName".
        /// </summary>
        private ADIF_AttributeArray GetAttributes(int iSchema, string sSchemeName)
        {
            ADIF_AttributeArray attributes = null;
            ADIF_ImportEntry aDataEntry = GetDataEntry(iSchema);
            if (aDataEntry != null)
            {
                attributes = aDataEntry.Attributes;
            }
            else
            {
                return null;
            }

            // Update attributes only if correct scheme name is chosen.
            if (!string.Equals(GetDisplaySchemeNameFromEntry(null, aDataEntry), sSchemeName, StringComparison.OrdinalIgnoreCase))
            {
                attributes = null;
            }

            return attributes;
        }

        /// <summary>
        /// Writes the serialized instruction into the item's entry: the first entry of an import
        /// set, or the item itself when it is an entry. It does nothing for a negative index or an
        /// empty scheme.
        /// </summary>
        private void UpdateExecutionInstruction(int iSchema, EntryExecutionInstruction oExeInst)
        {
            if (iSchema < 0 || scheme?.Items.Count <= 0)
            {
                return;
            }

            ADIF_ImportEntry aDataEntry = null;
            if (scheme.Items[iSchema] is ADIF_ImportSet aDifImport && aDifImport != null && aDifImport.Entries?.Count > 0 && aDifImport?.Entries != null)
            {
                aDataEntry = aDifImport?.Entries[0];
            }

            if (scheme.Items[iSchema] is ADIF_ImportEntry aEntry)
            {
                aDataEntry = aEntry;
            }

            if (aDataEntry != null)
            {
                aDataEntry.ExecutionInstructions = BriritorServiceNowCommon.SerializeExecutionInstruction(oExeInst);
            }
        }

        /// <summary>
        /// Removes the item with this name so a newly built item can take its place.
        /// </summary>
        private void RemoveDuplicateSchemItem(string sName)
        {
            ADIF_IBase aRetObj = scheme.Items.FindByName(sName);
            if (aRetObj != null)
            {
                scheme.Items.Remove(aRetObj);
            }
        }

        /// <summary>
        /// Does nothing when no RunDataConnections list is stored. Otherwise it sets the scheme's
        /// execution class before updating the active flags.
        /// </summary>
        private void UpdateDataConnectionStatus(IAlfaView aView)
        {
            AlfaStrArray RunDataConnections = Cntx.GetStrArrayValue(aView.BaseReference, "RunDataConnections");
            if (RunDataConnections == null)
            {
                return;
            }

            RunDataConnections.CaseInsensitive = true;
            UpdateSchemeClassDetails();
            UpdateEntryActiveState(RunDataConnections);
        }

        /// <summary>
        /// Marks each entry active only when some selected name, read as "entry(connection)",
        /// matches both the instruction's entry and connection names, ignoring case. Every other
        /// readable entry becomes inactive. Example: "Tasks(Main)" gives groups "Tasks" and "Main".
        /// </summary>
        private void UpdateEntryActiveState(AlfaStrArray RunDataConnections)
        {
            RunDataConnections.CaseInsensitive = true;
            for (int i = 0; i < scheme.Items.Count; i++)
            {
                ADIF_ImportEntry oDataEntry = GetDataEntry(i);
                if (oDataEntry != null)
                {
                    EntryExecutionInstruction oExeInst = BriritorServiceNowCommon.DeSerializeExecutionInstruction(oDataEntry.ExecutionInstructions);
                    if (oExeInst != null)
                    {
                        oExeInst.bIsActive = false;
                        for (int j = 0; j < RunDataConnections.Count; j++)
                        {
                            var arrFromFormat = FileHelper.ExtractStringsFromFormat(RunDataConnections[j], "(.*?)\\((.*?)\\)");
                            if (string.Equals(oExeInst.DataConnectionEntryName, arrFromFormat.First(), StringComparison.OrdinalIgnoreCase) && string.Equals(oExeInst.DataConnectionName, arrFromFormat.Last(), StringComparison.OrdinalIgnoreCase))
                            {
                                oExeInst.bIsActive = true;
                            }
                        }

                        // For an import set, the flag goes on both the set and its first entry,
                        // and the instruction is written to that first entry.
                        ADIF_ImportSet oDataSet = scheme.Items[i] as ADIF_ImportSet;
                        if (oDataSet != null)
                        {
                            oDataEntry = oDataSet.Entries[0];
                        }

                        UpdateActiveStatus(oDataSet, oDataEntry, oExeInst.bIsActive);
                        oDataEntry.ExecutionInstructions = BriritorServiceNowCommon.SerializeExecutionInstruction(oExeInst);
                    }
                }
            }

            // Saved once after all items are processed.
            SaveChanges();
        }

        /// <summary>
        /// Reads the display name from the entry's serialized instruction. When a set is passed,
        /// its first entry is used, but a non-null aDataEntry takes precedence. A blank result
        /// becomes "NoDataConnectionName".
        /// </summary>
        private string GetDisplaySchemeNameFromEntry(ADIF_ImportSet aDifImport, ADIF_ImportEntry aDataEntry)
        {
            string sData = string.Empty;
            string sSchemeName = string.Empty;
            if (aDifImport != null && aDifImport.Entries != null && aDifImport.Entries?.Count > 0)
            {
                aDataEntry = aDifImport.Entries[0];
                sData = aDifImport.Entries[0]?.ExecutionInstructions;
            }

            if (aDataEntry != null)
            {
                sData = aDataEntry.ExecutionInstructions;
            }

            sSchemeName = BriritorServiceNowCommon.GetDisplayNameFromExecInst(sData);
            if (string.IsNullOrWhiteSpace(sSchemeName))
            {
                sSchemeName = "NoDataConnectionName";
            }

            return sSchemeName;
        }

        /// <summary>
        /// The set's flag changes only when it has entries; the entry's flag changes whenever the
        /// entry exists.
        /// </summary>
        private void UpdateActiveStatus(ADIF_ImportSet aDifImport, ADIF_ImportEntry aDataEntry, bool bActivate)
        {
            if (aDifImport?.Entries != null && aDifImport.Entries?.Count > 0)
            {
                aDifImport.IsActive = bActivate;
            }

            if (aDataEntry != null)
            {
                aDataEntry.IsActive = bActivate;
            }
        }

        /// <summary>
        /// One row per ADIF_DataType name, in enum declaration order, in column 0; used as the
        /// choice list of the type cell.
        /// </summary>
        private static AlfaDataSet GenerateDataTypeRange()
        {
            AlfaDataSet aDSET = new AlfaDataSet("DataTypes");
            Array oTypes = Enum.GetValues(typeof(ADIF_DataType));
            foreach (ADIF_DataType dt in oTypes)
            {
                AlfaDataSetRow dr = aDSET.AddEmptyRow();
                dr.Values[0].Set(dt.ToString());
            }

            return aDSET;
        }

        /// <summary>
        /// Finds the grid whose key equals the item's display name, ignoring case. It returns null
        /// when the item has no import entry or no key matches, and it always sets sDispName except
        /// in the first case.
        /// </summary>
        private AlfaDataSet GetRequiredDataSet(int iSchema, out string sDispName)
        {
            sDispName = string.Empty;
            AlfaDataSet oRequiredDataSet = null;
            ADIF_ImportEntry aDataEntry = GetDataEntry(iSchema);
            if (aDataEntry == null)
            {
                return null;
            }

            sDispName = GetDisplaySchemeNameFromEntry(null, aDataEntry);
            foreach (var oSchemeKeyVal in _dtSchemeDetails)
            {
                if (string.Equals(sDispName, oSchemeKeyVal.Key, StringComparison.OrdinalIgnoreCase))
                {
                    oRequiredDataSet = oSchemeKeyVal.Value.oImportDataSet;
                    break;
                }
            }

            return oRequiredDataSet;
        }

        /// <summary>
        /// Rebuilds every grid from the saved scheme, discarding any grid edits not yet written.
        /// Entries with a blank display name get no key. Active entries are preselected, and that
        /// list overwrites RunDataConnections.
        /// </summary>
        private void InitializeEditEntryDataSet(IAlfaView aView)
        {
            _dtSchemeDetails = new Dictionary<string, EntryExecutionInstruction>();
            AlfaStrArray lstPreSelecteRows = new AlfaStrArray();
            _oDataEntryNames = new AlfaStrArray();
            for (int i = 0; i < scheme.Items.Count; i++)
            {
                ADIF_AttributeArray attributes = null;
                ADIF_ImportEntry aDataEntry = GetDataEntry(i);
                if (aDataEntry != null)
                {
                    string sSchemeName = BriritorServiceNowCommon.GetDisplayNameFromExecInst(aDataEntry.ExecutionInstructions);
                    // Missing or unreadable instructions are rebuilt from the entry's raw text by
                    // PrepareExecutionInstruction.
                    EntryExecutionInstruction oExeInst = BriritorServiceNowCommon.DeSerializeExecutionInstruction(aDataEntry.ExecutionInstructions);
                    // Below Code will handle the tampering of Execution information
                    // Read Fetch Type from Config and Fill Execution Instruction
                    PrepareExecutionInstruction(aDataEntry, ref oExeInst);
                    // Without matching attributes, the instruction is kept but gets no grid.
                    attributes = GetAttributes(i, sSchemeName);
                    if (attributes != null)
                    {
                        oExeInst.oImportDataSet = CreateColumnEditScheme(attributes, oExeInst);
                    }

                    if (!string.IsNullOrWhiteSpace(sSchemeName))
                    {
                        if (oExeInst.bIsActive)
                        {
                            lstPreSelecteRows.Add(sSchemeName);
                        }

                        // Dictionary.Add throws when two entries share a display name with
                        // identical case.
                        _dtSchemeDetails.Add(sSchemeName, oExeInst);
                        _oDataEntryNames.Add(sSchemeName);
                    }
                }
            }

            Cntx.PutValue(aView.BaseReference, "RunDataConnections", lstPreSelecteRows);
        }

        /// <summary>
        /// Leaves a successfully deserialized instruction alone. Otherwise it builds one from the
        /// entry's IsActive flag and its raw instruction text read as "entry(connection)". When
        /// both names are present, it looks up the fetch type and writes the serialized form back.
        /// When either name is blank, it returns without reading the configuration or rewriting the
        /// entry.
        /// </summary>
        private void PrepareExecutionInstruction(ADIF_ImportEntry aDataEntry, ref EntryExecutionInstruction oExeInst)
        {
            if (oExeInst != null)
            {
                return;
            }

            oExeInst = new EntryExecutionInstruction()
            {
                bIsActive = aDataEntry.IsActive,
                bIncludeAllColumns = true
            };

            var oSplittedStrings = FileHelper.ExtractStringsFromFormat(aDataEntry.ExecutionInstructions, "(.*?)\\((.*?)\\)");
            if (oSplittedStrings != null && oSplittedStrings.Count > 0)
            {
                oExeInst.DataConnectionEntryName = oSplittedStrings.First();
                oExeInst.DataConnectionName = oSplittedStrings.Last();
            }

            if (string.IsNullOrWhiteSpace(oExeInst.DataConnectionEntryName) || string.IsNullOrWhiteSpace(oExeInst.DataConnectionName))
            {
                return;
            }

            oExeInst.oFetchType = ReadFetchTypeFromConfig(oExeInst);
            // Rewrite the execution information to scheme so that it can be used by Execution Server.
            aDataEntry.ExecutionInstructions = BriritorServiceNowCommon.SerializeExecutionInstruction(oExeInst);
        }

        #region Get Data

        /// <summary>
        /// True starts the context transaction on entering the view; false ends it with true on a
        /// confirmed exit.
        /// </summary>
        private void UpdateInMemoryTransaction(bool bStart)
        {
            if (bStart)
            {
                Cntx.StartTransaction();
            }
            else
            {
                Cntx.EndTransaction(true);
            }
        }

        /// <summary>
        /// Points the scheme at ServiceNowConfigInvoker's assembly and class only when those are
        /// blank, so existing values survive. CommitAfterRun is set on every call.
        /// </summary>
        private void UpdateSchemeClassDetails()
        {
            if (string.IsNullOrWhiteSpace(scheme.AssemblyName))
            {
                scheme.AssemblyName = typeof(ServiceNowConfigInvoker).Assembly.GetName().Name;
            }

            if (string.IsNullOrWhiteSpace(scheme.AssemblyClass))
            {
                scheme.AssemblyClass = typeof(ServiceNowConfigInvoker).FullName;
            }

            scheme.CommitAfterRun = true;
        }

        /// <summary>
        /// Net change applies to every fetch type except Report.
        /// </summary>
        private bool IsNetChangeApplicable(ServiceNowFetchType oFetchType)
        {
            return oFetchType != ServiceNowFetchType.Report;
        }

        /// <summary>
        /// Column trimming applies only to the Table fetch type.
        /// </summary>
        private bool IsColumnTrimApplicable(ServiceNowFetchType oFetchType)
        {
            return oFetchType == ServiceNowFetchType.Table;
        }

        /// <summary>
        /// Searches every mapping, active or not, for the entry and connection names, ignoring
        /// case. The last match wins. It returns None when the configuration is missing or nothing
        /// matches.
        /// </summary>
        private ServiceNowFetchType ReadFetchTypeFromConfig(EntryExecutionInstruction oExeInst)
        {
            ServiceNowFetchType oFetchType = ServiceNowFetchType.None;
            ServiceNowExtensionConfig oConfig = BriritorServiceNowCommon.GetConfigFromContext(Cntx, "ServiceNowImportConfig");
            if (oConfig == null)
            {
                return oFetchType;
            }

            oConfig.DataTransferMappings?.lstDataTransferMapping?.ForEach(iDataTransferMappings =>
            {
                (iDataTransferMappings.GenericConnectivity).Dataconnections.ForEach(item =>
                {
                    if (!string.Equals(item.DataConnectionName, oExeInst.DataConnectionName, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    item.Entry.ForEach(iEntry =>
                    {
                        if (string.Equals(iEntry.Name, oExeInst.DataConnectionEntryName, StringComparison.OrdinalIgnoreCase))
                        {
                            oFetchType = item.Type;
                        }
                    });
                });
            });

            return oFetchType;
        }

        /// <summary>
        /// Returns the first entry of an import set, the item itself when it is an entry, and null
        /// for other item kinds.
        /// </summary>
        private ADIF_ImportEntry GetDataEntry(int iSchema)
        {
            ADIF_ImportEntry aDataEntry = null;
            if (scheme.Items[iSchema] is ADIF_ImportSet oDataSet)
            {
                aDataEntry = oDataSet.Entries[0];
            }

            if (scheme.Items[iSchema] is ADIF_ImportEntry oEntry)
            {
                aDataEntry = oEntry;
            }

            return aDataEntry;
        }

        #endregion Get Data

        #region GetControlData - Update Bottom portion of Assistant

        /// <summary>
        /// Each known display name maps to null until its metadata is fetched. Names come from the
        /// dictionary keys, so Add meets no duplicates.
        /// </summary>
        private void InitExistingEntries()
        {
            _dtExistingDetails = new Dictionary<string, ServiceNowSchemeInfo>();
            if (_oDataEntryNames.Count <= 0)
            {
                return;
            }

            _oDataEntryNames.ToArray().ToList().ForEach(item =>
            {
                _dtExistingDetails.Add(item.ToString(), null);
            });
        }

        /// <summary>
        /// Fetches metadata for the selected entry on first use and caches only a successful
        /// result, so a failure is retried on the next call. The key lookup here is case-sensitive.
        /// It returns null for names not in the map.
        /// </summary>
        private ServiceNowSchemeInfo GetCurrentSchemeDetails()
        {
            if (!_dtExistingDetails.ContainsKey(_sSelVal))
            {
                return null;
            }

            if (_dtExistingDetails[_sSelVal] == null)
            {
                ServiceNowConfigInvoker oInvoker = new ServiceNowConfigInvoker();
                AlfaStrArray oStrArr = new AlfaStrArray();
                oStrArr.Add(_sSelVal);
                ServiceNowSchemeInfo oInfo = oInvoker.CreateSelectedSchemas(oStrArr, Cntx).FirstOrDefault();
                if (oInfo != null && oInfo.Success)
                {
                    _dtExistingDetails[_sSelVal] = oInfo;
                }
            }

            return _dtExistingDetails[_sSelVal];
        }

        /// <summary>
        /// Marks each grid row as added or removed against the fetched columns. It appends
        /// read-only rows, with the Existing icon, Boolean type text and the fetched size, for
        /// fetched columns not in the grid. bs and dsSchemaColumn are the same grid, so appended
        /// rows stay. On a later call their names are already in lstExistingCols, so they are not
        /// appended twice.
        /// </summary>
        private AlfaDataSet AddIcon(AlfaDataSet dsSchemaColumn)
        {
            AlfaDataSet bs = dsSchemaColumn;
            ServiceNowSchemeInfo oExistingSnowDetails = GetCurrentSchemeDetails();
            if (oExistingSnowDetails == null)
            {
                return bs;
            }

            List<string> lstExistingCols = new List<string>();
            for (int i = 0; i < bs.Rows.Count; i++)
            {
                string sColValue = bs[i].GetString(_iColIndexName);
                string sReqIcon = GetRequiredIconText(oExistingSnowDetails, sColValue);
                dsSchemaColumn.CreateCellInfo(i, _iColIndexName, AlfaDataSetColSubType.None).Data = sReqIcon;
                lstExistingCols.Add(sColValue);
            }

            // Tracks the index of the last row, so each appended row's icon lands on that row.
            // Example: a 4-row grid gives index 4 to the first appended row.
            int iRowIdx = bs.Rows.Count - 1;
            oExistingSnowDetails.ColDetails.ForEach(item =>
            {
                if (lstExistingCols.Contains(item.ColName))
                {
                    return;
                }

                var rDataRow = dsSchemaColumn.AddEmptyRow();
                rDataRow.Values[_iColIndexName].Set(item.ColName);
                rDataRow.Values[_iColIndexType].Set(ADIF_DataType.Boolean.ToString());
                rDataRow.CreateCellInfo(_iColIndexType, true);
                rDataRow.CreateCellInfo(_iColIndexSize, true);
                rDataRow.Values[_iColIndexSize].Set(item.ColSize);
                rDataRow.IsSelectable = false;
                rDataRow.IsReadOnly = true;
                string sReqIcon = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.Existing);
                dsSchemaColumn.CreateCellInfo(++iRowIdx, _iColIndexName, AlfaDataSetColSubType.None).Data = sReqIcon;
            });

            return bs;
        }

        /// <summary>
        /// Returns the Added icon when the column appears in the fetched details, ignoring case,
        /// and the ExisitingRemoved icon otherwise. The initial none icon is always overwritten.
        /// </summary>
        private string GetRequiredIconText(ServiceNowSchemeInfo oExistingSnowDetails, string sColValue)
        {
            string sReqIcon = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.none);
            bool bAvailable = false;
            oExistingSnowDetails.ColDetails.ForEach(item =>
            {
                if (string.Equals(item.ColName, sColValue, StringComparison.OrdinalIgnoreCase))
                {
                    sReqIcon = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.Added);
                    bAvailable = true;
                }
            });

            if (!bAvailable)
            {
                sReqIcon = AlfaUtils.GetRequiredIcon(AlfaUtils.FieldStatus.ExisitingRemoved);
            }

            return sReqIcon;
        }

        /// <summary>
        /// Runs only when JSON output is requested and the fetch type is not Report. For an XML
        /// import set, it swaps the file extension for ".JSON" and the extension text in the set
        /// and entry names for "JSON". Example: "tasks.xml" becomes "tasks.JSON". A file without
        /// ".xml" is treated as csv.
        /// </summary>
        private void UpdateEntryToJson(ADIF_Scheme scheme, ADIF_ImportSet aSrcEntry, ServiceNowSchemeInfo oSNOWInfo)
        {
            bool bWriteToJson = oSNOWInfo.CreateEntryAsJson;
            if (!bWriteToJson)
            {
                return;
            }

            if (oSNOWInfo.FetchType == ServiceNowFetchType.Report)
            {
                return;
            }

            if (aSrcEntry is ADIF_XmlImportSet oXmlImportSet)
            {
                string sExtensionToReplace = oXmlImportSet.ImportFile.Contains(".xml") ? "xml" : "csv";
                oXmlImportSet.ImportFile = Regex.Replace(oXmlImportSet.ImportFile, "." + sExtensionToReplace, ".JSON", RegexOptions.IgnoreCase);
                oXmlImportSet.Name = Regex.Replace(oXmlImportSet.Name, sExtensionToReplace, "JSON", RegexOptions.IgnoreCase);
                oXmlImportSet.Entries[0].Name = Regex.Replace(oXmlImportSet.Entries[0].Name, sExtensionToReplace, "JSON", RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// Runs only when JSON output is requested and the fetch type is not Report. It replaces
        /// the temporary scheme's items with a new XML import set that wraps the plain entry. The
        /// set's ImportFile takes the entry's ImportTable, and the entry's ImportTable becomes the
        /// entry item name. CreateFetchedScheme then finds one item and takes its import-set
        /// branch.
        /// </summary>
        private void ConvertFromEntry(ref ADIF_ImportScheme anImportScheme, ADIF_ImportEntry aDataEntry, ServiceNowSchemeInfo oSNOWInfo)
        {
            bool bWriteToJson = oSNOWInfo.CreateEntryAsJson;
            if (!bWriteToJson)
            {
                return;
            }

            if (oSNOWInfo.FetchType == ServiceNowFetchType.Report)
            {
                return;
            }

            anImportScheme.Items.Clear();
            ADIF_XmlImportSet oJsonImportSet = new ADIF_XmlImportSet(anImportScheme);
            // The entry's name is used only when the new set has none after construction.
            if (string.IsNullOrWhiteSpace(oJsonImportSet.Name))
            {
                oJsonImportSet.Name = aDataEntry.Name;
            }

            oJsonImportSet.ImportFile = aDataEntry.ImportTable;
            aDataEntry.ImportTable = oSNOWInfo.EntryItemName;
            oJsonImportSet.Entries.Add(aDataEntry);
            anImportScheme.Items.Add(oJsonImportSet);
        }

        #endregion GetControlData - Update Bottom portion of Assistant

        #endregion Methods
    }
}
