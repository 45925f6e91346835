/*
 * Base for assistant handlers that let the user pick a stored data connection and then a table or
 * report reachable through it. OnGetDataConnections fills _anDsDBConnections, and a selection in
 * it is what GetSelectedDbConnection returns. OnGetSelectedElementLists uses that selection,
 * together with the import-source radio read by IsTableSelected, to build a list of tables or
 * reports through a newly created connector. Names already present in _lstEntryInfo are left out
 * of both lists. Errors are shown in the processing-message control rather than thrown, and
 * OnGetSelectedElementLists yields nothing until a connection row is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.Apptio
{
    public abstract class ApptioAssistantsBaseHandler : ADIF_AssistantHandlerBase
    {
        protected const string _ctrlName_cmbSelectTable = "cmbSelectTable";
        protected const string _ctrlName_rdoImportSource = "rdoImportSource";

        /// <summary>
        /// Starts empty; this class never assigns it.
        /// </summary>
        protected AlfaReference _anEditEntryRef = AlfaReference.Empty;

        public Hashtable _aTableName = new Hashtable();
        /// <summary>
        /// Entries whose sEntryName matches a table or report name, ignoring case, are filtered out
        /// of the offered lists.
        /// </summary>
        protected List<ApptioEntryInfo> _lstEntryInfo;
        protected ApptioTableConnector _anApptioTableCon;
        protected ApptioReportConnector _anApptioReportCon;
        /// <summary>
        /// Shared state: filled by OnGetDataConnections and read by OnGetSelectedElementLists and
        /// GetSelectedDbConnection.
        /// </summary>
        protected AlfaDataSet _anDsDBConnections;
        protected ApptioElementDetails _anReportsDetail;

        public override ErrorState PreprocessStartAssistant(ADIF_Scheme oCurrentAdifScheme)
        {
            ErrorState oState = new ErrorState() { Error = AppError.None };
            // A new scheme (null or without items) starts silently; an existing scheme with items
            // gets the warning that the assistant may make it unusable.
            if (oCurrentAdifScheme == null || !(oCurrentAdifScheme.Items?.Count > 0))
                return oState;

            oState.Error = AppError.Warning;
            oState.Message = ApptioCommon.msgAdifWarning.Tr();
            return oState;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetDataConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Queries every stored data connection instance for its Name property.
                AlfaSql anSQL = new AlfaSql(ApptioConstants.ApptioDBCon_ClassName,
                                      ApptioConstants.ApptioDBCon_Property_Name.Datum);
                AlfaDataSet ands = Cntx.ModelSource.GetDataSet(anSQL);
                if (ands == null || ands.Rows?.Count <= 0)
                {
                    ShowProcessingMessage(CtrId_htmProcessingMessage, ApptioCommon.msgError_ReadDataConnection.Tr(),
                        aView, MessageType.Error);
                    return;
                }

                // Copies each row's reference and first value into a new single-selection dataset,
                // so GetSelectedDbConnection can map the one selected index back to an instance
                // reference.
                _anDsDBConnections = new AlfaDataSet("Name");
                _anDsDBConnections.SelectionMode = DataSetSelMode.Single;

                foreach (AlfaDataSetRow row in ands.Rows)
                {
                    AlfaDataSetRow anRow = _anDsDBConnections.AddEmptyRow();
                    anRow.Reference = row.Reference;
                    anRow[0].Set(row.GetString(0, true));
                }

                aCtrl.DataSet = _anDsDBConnections;
            }
            catch (Exception ex)
            {
                ShowProcessingMessage(CtrId_htmProcessingMessage, ex.Message, aView, MessageType.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSelectedElementLists(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Without a selected connection the control's data set is left as it was.
                if (_anDsDBConnections == null || _anDsDBConnections.SelectedIndexes == null ||
                    _anDsDBConnections.SelectedIndexes.Count <= 0) return;

                bool bIsSelIsTable = IsTableSelected(aView);

                // Called with an empty text before the lookup; any error raised below replaces it.
                ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.Error);

                if (bIsSelIsTable) aCtrl.DataSet = GetTableDataSet(aView);
                else aCtrl.DataSet = GetReportDataSet(aView);
            }
            catch (Exception ex)
            {
                ShowProcessingMessage(CtrId_htmProcessingMessage, ex.Message, aView, MessageType.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public virtual void OnSelectApplication(IAlfaView aView, IAlfaControl aCtrl)
        {
            ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.None);
        }


        /// <summary>
        /// Connectors are created only once and only for a non-empty reference. A later call with a
        /// different reference keeps the connectors that already exist.
        /// </summary>
        protected void InitializeConnectors(AlfaReference anSelectedRef)
        {
            if (AlfaReference.IsNullOrEmpty(anSelectedRef)) return;
            if (_anApptioTableCon == null)
            {
                _anApptioTableCon = new ApptioTableConnector(Cntx, anSelectedRef);
            }
            if (_anApptioReportCon == null)
            {
                _anApptioReportCon = new ApptioReportConnector(Cntx, anSelectedRef);
            }
        }

        private AlfaDataSet GetTableDataSet(IAlfaView aView)
        {
            AlfaReference anSelectedRef = GetSelectedDbConnection();
            // Replaces the shared table connector on every call, so it always belongs to the
            // connection selected now.
            _anApptioTableCon = new ApptioTableConnector(Cntx, anSelectedRef);
            ApptioElementDetails anTableMetaDt = _anApptioTableCon.GetListofTables(anSelectedRef);
            // Any error response from the listing means no list at all: the message is shown and
            // the control gets null.
            if (!string.IsNullOrWhiteSpace(anTableMetaDt.ErrorResponse))
            {
                ShowProcessingMessage(CtrId_htmProcessingMessage,
                    ApptioCommon.msgInfo_NoTableRecordsFound.Tr(), aView, MessageType.Error);
                return null;
            }

            AlfaStrArray anStrArray = new AlfaStrArray();
            anTableMetaDt.ApptioTables.ForEach(item =>
            {
                if (_lstEntryInfo.FirstOrDefault(iApptio =>
                   string.Equals(iApptio.sEntryName, item.Name, StringComparison.OrdinalIgnoreCase)) != null)
                    return;

                anStrArray.Add(item.Name);
            });

            // The list is unsorted and untranslated, with an empty first line.
            return Cntx.CreateStringDataSet(anStrArray, bSort: false, bEmptyLine: true, bTranslate: false);
        }

        private AlfaDataSet GetReportDataSet(IAlfaView aView)
        {
            AlfaReference anSelectedRef = GetSelectedDbConnection();
            _anApptioReportCon = new ApptioReportConnector(Cntx, anSelectedRef);
            // The report listing is kept in a protected field, so derived handlers can use it
            // after the list is built.
            _anReportsDetail = _anApptioReportCon.GetListofReports(anSelectedRef);

            if (!string.IsNullOrWhiteSpace(_anReportsDetail.ErrorResponse))
            {
                ShowProcessingMessage(CtrId_htmProcessingMessage,
                    ApptioCommon.msgInfo_NoReportRecordsFound.Tr(), aView, MessageType.Error);
                return null;
            }

            AlfaDataSet anDsTables = new AlfaDataSet(ApptioConstants.ApptioDBCon_Property_Name.Datum);
            _anReportsDetail?.ApptioTables.ForEach(item =>
            {
                if (_lstEntryInfo.FirstOrDefault(iApptio =>
                   string.Equals(iApptio.sEntryName, item.Name, StringComparison.OrdinalIgnoreCase)) != null)
                    return;

                AlfaDataSetRow anRow = anDsTables.AddEmptyRow();
                // The row value is the report Id, or the Name when the Id is blank. For example,
                // Id "" and Name "Spend" give the value "Spend", while the display text is always
                // the Name.
                string sTblID = !string.IsNullOrWhiteSpace(item.Id) ? item.Id : item.Name;
                anRow[0].Set(sTblID).TranslatedDatum = item.Name;
            });
            return anDsTables;
        }

        protected AlfaReference GetSelectedDbConnection()
        {
            if (_anDsDBConnections == null || _anDsDBConnections.SelectedIndexes.Count <= 0)
                return AlfaReference.Empty;

            // Only the first selected index counts. The dataset is single-selection anyway.
            int selIndex = _anDsDBConnections.SelectedIndexes[0];
            return _anDsDBConnections.Rows[selIndex].Reference;
        }

        protected AlfaReference GetDummyReference(bool bExport = false)
        {
            // Creates a temporary instance from one of two contexts, chosen by bExport, and hands
            // back only its reference.
            var anCntx = bExport ? Cntx.CreateTmpInstance("CntxEmptyEditor")
                : Cntx.CreateTmpInstance("CntxDummy");

            return anCntx.Reference;
        }

        protected bool IsTableSelected(IAlfaView aView)
        {
            // Tables are the default. Only a selection whose first index is 1 switches to reports,
            // so a missing control, no selection or index 0 all mean tables.
            bool bIsSelIsTable = true;
            IAlfaControl anCtrImportSource = aView.FindControl(_ctrlName_rdoImportSource);
            if (anCtrImportSource != null && anCtrImportSource.DataSet != null &&
                anCtrImportSource.DataSet.SelectedIndexes.Count > 0 && anCtrImportSource.DataSet.SelectedIndexes[0] == 1)
                bIsSelIsTable = false;

            return bIsSelIsTable;
        }

    }
}
