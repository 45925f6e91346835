/*
 * Lets a user set which columns of one Apptio table or report component are taken, under what
 * database names and types, and how its data is fetched. OnEnterView reads the database
 * connection, the element's saved settings and a connector from the activator globals. The
 * presentation-data handler then asks that connector for the column list and fills a grid, merging
 * each column with any saved settings. The combo and checkbox handlers keep the fetch controls
 * consistent, and OnExitView validates the choices and stores a new ApptioElement in the globals.
 * The enums at the end describe fetch modes, read sections and date kinds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using PrideRen;
using AlfaCore;
using System.IO;
using ITPlanSolution;
using Briritor.Extensions.Apptio;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Apptio
{
    [AlfaClass("EditorHandler")]
    public class ApptioImportEntry_UIHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Database connection taken from the globals in OnEnterView; it is passed on in every
        /// connector request and copied to the result in OnExitView.
        /// </summary>
        AlfaReference _anSelDBCon;
        /// <summary>
        /// Only one of the two connectors is assigned, depending on whether the element is a
        /// report, and code that needs a connector checks which one is non-null.
        /// </summary>
        ApptioTableConnector _anApptioTableCon;
        ApptioReportConnector _anApptioReportCon;
        /// <summary>
        /// The column grid handed to the view; OnExitView and ValidateDBColName read the user's
        /// edits back from these same rows.
        /// </summary>
        AlfaDataSet _andsTableStruct = null;
        /// <summary>
        /// Single-entry list holding only the translated "None" date kind, used for columns that
        /// are not dates.
        /// </summary>
        AlfaDataSet _andsDateTypeNone = null;
        /// <summary>
        /// Two-entry list of Gregorian and Fiscal, in that order; the index fallback in
        /// GetTableColumnDetails depends on this order.
        /// </summary>
        AlfaDataSet _andsDateType = null;
        /// <summary>
        /// Value types offered in each column's type drop-down; OnEnterView fills it with String,
        /// Date, Integer and Real.
        /// </summary>
        AlfaStrArray anAlfaTypeArray = new AlfaStrArray();
        #region Control Names

        readonly string ctrlName_chkFetchOnlyForUpdatedTimePeriod = "chkFetchOnlyForUpdatedTimePeriod";
        readonly string ctrlName_chkFetchOnlyChangedData = "chkFetchOnlyChangedData";

        readonly string ctrlName_cmbRecordProcessing = "cmbRecordProcessing";
        #endregion

        #region columns Names
        readonly AlfaStrValue anColName_ColumnName = new AlfaStrValue("ColumnName", "Apptio Column Name".Tr());
        readonly AlfaStrValue anColName_ColumnDBColName = new AlfaStrValue("DB ColumnName", "DB Column Name".Tr());
        readonly AlfaStrValue anColName_ColumnType = new AlfaStrValue("ColumnType", "Column Type".Tr());
        readonly AlfaStrValue anColName_ColumnInclude = new AlfaStrValue("ColumnInclude", "Include Column".Tr());
        readonly AlfaStrValue anColName_ColumnDateType = new AlfaStrValue("ColDateType", "Date Type".Tr());

        /// <summary>
        /// Grid column indexes stay -1 until GetTableColumnDetails adds the columns, so
        /// UpdateDateType and OnExitView depend on that method having run first.
        /// </summary>
        int iColIdx_ColName = -1;
        int iColIdx_ColType = -1;
        int iColIdx_ColInclude = -1;
        int iColIdx_ColDateType = -1;
        int iColIdx_ColDBName = -1;
        #endregion
        /// <summary>
        /// Row count reported for the element; it stays -1 until the columns are read and is
        /// compared against the warning threshold in GetSelectedFetchType.
        /// </summary>
        int _iTableRowCount = -1;
        /// <summary>
        /// Saved settings of the element being edited. They seed the checkboxes, fetch type and
        /// per-column defaults, and they supply the name, path and id copied into the result.
        /// </summary>
        ApptioElement _anApptioTableCurrentInfo = null;
        private readonly AlfaStrValue _anFetchTypeFetchUniqueDataBucket = new AlfaStrValue("FetchUniqueDataBucket", "Unique Data from all time periods".Tr());
        private readonly AlfaStrValue _anFetchTypeFetchAllBucket = new AlfaStrValue("FetchAllBucket", "Data from all time periods".Tr());
        private readonly AlfaStrValue _anFetchTypeFetchCurrentBucket = new AlfaStrValue("FetchCurrentBucket", "Data from current time period".Tr());

        private readonly string _ctrlName_prtTableEntries = "prtTableEntries";
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(PrideRen.IAlfaView aView)
        {
           
            // Both values are cast directly from the globals, so the opener of this view must have
            // stored them under these keys.
            _anSelDBCon = (AlfaReference)aView.Activator.Globals[ApptioConstants.glob_ApptioDBConnection];
            _anApptioTableCurrentInfo = (ApptioElement)aView.Activator.Globals[ApptioConstants.glob_ApptioCurTableInfo];
            _andsTableStruct = new AlfaDataSet();
            // The order of this list sets the order of the choices in each column's type
            // drop-down.
            anAlfaTypeArray = new AlfaStrArray
            {
                AlfaValueType.String.GetEnumName(),
                AlfaValueType.Date.GetEnumName(),
                AlfaValueType.Integer.GetEnumName(),
                AlfaValueType.Real.GetEnumName()
            };
            // A null element makes the caption just " details" because of the null-conditional
            // access.
            aView.FindControl(_ctrlName_prtTableEntries).Caption = _anApptioTableCurrentInfo?.Name + " " + "details".Tr();
            var anDTNone=new AlfaStrArray() { ApptioConstants.ApptioDataType_None.TranslatedDatum.ToString()};
            _andsDateTypeNone = Cntx.CreateStringDataSet(anDTNone, false, false, false);
            // The None list is fully selected so that non-date rows always show it as chosen.
            _andsDateTypeNone.SelectAll(true);
            var anDTdata=new AlfaStrArray() { ApptioConstants.ApptioDataType_Gregorican.TranslatedDatum.ToString(),
                                           ApptioConstants.ApptioDataType_Fiscal.TranslatedDatum.ToString()};
            _andsDateType = Cntx.CreateStringDataSet(anDTdata, false, false, false);
            // Selecting row 0 makes Gregorian the default choice for date columns.
            _andsDateType.SelectCell(0, 0, true);
            
            if(_anApptioTableCurrentInfo != null)
            {
                aView.SetControlValue(ctrlName_chkFetchOnlyForUpdatedTimePeriod, _anApptioTableCurrentInfo.FetchOnlyForUpdatedTimePeriod.ToString());
                aView.SetControlValue(ctrlName_chkFetchOnlyChangedData, _anApptioTableCurrentInfo.FetchOnlyOnDataChange.ToString());
            }
            // The same global key holds either connector type; when the element is null, control
            // falls to the else branch and a report connector is expected.
            if(_anApptioTableCurrentInfo != null && !_anApptioTableCurrentInfo.IsReport)
            {
                _anApptioTableCon = (ApptioTableConnector)aView.Activator.Globals[ApptioConstants.glob_ApptioConnector];
            }
            else
            {
                _anApptioReportCon = (ApptioReportConnector)aView.Activator.Globals[ApptioConstants.glob_ApptioConnector];
            }
        }

        /// <summary>
        /// Builds the column grid. It stops with a message when the element is missing, when a
        /// table has version data, when the connector reports an error, or when no columns come
        /// back. Otherwise it adds one row per returned column and assigns the grid to the
        /// presentation object.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void GetTableColumnDetails(AlfaPresentationDataSet anObject)
        {
            if(_anApptioTableCurrentInfo == null || string.IsNullOrWhiteSpace(_anApptioTableCurrentInfo.Name))
            {
                ShowProcessingMessage(ApptioCommon._processingMessageCtrlName, ApptioCommon.msgInfo_CannotReadTableDetails.Tr(), anObject.View, MessageType.Error);
                return;
            }
            // VersionedTable is only called for tables, because it uses the table connector; a
            // versioned table is refused with an on-screen error and a log entry.
            if(!_anApptioTableCurrentInfo.IsReport && VersionedTable())
            {
                string msg = string.Format(ApptioCommon.msgTableVersionInfoReadInfo.Tr(), _anApptioTableCurrentInfo.Name);
                ShowProcessingMessage(ApptioCommon._processingMessageCtrlName, msg, anObject.View, MessageType.Error);
                FileHelper.WriteToLogHelper(msg, LogSubjects.REST, LogHelperType.Info);
                return;
            }
            var apptioTableRequestParam = new ApptioElementProcessingParams()
            {
                SelDbConRef = _anSelDBCon,
                ElementName = _anApptioTableCurrentInfo.Name,
                ReadSection = ApptioElementReadSet.Columns,
                sViewPath = _anApptioTableCurrentInfo.Path,
                ComponentID = _anApptioTableCurrentInfo.Id
            };
            // Reads only the column section of the element: tables go through the table connector,
            // and report components through the report connector using their path and id.
            ApptioElementDetails apptioTablesResponse = !_anApptioTableCurrentInfo.IsReport ? _anApptioTableCon.GetTableColumns(apptioTableRequestParam) :
                _anApptioReportCon.GetReportComponentColumns(apptioTableRequestParam);
            
            if (!string.IsNullOrWhiteSpace(apptioTablesResponse.ErrorResponse))
            {
                ShowProcessingMessage(ApptioCommon._processingMessageCtrlName, ApptioCommon.msgInfo_CannotReadTableDetails.Tr(), anObject.View, MessageType.Error);
                return;
            }
            if(apptioTablesResponse.ApptioTables[0].TableColumns.Count <= 0)
            {
                ShowProcessingMessage(ApptioCommon._processingMessageCtrlName, ApptioCommon.msgNoTableDetailsFoundInfo.Tr(), anObject.View, MessageType.Info);
                return;
            }

            // The row count is kept for the large-table warning shown when the unique-data fetch
            // mode is chosen.
            _iTableRowCount = apptioTablesResponse.ApptioTables[0].iRowCount;
            _andsTableStruct.AddColumn(anColName_ColumnName.Datum, AlfaValueType.String, false);
            _andsTableStruct.AddColumn(anColName_ColumnDBColName.Datum, AlfaValueType.String, false);
            _andsTableStruct.AddColumn(anColName_ColumnType.Datum, AlfaValueType.String, false);
            _andsTableStruct.AddColumn(anColName_ColumnInclude.Datum, AlfaValueType.Boolean, false);
            _andsTableStruct.AddColumn(anColName_ColumnDateType.Datum, AlfaValueType.String, false);
            // The indexes are looked up after the columns are added rather than assumed from
            // insertion order.
            iColIdx_ColName = _andsTableStruct.GetColIndex(anColName_ColumnName.Datum);
            iColIdx_ColDBName = _andsTableStruct.GetColIndex(anColName_ColumnDBColName.Datum);
            iColIdx_ColType = _andsTableStruct.GetColIndex(anColName_ColumnType.Datum);
            iColIdx_ColInclude = _andsTableStruct.GetColIndex(anColName_ColumnInclude.Datum);
            iColIdx_ColDateType = _andsTableStruct.GetColIndex(anColName_ColumnDateType.Datum);
            _andsTableStruct.Info = new AlfaDataSetInfo();
            // Widths are 50 for the two name columns and 30 for type, include and date type.
            _andsTableStruct.Info.CreateColInfo(anColName_ColumnName.TranslatedDatum.ToString(), iColIdx_ColName, 50);
            _andsTableStruct.Info.CreateColInfo(anColName_ColumnDBColName.TranslatedDatum.ToString(), iColIdx_ColDBName, 50);
            _andsTableStruct.Info.CreateColInfo(anColName_ColumnType.TranslatedDatum.ToString(), iColIdx_ColType, 30);
            _andsTableStruct.Info.CreateColInfo(anColName_ColumnInclude.TranslatedDatum.ToString(), iColIdx_ColInclude, 30);
            _andsTableStruct.Info.CreateColInfo(anColName_ColumnDateType.TranslatedDatum.ToString(), iColIdx_ColDateType, 30);
            var anColTypes = Cntx.CreateStringDataSet(anAlfaTypeArray, true, false, false);

            // This Hashtable is created fresh for each call and shared by every NormalizeNameForDB
            // call in the loop below.
            Hashtable aColName = new Hashtable();
            // The prefix comes from whichever connector was assigned in OnEnterView.
            var sConfigPrefix = _anApptioTableCon != null ? _anApptioTableCon.ConfigPrefix() : _anApptioReportCon.ConfigPrefix();
            apptioTablesResponse.ApptioTables[0].TableColumns.ForEach(item =>
            {
                AlfaDataSetRow anRow=_andsTableStruct.AddEmptyRow();
                anRow.Values[iColIdx_ColName].Set(item.sColName);
                // The four special column names are matched ignoring case. For these rows the type
                // list is not offered, no prefix is added to the DB name, and the DB name, date
                // type and include cells are read-only.
                var ignoreEdit = string.Equals(item.sColName, "xDataDate_From", StringComparison.OrdinalIgnoreCase) || string.Equals(item.sColName, "xDataDate_To", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(item.sColName, "xColumn_Date", StringComparison.OrdinalIgnoreCase) || string.Equals(item.sColName, "xColumn_Value", StringComparison.OrdinalIgnoreCase);
                if (!ignoreEdit)
                {
                    anRow.CreateCellInfo(iColIdx_ColType, anColTypes).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                    anRow.CreateCellInfo(iColIdx_ColType, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                }
                var existingDetails = GetExistingDetails(item.sColName);
                // The type is chosen in a fixed order: a saved type wins, then Apptio's default,
                // otherwise None. For example, a saved Date with an Apptio default of String gives
                // Date.
                ADIF_DataType dfColType = ADIF_DataType.None;
                if (existingDetails.eDefaultColType != ADIF_DataType.None)
                {
                    dfColType = existingDetails.eDefaultColType;
                }
                else if (item.eDefaultColType != ADIF_DataType.None)
                {
                    dfColType = item.eDefaultColType;
                }
                if (dfColType != ADIF_DataType.None)
                {
                    // The type is set on the row only when its name appears in the drop-down list;
                    // a type outside String, Date, Integer and Real leaves the cell empty.
                    var apColType = anColTypes.FindRowIndexByValue("Name", dfColType.GetEnumName());
                    if (apColType != -1)
                    {
                        anColTypes.Select(apColType, true);
                        anRow.Values[iColIdx_ColType].Set(dfColType.GetEnumName());
                    }
                }
                
                var DBColName = string.Empty;
                // A column with saved settings keeps its saved DB name unchanged, so names the
                // user edited earlier survive a reload.
                if(existingDetails.eDefaultColType != ADIF_DataType.None)
                {
                    DBColName = existingDetails.BriritorColumnName;
                }
                else
                {
                    var prefix = !ignoreEdit ? sConfigPrefix: string.Empty;
                    DBColName = CommonUtils.NormalizeNameForDB(item.sColName, prefix, aColName);
                }
                anRow.Values[iColIdx_ColDBName].Set(DBColName);
                anRow.CreateCellInfo(iColIdx_ColDBName, ignoreEdit).ReadOnly = ignoreEdit;

                ApptioDateFieldType fieldDateType = ApptioDateFieldType.None;
               // Date and DateTime rows get the Gregorian/Fiscal list and default to Gregorian
               // unless a saved kind exists. Other editable rows get the None-only list, and
               // special rows get no list.
               if(dfColType == ADIF_DataType.Date || dfColType == ADIF_DataType.DateTime)
                {
                    anRow.CreateCellInfo(iColIdx_ColDateType, _andsDateType);
                    fieldDateType = existingDetails.ApptioDateType == ApptioDateFieldType.None ? ApptioDateFieldType.Gregorian : 
                                    existingDetails.ApptioDateType;
                }
                else if (!ignoreEdit)
                {
                    anRow.CreateCellInfo(iColIdx_ColDateType, _andsDateTypeNone);
                }
                anRow.CreateCellInfo(iColIdx_ColDateType, ignoreEdit).ReadOnly = ignoreEdit;
                
                // This looks up the date kind in the date-type list matching the row, and falls
                // back to the kind's position in that list when it is not found.
                var anDateTypes = fieldDateType == ApptioDateFieldType.None ? _andsDateTypeNone : _andsDateType;
                var iDateTypeRowIdx = anDateTypes.FindRowIndexByValue("Name", fieldDateType.GetEnumName());
                if (iDateTypeRowIdx == -1)
                {
                    iDateTypeRowIdx = fieldDateType == ApptioDateFieldType.Fiscal ? 1 : 0;
                }
                anDateTypes.Select(iDateTypeRowIdx, true);
                // The cell receives the enum name of the chosen kind, for example "Gregorian", and
                // not the translated text shown in the list.
                anRow.Values[iColIdx_ColDateType].Set(fieldDateType.GetEnumName());
                // New columns are included by default; columns with saved settings keep their
                // saved include flag.
                var bColInclude = existingDetails.eDefaultColType == ADIF_DataType.None || existingDetails.bColInclude;
                anRow.Values[iColIdx_ColInclude].Set(bColInclude);
                anRow.CreateCellInfo(iColIdx_ColInclude, ignoreEdit).ReadOnly = ignoreEdit;
            });
            anObject.DataSet = _andsTableStruct;
        }

        /// <summary>
        /// Runs when a value in the master grid changes. It resets the date-type choices of the
        /// edited row to match its current column type and returns the update in anInfo.Tag for the
        /// framework to apply.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public void UpdateDateType(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            var apoDs = anObject as AlfaPresentationDataSet;
            if(apoDs == null)
            {
                return;
            }
            var adsuiTypeUpdate = new AlfaDataSetUpdateInfo(apoDs.DataSet);
            // A type cell that cannot be read as an ADIF_DataType counts as String, which gives
            // that row the None-only date list.
            var eColType = _andsTableStruct.Rows[anInfo.Row].GetEnum(iColIdx_ColType, ADIF_DataType.String);
            if(eColType != ADIF_DataType.Date)
            {
                adsuiTypeUpdate.AddCellRangeUpdate(anInfo.Row, iColIdx_ColDateType, _andsDateTypeNone);
            }
            else
            {
                adsuiTypeUpdate.AddCellRangeUpdate(anInfo.Row, iColIdx_ColDateType, _andsDateType);
            }
           
            anInfo.Tag = adsuiTypeUpdate;
        }

        /// <summary>
        /// Fills the fetch-mode combo with every fetch type except None, preselects the saved mode
        /// if there is one, and then applies that mode's checkbox rules.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetFetchMethods(IAlfaView aView, IAlfaControl aCtrl)
        {
            var anDs = new AlfaDataSet(anColName_ColumnName.Datum);
            var selColType = ApptioElementDataFetchType.None;
            if (_anApptioTableCurrentInfo != null && _anApptioTableCurrentInfo.FetchType != ApptioElementDataFetchType.None)
            {
                selColType = _anApptioTableCurrentInfo.FetchType;

            }
            int selectedRow = -1;
            int rowCount = -1;
            // Enum.GetValues lists values in ascending numeric order. For a table, the rows are
            // All (0), Unique (1) and Current (2). For a report, Unique is left out, so Current
            // becomes row 1.
            foreach (ApptioElementDataFetchType eFetch in Enum.GetValues(typeof(ApptioElementDataFetchType)))
            {
                if (eFetch != ApptioElementDataFetchType.None)
                {
                    // The unique-data mode is offered only for tables.
                    if(!_anApptioTableCurrentInfo.IsReport || eFetch != ApptioElementDataFetchType.FetchUniqueDataBucket)
                    {
                        AlfaDataSetRow newRow = anDs.AddEmptyRow();
                        rowCount++;
                        string colDisplayText = string.Empty;
                        if (selColType == eFetch)
                        {
                            selectedRow = rowCount;
                        }
                        switch (eFetch)
                        {
                            case ApptioElementDataFetchType.FetchAllBucket:
                                colDisplayText = _anFetchTypeFetchAllBucket.TranslatedDatum.ToString();
                                break;
                            case ApptioElementDataFetchType.FetchCurrentBucket:
                                colDisplayText = _anFetchTypeFetchCurrentBucket.TranslatedDatum.ToString();
                                break;
                            case ApptioElementDataFetchType.FetchUniqueDataBucket:
                                colDisplayText = _anFetchTypeFetchUniqueDataBucket.TranslatedDatum.ToString();
                                break;
                            default:
                                colDisplayText = "None";
                                break;

                        }
                        // Each row stores the enum value itself, while the user sees the
                        // translated description.
                        newRow[0].Set((object)eFetch).TranslatedDatum = colDisplayText;
                    }
                    
                }
            }
            if (selectedRow != -1)
            {
                anDs.Select(selectedRow, true);
            }
            aCtrl.DataSet = anDs;
            if (selectedRow != -1)
            {
                // Called directly here so the checkboxes match the preselected mode when the view
                // first opens.
                GetSelectedFetchType(aView, aCtrl);
            }
        }

        /// <summary>
        /// Enables or disables the two checkboxes to suit the chosen fetch mode, then refreshes the
        /// message line. It returns without changes when the combo holds no parsable mode.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void GetSelectedFetchType(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (!Enum.TryParse(aView.GetControlValue(ctrlName_cmbRecordProcessing, false), out ApptioElementDataFetchType eSelRecordProcessing))
            {
                return;
            }
            var chkFetchOnlyForUpdatedTimePeriod = aView.FindControl(ctrlName_chkFetchOnlyForUpdatedTimePeriod);
            var chkFetchOnlyChangedData = aView.FindControl(ctrlName_chkFetchOnlyChangedData);
            switch (eSelRecordProcessing)
            {
                case ApptioElementDataFetchType.FetchAllBucket:
                    chkFetchOnlyChangedData.Enabled = true;
                    chkFetchOnlyForUpdatedTimePeriod.Enabled = true;
                    break;
                case ApptioElementDataFetchType.FetchCurrentBucket:
                // For the current and unique modes, the updated-period checkbox is disabled and
                // its value is cleared.
                case ApptioElementDataFetchType.FetchUniqueDataBucket:
                    chkFetchOnlyChangedData.Enabled = true;
                    chkFetchOnlyForUpdatedTimePeriod.Enabled = false;chkFetchOnlyForUpdatedTimePeriod.Data = bool.FalseString;
                    break;
            }
            // Clearing the message first removes a warning left over from an earlier selection.
            ShowProcessingMessage(ApptioCommon._processingMessageCtrlName, string.Empty, aView);
            // The warning appears only when both conditions hold: at least 25000 rows and the
            // unique-data mode.
            if (_iTableRowCount >= 25000 && eSelRecordProcessing == ApptioElementDataFetchType.FetchUniqueDataBucket)
            {
                ShowProcessingMessage(ApptioCommon._processingMessageCtrlName, ApptioCommon.msgTableRowsExceedMaxLimit.Tr(), aView, MessageType.Warning);
            }
        }

        /// <summary>
        /// Builds a new element from the view's controls and grid rows. It sets an error state on
        /// the view when no fetch mode is chosen or when a DB name fails validation. Otherwise it
        /// stores the result in the globals under glob_ApptioCurrentTableInfo.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            var apptioTableInfo = new ApptioElement()
            {
                Name = _anApptioTableCurrentInfo.Name,
                TableColumns = new List<ApptioColumnInfo>()
            };
           
            // Checkbox values are applied only when they parse as booleans; otherwise the new
            // element keeps its defaults.
            if (bool.TryParse(aView.GetControlValue(ctrlName_chkFetchOnlyChangedData, true), out bool bFetchOnlyOnDataChange))
            {
                apptioTableInfo.FetchOnlyOnDataChange = bFetchOnlyOnDataChange;
            }
            if (bool.TryParse(aView.GetControlValue(ctrlName_chkFetchOnlyForUpdatedTimePeriod, true), out bool bFetchOnlyForUpdatedTimePeriod))
            {
                apptioTableInfo.FetchOnlyForUpdatedTimePeriod = bFetchOnlyForUpdatedTimePeriod;
            }
            if (Enum.TryParse(aView.GetControlValue(ctrlName_cmbRecordProcessing, false), out ApptioElementDataFetchType eSelRecordProcessing))
            {
                apptioTableInfo.FetchType = eSelRecordProcessing;
            }
            if(apptioTableInfo.FetchType == ApptioElementDataFetchType.None)
            {
                bRes = false;
                var errorMsg = string.Format(ApptioCommon.msgErr_SelectMandatoryField.Tr(), aView.FindControl(ctrlName_cmbRecordProcessing).Caption);
                aView.ErrorState.SetError(errorMsg);
                aView.ErrorState.Error = AppError.Error;
                return;
            }
            if(!ValidateDBColName(out string validationMsg))
            {
                bRes = false;
                aView.ErrorState.SetError(validationMsg);
                aView.ErrorState.Error = AppError.Error;
                return;
            }
            int rowCount = -1;
            // Every grid row becomes one column entry, including rows the user excluded, and the
            // include flag is stored with each entry.
            foreach (AlfaDataSetRow apApRow in _andsTableStruct.Rows)
            {
                rowCount++;
                ApptioColumnInfo appColInfo = new ApptioColumnInfo()
                {
                    sColName = apApRow.GetString(iColIdx_ColName, true),
                    bColInclude = apApRow.GetBool(iColIdx_ColInclude),
                    eColType = apApRow.GetEnum(iColIdx_ColType, ADIF_DataType.String),
                    ColSize = 256,
                    ApptioResponsePath = string.Format("table.data[{0}][{1}]", "*", rowCount),
                    ApptioDateType = apApRow.GetEnum(iColIdx_ColDateType, ApptioDateFieldType.None),
                    BriritorColumnName = apApRow.GetString(iColIdx_ColDBName, true)
                };

                if (string.Equals(appColInfo.sColName, "xDataDate_From", StringComparison.OrdinalIgnoreCase))
                {
                    appColInfo.ApptioResponsePath = "xDataDate_From";
                }

                if (string.Equals(appColInfo.sColName, "xDataDate_To", StringComparison.OrdinalIgnoreCase))
                {
                    appColInfo.ApptioResponsePath = "xDataDate_To";
                }
                // Either of these special columns marks the whole element as date-bucketised.
                if (string.Equals(appColInfo.sColName, "xColumn_Date", StringComparison.OrdinalIgnoreCase) || 
                    string.Equals(appColInfo.sColName, "xColumn_Value", StringComparison.OrdinalIgnoreCase))
                {
                    apptioTableInfo.DateBucketised = true;
                }
                apptioTableInfo.TableColumns.Add(appColInfo);
            }
            // These fields are carried over from the settings loaded in OnEnterView.
            apptioTableInfo.IsReport = _anApptioTableCurrentInfo.IsReport;
            apptioTableInfo.Path = _anApptioTableCurrentInfo.Path;
            apptioTableInfo.Id = _anApptioTableCurrentInfo.Id;
            apptioTableInfo.dbConRef = _anSelDBCon;
            aView.Activator.Globals[ApptioConstants.glob_ApptioCurrentTableInfo] = apptioTableInfo;
            
        }

        /// <summary>
        /// Checks every DB name in the grid with CommonUtils.ValidateDBColName and reports all
        /// failures in one message. For example, two failing names A and B give "A,B" in the
        /// message.
        /// </summary>
        private bool ValidateDBColName(out string sValidationMsg)
        {
            sValidationMsg = string.Empty;
            List<string> anInvalidColNames = new List<string>();
            foreach (AlfaDataSetRow apApRow in _andsTableStruct.Rows)
            {
                string colName = apApRow.GetString(iColIdx_ColDBName, true);
                if (!CommonUtils.ValidateDBColName(colName))
                {
                    anInvalidColNames.Add(colName);
                }
            }
            if(anInvalidColNames.Count > 0)
            {
                sValidationMsg = string.Format(ApptioCommon.msgErr_InvalidDBColNames.Tr(), string.Join(",", anInvalidColNames));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the saved settings for a column, matched by name ignoring case. The saved type
        /// is placed in eDefaultColType, so None there tells the caller that no saved entry exists.
        /// If several entries match, the last one wins.
        /// </summary>
        private ApptioColumnInfo GetExistingDetails(string sColName)
        {
            // These defaults are returned when nothing matches: included, with no type.
            ApptioColumnInfo anColInfo = new ApptioColumnInfo()
            {
                bColInclude = true,
                eDefaultColType = ADIF_DataType.None
            };
            if(_anApptioTableCurrentInfo == null)
            {
                return anColInfo;
            }
            _anApptioTableCurrentInfo.TableColumns.ForEach(item =>
            {
                if (!string.Equals(item.sColName, sColName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                anColInfo = new ApptioColumnInfo()
                {
                    bColInclude = item.bColInclude,
                    eDefaultColType = item.eColType,
                    ApptioDateType = item.ApptioDateType,
                    BriritorColumnName = item.BriritorColumnName
                };
            });
            return anColInfo;
        }

        /// <summary>
        /// Reports whether the table has versioned periods for the project's default time period.
        /// Failing to read the project settings or the version detail is logged and counts as not
        /// versioned, so reading the columns continues.
        /// </summary>
        private bool VersionedTable()
        {
            var projectSettings = _anApptioTableCon.GetProjectSettings(_anSelDBCon, out string errorMsg);
            if(projectSettings == null || !string.IsNullOrWhiteSpace(errorMsg))
            {
                FileHelper.WriteToLogHelper(errorMsg, LogSubjects.REST, LogHelperType.Info);
                return false;
            }
            var apptioTableRequestParam = new ApptioElementProcessingParams()
            {
                SelDbConRef = _anSelDBCon,
                ElementName = _anApptioTableCurrentInfo.Name,
                SReadPeriod = projectSettings.DefaultTimePeriod,
                ReadSection = ApptioElementReadSet.VersionInfo,
                lstTimePeriods = projectSettings.AvailableTimePeriods
            };
            var tableVersionDetail = _anApptioTableCon.GetTableVersionDetail(apptioTableRequestParam);
            if (!string.IsNullOrWhiteSpace(tableVersionDetail.ErrorResponse))
            {
                FileHelper.WriteToLogHelper($"{ApptioCommon.msgTableVersionInfoReadError.Tr()} - {apptioTableRequestParam.ElementName} - {tableVersionDetail.ErrorResponse}", LogSubjects.REST, LogHelperType.Info);
                return false;
            }
            // Any versioned period at all makes the table count as versioned.
            if(tableVersionDetail.LstVersionedPeriod.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    public enum EntryStatus
    {
        None,
        Saved,
        New,
        Edited,
        Delete
    }

    /// <summary>
    /// The explicit values set the order in which OnGetFetchMethods lists the modes, because it
    /// enumerates them by numeric value; None is never listed.
    /// </summary>
    public enum ApptioElementDataFetchType
    {
        None = 0,
        FetchAllBucket = 1,
        FetchUniqueDataBucket = 2,
        FetchCurrentBucket = 3
    }

    /// <summary>
    /// Apptio Element Read Set selection
    /// </summary>
    public enum ApptioElementReadSet
    {
        None,
        /// <summary>
        /// GetTableColumnDetails requests Columns, and VersionedTable requests VersionInfo.
        /// </summary>
        Columns,
        MetaInfo,
        TableData,
        VersionInfo,
        ReportComponents
    }
    public enum ApptioLoginType
    {
        apikeylogin,
        nonurllogin
    }

    public enum ApptioEnvironmentType
    {
        //stg = Staging
        stg,
        //prd = Production
        prd
    }

    /**
    <summary>
    Apptio Date Format
    ApptioDateFieldType
    </summary>
    */
    public enum ApptioDateFieldType
    {
        /// <summary>
        /// None marks non-date columns; Gregorian is the default given to date columns without a
        /// saved kind.
        /// </summary>
        None,
        Gregorian,
        /// <summary>
        /// Fiscal falls back to index 1 and any other kind to index 0, matching the order of the
        /// Gregorian/Fiscal list built in OnEnterView.
        /// </summary>
        Fiscal
    }
    public enum ApptioDataFetchType
    {
        Table,
        Report
    }
}
