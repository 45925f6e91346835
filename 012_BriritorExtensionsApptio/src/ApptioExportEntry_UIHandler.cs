using AlfaCore;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;
using PrideRen;
using QuanoLix;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.APIIntegration;

namespace Briritor.Extensions.Apptio
{
    [AlfaClass("EditorHandler")]
    public class ApptioExportEntry_UIHandler : ArtifactEditorHandler
    {
        #region Variables
        private AlfaReportArray? _oAnAlfaReportArray = null;
        private AlfaReference? _anSelDBCon = null;
        private ApptioTableConnector? _anApptioTableCon = null;
        private AlfaDataSet? _andsTableStruct = null;
        private AlfaDataSet? _andsDateTypeNone = null;
        private AlfaDataSet? _andsDateType = null;
        private ApptioElement? _anApptioTableCurrentInfo = null;

        private AlfaReport? _selAlfaReport = null;
        private AlfaStrArray anAlfaTypeArray = new AlfaStrArray();

        //Control names
        private string _ctrlName_cmbSelectReport = "cmbSelectReport";
        private string _ctrlName_prtTableEntries = "prtEntryDetails";
        private string _ctrlName_edtTableName = "edtApptioTableName";
        private string _ctrlName_cmboNetChangeReportParam = "cmboNetChangeReportParam";
        //Table details column names
        private string _TableColName_String = "String";
        private AlfaStrValue anColName_ColumnNameApptio = new AlfaStrValue("ColumnNameTable", ExtensionsTr.Tr("Apptio Column Name"));
        private AlfaStrValue anColName_ColumnNameBriritor = new AlfaStrValue("ColumnNameReport", ExtensionsTr.Tr("Selected Report Column Name"));

        //Variables
        private string _sEditorCaption = ExtensionsTr.Tr("New table ");
        private bool _bCreateNewTable = false;
        private int _iColIdxColNameTable = -1;
        private int _iColIdxColNameReport = -1;

        #endregion

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Read the reports that are currently available
            ReadAlfaCurrentActiveReports(aView);
            //Get the apptio table to create from the globals
            string sApptioTableToCreate = aView.Activator.Globals[ApptioConstants.glob_ApptioTableToCreate].ToString();
            //Check if the DB connection is set
            _anSelDBCon = (AlfaReference?)aView.Activator.Globals[ApptioConstants.glob_ApptioDBConnection];
            // Without a database connection the view stops here, so the connector, earlier setup
            // and datasets stay unset and later handlers may reach null fields.
            if (AlfaReference.IsNullOrEmpty(_anSelDBCon))
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(ApptioCommon.msgReadEntryInfoError), aView, MessageType.Error);
                return;
            }
            //Get the connector
            _anApptioTableCon = (ApptioTableConnector?)aView.Activator.Globals[ApptioConstants.glob_ApptioConnector];

            //Check if the apptio table was setup previuosly
            object anObj = aView.Activator.Globals[ApptioConstants.glob_ApptioCurTableInfo];
            // Only an exact ApptioElement is taken. A subclass or any other type is ignored, as if
            // no earlier setup existed.
            if (anObj != null && anObj.GetType() == typeof(ApptioElement))
            {
                _anApptioTableCurrentInfo = (ApptioElement?)anObj;
            }
            //Get the saved reference for Report selection, if any
            anObj = aView.Activator.Globals[ApptioConstants.glob_BriritorReport];
            if (anObj != null && anObj.GetType() == typeof(AlfaReport))
            {
                _selAlfaReport = (AlfaReport?)anObj;
            }

            //Create the table structure including columns
            _andsTableStruct = new AlfaDataSet();
            // Create a dataset for Apptio Types 
            this.anAlfaTypeArray = new AlfaStrArray()
            {
                AlfaValueType.String.GetEnumName(),
                AlfaValueType.StringArray.GetEnumName(),
                AlfaValueType.Real.GetEnumName(),
                AlfaValueType.Date.GetEnumName(),
                AlfaValueType.Boolean.GetEnumName(),
            };

            // Get the Apptio table column name control
            IAlfaControl anApptioColumnNameCtrl = aView.FindControl(_ctrlName_edtTableName)!;
            //Get the table details control
            IAlfaControl anTableDetailsCtrl = aView.FindControl(_ctrlName_prtTableEntries)!;
            // Without a preset table name the caption falls back to the generic new-table text,
            // but the model value is set to the empty name so validation still asks for one.
            string sTableName = !string.IsNullOrWhiteSpace(sApptioTableToCreate) ? sApptioTableToCreate : _sEditorCaption;
            anTableDetailsCtrl.Caption = sTableName + " " + ExtensionsTr.Tr(" details");
            // Set the table name in the model source
            Cntx!.ModelSource.PutValue(aView.BaseReference, _TableColName_String, sApptioTableToCreate);
            // Lock the Create new table name is plugin started by Create NEW
            // This is to prevent the user from changing the table name
            if (!String.IsNullOrWhiteSpace(sApptioTableToCreate))
            {
                // A preset name means the table already exists, so its name box is locked and the
                // flag stays false.
                anApptioColumnNameCtrl.Enabled = false;
            }
            else
            {
                _bCreateNewTable = true;
            }
            // Check if the Apptio table is already setup
            if (_anApptioTableCurrentInfo != null)
            {
                // A setup saved earlier takes priority over whether a table name was passed in for
                // the new or existing table choice.
                _bCreateNewTable = _anApptioTableCurrentInfo.bCreateNewTable;
            }

            // Create a dataset for the Date Bucket
            AlfaStrArray sTypeNone = new AlfaStrArray() { ApptioConstants.ApptioDataType_None.TranslatedDatum.ToString() };
            _andsDateTypeNone = Cntx!.CreateStringDataSet(sTypeNone, false, false, false);
            _andsDateTypeNone.SelectAll(true);
            //Create a dataset for the gregorian and fiscal types
            AlfaStrArray sTypes = new AlfaStrArray() { ApptioConstants.ApptioDataType_Gregorican.TranslatedDatum.ToString(),
            ApptioConstants.ApptioDataType_Fiscal.TranslatedDatum.ToString()};
            _andsDateType = Cntx!.CreateStringDataSet(sTypes, false, false, false);
            //Select the none option
            _andsDateTypeNone.SelectCell(0, 0, true);
        }

        // Read all accessible and valid reports for the selected database connection
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaStrArray sValidReports = GetValidReports();

            AlfaDataSet anDs = Cntx!.CreateStringDataSet(sValidReports, false, false, false);
            if (_selAlfaReport != null)
            {
                // Reselects the report chosen on an earlier visit, when it still appears in the
                // list.
                anDs.Select(_selAlfaReport.Name, true);
            }

            aCtrl.DataSet = anDs;
            // The empty list is still assigned first, so the dropdown is cleared before the
            // message shows.
            if (sValidReports.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(ApptioCommon.msgReportsNotAvailable), aView, MessageType.Error);
                return;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetAvailableTimePeriods(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Any error text from the settings call stops here and leaves the control with no
            // dataset.
            ApptioProjectSettings anApptioProjectSettings = _anApptioTableCon!.GetProjectSettings(_anSelDBCon!, out string sErrorResponse);
            if (!string.IsNullOrWhiteSpace(sErrorResponse))
            {
                ShowProcessingMessage("htmProcessingMessage", sErrorResponse, aView, MessageType.Error);
                return;
            }
            AlfaDataSet anDs = Cntx!.CreateStringDataSet(anApptioProjectSettings.AvailableTimePeriods, false, false, false);
            // Reselects the period stored on an earlier visit when it is still one of those
            // offered.
            if (_anApptioTableCurrentInfo!= null && !string.IsNullOrWhiteSpace(_anApptioTableCurrentInfo.SelectedTimePeriod))
            {
                anDs.Select(_anApptioTableCurrentInfo.SelectedTimePeriod, true);
            }
            aCtrl.DataSet = anDs;
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public virtual void OnSelectReport(IAlfaView aView, IAlfaControl aCtrl)
        {
            string sSelectedReport = aCtrl.DataSet.GetSelectedValue(0);
            //Update the table name if not manuallay updated
            if (string.IsNullOrWhiteSpace(aView.FindControl(_ctrlName_edtTableName)!.Data))
            {
                Cntx!.ModelSource.PutValue(aView.BaseReference, _TableColName_String, sSelectedReport);
            }
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public virtual void OnTableNameUpdate(IAlfaView aView, IAlfaControl aCtrl)
        {
            // This is points to the 'String' value
            string sCurApptioTableName = Cntx!.ModelSource.GetStrValue(aView.BaseReference, _TableColName_String).Datum;
            // Always populate the control with the table name 
            if (string.IsNullOrWhiteSpace(aCtrl.Data))
            {
                aCtrl.Data = sCurApptioTableName;
                return;
            }
            // Compare the apptio table name against the 'string' value
            // Update when the change is detected
            if (!string.Equals(aCtrl.Data, sCurApptioTableName, StringComparison.OrdinalIgnoreCase))
            {
                Cntx!.ModelSource.PutValue(aView.BaseReference, _TableColName_String, aCtrl.Data);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void GetTableColumnDetails(AlfaPresentationDataSet anObject)
        {
            // No need to fill the table column details if the Apptio table name is not setup
            if (string.IsNullOrWhiteSpace(Cntx!.ModelSource.GetStrValue(anObject.BaseReference, _TableColName_String).Datum))
            {
                return;
            }
            // No need to fill the table column details if the Briritor report is not selected
            string sSelectedReport = anObject.View.GetControlValue(_ctrlName_cmbSelectReport, true);
            if (string.IsNullOrWhiteSpace(sSelectedReport))
            {
                return;
            }

            // The grid dataset is rebuilt on every presentation request, so a change of report or
            // table name never mixes rows from an earlier table.
            _andsTableStruct = new AlfaDataSet();

            // Load all the column names from the Apptio table
            ApptioElementDetails? anApptioTableDetails = ReadApptioTableDetails(anObject.View);
            // When the table columns cannot be read, the grid keeps its previous dataset and the
            // read already showed the message.
            if (anApptioTableDetails == null)
            {
                return;
            }

            // Create the table info
            _andsTableStruct.AddColumn(anColName_ColumnNameApptio.Datum, AlfaValueType.String, false);
            _andsTableStruct.AddColumn(anColName_ColumnNameBriritor.Datum, AlfaValueType.String, false);

            //Get the column index for the table
            _iColIdxColNameTable = _andsTableStruct.GetColIndex(anColName_ColumnNameApptio.Datum);
            _iColIdxColNameReport = _andsTableStruct.GetColIndex(anColName_ColumnNameBriritor.Datum);
            _andsTableStruct.Info = new AlfaDataSetInfo();
            // The table column name is read-only so the user can only change which report column
            // feeds it; the report column cell stays editable through its per-row dropdown.
            _andsTableStruct.Info.CreateColInfo(((object)anColName_ColumnNameApptio.TranslatedDatum).ToString()!, _iColIdxColNameTable, 50).ReadOnly = true;
            _andsTableStruct.Info.CreateColInfo(((object)anColName_ColumnNameBriritor.TranslatedDatum).ToString()!, _iColIdxColNameReport, 50);
            //Get the report column details
            var (dsColmns, dsNetChange) = GetSelectedReportDetails(sSelectedReport);
            //Fill the apptio table details to the grid
            anApptioTableDetails.ApptioTables[0].TableColumns.ForEach(item =>
            {
                // Add row entry for apptio table column
                AlfaDataSetRow anDsElementRow = _andsTableStruct.AddEmptyRow();
                //Apptio column
                string sApptioColName = item.sColName;
                anDsElementRow.Values[_iColIdxColNameTable].Set(sApptioColName);
                //Add the selected report columns in dropdown
                if (!string.Equals(sApptioColName, "xExportTimePeriod", StringComparison.OrdinalIgnoreCase))
                {
                    anDsElementRow.CreateCellInfo(_iColIdxColNameReport, dsColmns).ReadOnly = false;
                }
                else
                {
                    anDsElementRow.CreateCellInfo(_iColIdxColNameReport, dsNetChange).ReadOnly = false;
                }
                // Get the existing details, if any      
                ApptioColumnInfo existingColDetails = GetExistingDetails(item.sColName);
                // When no earlier setup exists or no column matches by name, GetExistingDetails
                // returns a default object with an empty report column name, so the cell stays
                // blank.
                if (!String.IsNullOrWhiteSpace(existingColDetails?.BriritorColumnName))
                {
                    dsColmns.Select(existingColDetails.BriritorColumnName, true);
                    anDsElementRow.Values[_iColIdxColNameReport].Set(existingColDetails.BriritorColumnName);
                }
            });
            //If the plugin is called for a new table, add the new columns to the dataset
            //to display any new column added to the dataset
            if (_bCreateNewTable)
            {
                //Add the new rows to the dataset 
                foreach (AlfaDataSetRow anDsReportColumenRow in dsColmns.Rows)
                {
                    string? sReortColumnName = anDsReportColumenRow.GetString(0, true);
                    if (!string.IsNullOrWhiteSpace(sReortColumnName))
                    {
                        AlfaDataSetRow anDsElementRow = _andsTableStruct.AddEmptyRow();
                        anDsElementRow.Values[_iColIdxColNameTable].Set(sReortColumnName);
                        anDsElementRow.Values[_iColIdxColNameReport].Set(sReortColumnName);
                    }
                }
            }
            anObject.DataSet = _andsTableStruct;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetNetChangeParams(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sSelectedReport = aView.GetControlValue(_ctrlName_cmbSelectReport, true);
                if (string.IsNullOrWhiteSpace(sSelectedReport))
                {
                    return;
                }
                // A failure reading the report ends up as a message in the catch below and does
                // not close the view.
                var (_, dsNetChange) = GetSelectedReportDetails(sSelectedReport);
                aCtrl.DataSet = dsNetChange;
            }
            catch(Exception aEx)
            {
                ShowProcessingMessage("htmProcessingMessage", String.Format(ExtensionsTr.Translate("Error occurred while reading NetChange parameters: {0}", true), aEx.GetCombinedMessageFromAllExceptions()), aView, MessageType.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            //Validate the table name
            string sErrMsg = ValidateTableName(aView);
            // The period check only runs once the table name is valid, so at most one error is
            // shown at a time.
            if (String.IsNullOrWhiteSpace(sErrMsg))
            {
                sErrMsg = ValidateDateBucketSelection();
            }

            if (!String.IsNullOrWhiteSpace(sErrMsg))
            {
                // Leaving the view is refused through the error state, because bRes is a value
                // parameter and setting it has no effect for the caller.
                bRes = false;
                aView.ErrorState.SetError(sErrMsg);
                aView.ErrorState.Error = AppError.Error;
                return;
            }
            
            //Create the ApptioElement object to be used in other sections
            string sApptioTableName = Cntx!.ModelSource.GetStrValue(aView.BaseReference, _TableColName_String).Datum;
            ApptioElement anApptioTableInfo = new ApptioElement() { Name = sApptioTableName, TableColumns = new List<ApptioColumnInfo>() };
            // Line number for columns
            int iLineNo = -1;
            //Create each column
            foreach (AlfaDataSetRow dsRow in _andsTableStruct!.Rows)
            {
                iLineNo++;
                // Briritor table information
                ApptioColumnInfo apptioColumn = new ApptioColumnInfo()
                {
                    sColName = dsRow.GetString(_iColIdxColNameTable, true),
                    bColInclude = true,                    
                    eColType = ADIF_DataType.String,
                    ColSize = 256,
                };
                // Briritor report information
                apptioColumn.BriritorColumnName = dsRow.GetString(_iColIdxColNameReport, true);
                anApptioTableInfo.TableColumns.Add(apptioColumn);
            }
            // Store the database reference
            anApptioTableInfo.dbConRef = _anSelDBCon;
            // Store the create new table flag
            anApptioTableInfo.bCreateNewTable = _bCreateNewTable;
            // Set the global for the selected Apptio Table
            aView.Activator.Globals[ApptioConstants.glob_ApptioCurrentTableInfo] = anApptioTableInfo;
           
            // Set the global for the selected report. Required to search the report in the connected table
            aView.Activator.Globals[ApptioConstants.glob_BriritorReport] = _selAlfaReport;

            // Set the global for the selected report. Required to for NetChange call
            string sSelectedReportNetChange = aView.GetControlValue(_ctrlName_cmboNetChangeReportParam, true);
            // No period parameter leaves any earlier global value in place; everything before this
            // point has already been stored.
            if (string.IsNullOrWhiteSpace(sSelectedReportNetChange))
            {
                return;
            }
            aView.Activator.Globals[ApptioConstants.glob_BriritorReportNetChange] = sSelectedReportNetChange;

        }
        #region InternalFunctions

        private void ReadAlfaCurrentActiveReports(IAlfaView aView)
        {
            //Read the resident reports from the main progrom
            _oAnAlfaReportArray = Cntx!.ModelSource.ReportManager.Reports;
            //If none found, we are running as Extension only, read the reports from the database
            if (_oAnAlfaReportArray == null || _oAnAlfaReportArray.Count <= 0)
            {
                // Reports are only read from the database when no expand manager exists; otherwise
                // an empty list stays empty and only the message below is shown.
                if (Cntx!.ModelSource.ExpandManager == null)
                {
                    Cntx!.ModelSource.ReportManager.ReadFromDatabase();
                    _oAnAlfaReportArray = Cntx!.ModelSource.ReportManager.Reports;
                }
            }
            //Show message for missing reports
            if (_oAnAlfaReportArray == null || _oAnAlfaReportArray.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(ApptioCommon.msgReportsNADisplay), aView, MessageType.Error);
            }
        }

        private AlfaStrArray GetValidReports()
        {
            //Read all valid reports for export
            AlfaStrArray sValidReports = new AlfaStrArray();
            for (int i = 0; i < _oAnAlfaReportArray!.Count; i++)
            {
                AlfaReport anReport = _oAnAlfaReportArray[i];
                // Only reports in the print use case and in the valid state can be exported;
                // reports in any other state are never listed.
                if (MMUseCaseManager.CheckReportCategory(Cntx!.ModelSource, MMUseCaseManager.UseCases.ApptioExport,
                  anReport.Category) && anReport.State == AlfaReport.States.Active)
                {
                    sValidReports.Add(anReport.Name);
                }
            }
            return sValidReports;
        }

        private ApptioElementDetails? ReadApptioTableDetails(IAlfaView aView)
        {
            // This identifies the table selected for the movement
            string sApptioTableName = Cntx!.ModelSource.GetStrValue(aView.BaseReference, _TableColName_String).Datum;
            // Get the details of the selected table
            ApptioElementProcessingParams anParams = new ApptioElementProcessingParams()
            {
                SelDbConRef = _anSelDBCon!,
                ElementName = sApptioTableName,
                ReadSection = ApptioElementReadSet.Columns,
                IsExport = true
            };

            // Read all the Apptio table columns
            ApptioElementDetails anApptioTableDetails = _anApptioTableCon!.GetTableColumns(anParams);
            if (!string.IsNullOrWhiteSpace(anApptioTableDetails.ErrorResponse))
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(ApptioCommon.msgInfo_CannotReadTableDetails), aView, MessageType.Error);
                return null;
            }
            if (anApptioTableDetails.ApptioTables![0].TableColumns.Count <= 0)
            {
                ShowProcessingMessage("htmProcessingMessage", ExtensionsTr.Tr(ApptioCommon.msgNoTableDetailsFoundInfo), aView, MessageType.Info);
                return null;
            }

            return anApptioTableDetails;
        }

        // Read all the columns of type string, int, bool for the selected report
        private (AlfaDataSet dsColmns, AlfaDataSet dsNetChange) GetSelectedReportDetails(string selectedReport)
        {
            _selAlfaReport = Cntx!.ModelSource.ReportManager.GetReport(selectedReport);
            // This call also makes the chosen report the one stored for later steps when the view
            // is left.
            AlfaDataSet ads = Cntx!.GetReportValueDataSet(_selAlfaReport.Reference, 60000);

            //Get the first 10 rows from the dataset to rogionally identify the column type
            AlfaStrArray sReportColumns = new AlfaStrArray();
            // Column types are sampled from at most the first 10 rows: 3 rows means 3 are checked,
            // 500 rows means 10. A column that is empty or typed differently in those rows is left
            // off the period list.
            int iRecCnt = ads.Rows.Count < 10 ? ads.Rows.Count : 10;
            //Identify all the string, int, bool columns in the report
            foreach (AlfaDataSetRow adsRow in ads.Rows)
            {
                int iColIndex = -1;
                if (iRecCnt <= 0)
                {
                    break;
                }
                iRecCnt--;
                foreach (AlfaValue av in adsRow.Values)
                {
                    iColIndex++;
                    if (av.Type == AlfaValueType.Integer ||
                        av.Type == AlfaValueType.Text ||
                        av.Type == AlfaValueType.Boolean ||
                        av.Type == AlfaValueType.Boolean)
                    {
                        // The value index is taken as the column index, so each row is assumed to
                        // hold one value per column, in column order.
                        string sColName = ads.Columns[iColIndex];
                        // A column found in several sampled rows is only listed once.
                        if (!sReportColumns.Contains(sColName))
                        {
                            sReportColumns.Add(sColName);
                        }
                    }
                }
            }
            AlfaDataSet atlstAllColumns = Cntx!.CreateStringDataSet(ads.Columns, false, true, false);
            AlfaDataSet atlstNetChange = Cntx!.CreateStringDataSet(sReportColumns, false, true, false);
            return (atlstAllColumns, atlstNetChange);            
        }

        private ApptioColumnInfo GetExistingDetails(string sColName)
        {
            // The default takes int32 as the column type and is included when nothing earlier is
            // stored.
            ApptioColumnInfo anColInfo = new ApptioColumnInfo()
            {
                bColInclude = true,
                eDefaultColType = ADIF_DataType.Integer,
            };

            if (_anApptioTableCurrentInfo == null)
            {
                return anColInfo;
            }

            // Names match ignoring case; when several match, the last one wins.
            _anApptioTableCurrentInfo!.TableColumns.ForEach(item =>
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

        private string ValidateDateBucketSelection()
        {
            // Only the first row named xExportTimePeriod, ignoring case, without a report column
            // gives an error. A table with no such column passes.
            foreach (AlfaDataSetRow dsRow in _andsTableStruct!.Rows)
            {
                if (string.Equals(dsRow.GetString(_iColIdxColNameTable, true), "xExportTimePeriod", StringComparison.OrdinalIgnoreCase) &&
                    String.IsNullOrWhiteSpace(dsRow.GetString(_iColIdxColNameReport, true)))
                {
                    return string.Format(ExtensionsTr.Tr(ApptioCommon.msgErr_SelectMandatoryField), "xExportTimePeriod");
                }
            }
            return string.Empty;
        }

        // Validate the table name
        private string ValidateTableName(IAlfaView aView)
        {
            // Blank or whitespace-only names are refused, and the message names the table name
            // control by its caption.
            string aApptioTableName = Cntx!.ModelSource.GetStrValue(aView.BaseReference, _TableColName_String).Datum;
            IAlfaControl anApptioColumnNameCtrl = aView.FindControl(_ctrlName_edtTableName)!;
            if (string.IsNullOrWhiteSpace(aApptioTableName))
            {
                return string.Format(ExtensionsTr.Tr(ApptioCommon.msgErr_SelectMandatoryField), anApptioColumnNameCtrl.Caption);
            }
            return string.Empty;
        }
        #endregion //Internal Functions
    }
}
