/*
 * Drives a view that imports one project from an MS Project Server into an Alfa instance. Filling
 * the connection combo loads configured connections and proxies. A search resolves the chosen
 * connection and fetches published project metadata into _lstFilteredProjMeta, which the
 * presentation handler turns into a single-select grid kept in _oProjectList. A selected row
 * yields a one-row preview. On exit, the selected row's project ID, the methodology and the
 * project type are validated and passed, with the cached connection and metadata, to the server
 * project processor. These steps share instance fields, so connections must load and a search must
 * run before the grid and exit have data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Handles extension-specific UI events and operations for importing projects from a project server
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class MppImportFromServerHandler : MppUIHandlerBase
    {
        /// <summary>
        /// Column headers are translated once per type and shared by all handler instances. The
        /// same strings name the columns of both the grid and the preview, and are passed through
        /// Tr() again for the display captions.
        /// </summary>
        private static readonly string ColProjectName = ExtensionsTr.Translate("Project Name");

        private static readonly string ColProjectType = ExtensionsTr.Translate("Project Type");

        private static readonly string ColApprovedStart = ExtensionsTr.Translate("Approved Start");

        private static readonly string ColApprovedEnd = ExtensionsTr.Translate("Approved End");

        private static readonly string ColProjectId = ExtensionsTr.Translate("Project ID");

        private static readonly string ColDescription = ExtensionsTr.Translate("Description");

        private static readonly string ColCreationDate = ExtensionsTr.Translate("Creation Date");

        private static readonly string ColProjectSiteUrl = ExtensionsTr.Translate("Project Site URL");

        /// <summary>
        /// Configured server connections, filled when the connection combo loads; while null, no
        /// connection can be resolved.
        /// </summary>
        private DataConnections _oDataCons;

        /// <summary>
        /// Proxy settings loaded with the connections, used to find the additional proxy named by
        /// the selected connection.
        /// </summary>
        private ProxyInfo _oProxyInfo;

        /// <summary>
        /// Connection resolved at the last search; OnExitView reuses it as the server to import
        /// from.
        /// </summary>
        private DataConnection _oSelDataCon;

        /// <summary>
        /// Grid data built from the last search results; its selection decides which project ID
        /// OnExitView imports, and null means nothing can be selected.
        /// </summary>
        private AlfaDataSet _oProjectList;

        /// <summary>
        /// Metadata from the last search; reset to empty on server change or search failure, and
        /// handed whole to the processor on exit.
        /// </summary>
        private List<ServerMPPMeta> _lstFilteredProjMeta;

        /// <summary>
        /// Handles the OnEnterView event
        /// </summary>
        /// <param name="aView">IAlfaView instance</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            if (aView == null)
                return;
            try
            {
                if (aView.Activator != null)
                {
                    // The exact activator type is compared, so only an AlfaWizard itself, not a
                    // derived type, sets the wizard flag.
                    _bLaunchedAsWizard = aView.Activator.GetType() == typeof(AlfaWizard);
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = string.Format(ExtensionsTr.Translate("Error on loading Microsoft Project Plan server project processing assistant : {0}"), ex.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(strErrorMsg);
                aView.ErrorState.Error = AppError.Warning;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, strErrorMsg, aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Loads available project server connections.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetProjectConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                MPPConfigurationHelper mPPConfigurationHelper = new MPPConfigurationHelper(Cntx);
                _oDataCons = mPPConfigurationHelper.GetDataConnections();
                _oProxyInfo = mPPConfigurationHelper.GetProxies();
                AlfaStrArray oDataConArray = new AlfaStrArray();
                // With no connections loaded, the null-conditional skips the loop and the combo
                // gets only the empty line.
                _oDataCons?.LstDataConnection.ForEach(delegate (DataConnection item)
                {
                    oDataConArray.Add(item.Name);
                });
                // Names keep their configured order, and the empty first line lets the selection
                // stay blank.
                aCtrl.DataSet = Cntx.CreateStringDataSet(oDataConArray, bSort: false, bEmptyLine: true);
            }
            catch (Exception ex)
            {
                string strErrorMsg = string.Format(ExtensionsTr.Translate("Error on loading the MS Project Server connections : {0}"), ex.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(strErrorMsg);
                aView.ErrorState.Error = AppError.Warning;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, strErrorMsg, aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Loads the projects found on the selected project server.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void GetProjectsFromServerConnection(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Before any search, or after one that found nothing or failed, the grid gets an
                // empty set. _oProjectList is cleared, so OnExitView reports that no project was
                // selected.
                if (_lstFilteredProjMeta == null || _lstFilteredProjMeta?.Count <= 0)
                {
                    _oProjectList = null;
                    anObject.DataSet = Cntx.CreateDataSet();
                    return;
                }
                // The order of these columns fixes the value indexes 0 to 7 used below, in the
                // preview and on exit.
                _oProjectList = Cntx.CreateDataSet();
                _oProjectList.AddColumn(ColProjectName, AlfaValueType.String);
                _oProjectList.AddColumn(ColProjectType, AlfaValueType.String);
                _oProjectList.AddColumn(ColApprovedStart, AlfaValueType.String);
                _oProjectList.AddColumn(ColApprovedEnd, AlfaValueType.String);
                _oProjectList.AddColumn(ColProjectId, AlfaValueType.String);
                _oProjectList.AddColumn(ColDescription, AlfaValueType.String);
                _oProjectList.AddColumn(ColCreationDate, AlfaValueType.String);
                _oProjectList.AddColumn(ColProjectSiteUrl, AlfaValueType.String);
                _oProjectList.Info = new AlfaDataSetInfo();
                // The four visible columns get widths 30, 30, 100 and 100. The infos of the last
                // four are kept so those columns can be hidden after the rows are filled.
                _oProjectList.Info.CreateColInfo(ColProjectName.Tr(), _oProjectList.GetColIndex(ColProjectName), 30);
                _oProjectList.Info.CreateColInfo(ColProjectType.Tr(), _oProjectList.GetColIndex(ColProjectType), 30);
                _oProjectList.Info.CreateColInfo(ColApprovedStart.Tr(), _oProjectList.GetColIndex(ColApprovedStart), 100);
                _oProjectList.Info.CreateColInfo(ColApprovedEnd.Tr(), _oProjectList.GetColIndex(ColApprovedEnd), 100);
                AlfaDataSetColInfo oProjectIdInfo = _oProjectList.Info.CreateColInfo(ColProjectId.Tr(), _oProjectList.GetColIndex(ColProjectId), 100);
                AlfaDataSetColInfo oProjectDescInfo = _oProjectList.Info.CreateColInfo(ColDescription.Tr(), _oProjectList.GetColIndex(ColDescription), 100);
                AlfaDataSetColInfo oProjectCreationInfo = _oProjectList.Info.CreateColInfo(ColCreationDate.Tr(), _oProjectList.GetColIndex(ColCreationDate), 100);
                AlfaDataSetColInfo oProjectUrlInfo = _oProjectList.Info.CreateColInfo(ColProjectSiteUrl.Tr(), _oProjectList.GetColIndex(ColProjectSiteUrl), 100);
                foreach (ServerMPPMeta oProjectInfo in _lstFilteredProjMeta)
                {
                    AlfaDataSetRow oNewRow = _oProjectList.AddEmptyRow();
                    // Each row gets a synthetic reference with a fixed class ID and the negated
                    // row count, so each project in the list gets its own negative instance ID.
                    oNewRow.Reference = new AlfaReference(999, -_oProjectList.Count);
                    oNewRow.Values[0].Set(oProjectInfo.Name);
                    // Cell infos are created only for the four displayed columns.
                    oNewRow.CreateCellInfo(0);
                    oNewRow.Values[1].Set(oProjectInfo.ProjectType);
                    oNewRow.CreateCellInfo(1);
                    oNewRow.Values[2].Set(oProjectInfo.ApprovedStart);
                    oNewRow.CreateCellInfo(2);
                    oNewRow.Values[3].Set(oProjectInfo.ApprovedEnd);
                    oNewRow.CreateCellInfo(3);
                    oNewRow.Values[4].Set(oProjectInfo.Id);
                    oNewRow.Values[5].Set(oProjectInfo.CheckOutDescription);
                    oNewRow.Values[6].Set(oProjectInfo.CreatedDate);
                    oNewRow.Values[7].Set(oProjectInfo.ProjectSiteUrl);
                }
                // ID, description, creation date and site URL stay in the rows for the preview and
                // exit handlers but are hidden from the grid.
                oProjectIdInfo.Hide();
                oProjectDescInfo.Hide();
                oProjectCreationInfo.Hide();
                oProjectUrlInfo.Hide();
                // Single selection matches OnExitView, which imports a single project path.
                anObject.MultiSelect = false;
                anObject.DataSet = _oProjectList;
            }
            catch (Exception ex)
            {
                string strErrMsg = ExtensionsTr.Translate("Error on loading project connections.");
                FileHelper.WriteToLogHelper(strErrMsg + "-" + ex.GetCombinedMessageFromAllExceptions());
                anObject.View.ErrorState.SetError(strErrMsg);
                anObject.View.ErrorState.Error = AppError.Warning;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, strErrMsg, anObject.View, MessageType.Error);
            }
        }

        /// <summary>
        /// Loads preview data from selected project.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPreviewDataSet")]
        public void OnGetPreviewDataSet(AlfaPresentationDataSet aPo, AlfaActionInfo anInfo)
        {
            try
            {
                if (aPo.DataSet == null)
                    return;
                // Only the first selected index is used; with nothing selected, the preview set is
                // left as it was.
                if (aPo.DataSet.SelectedIndexes.Count > 0)
                {
                    AlfaDataSet oDataSet = new AlfaDataSet();
                    oDataSet.AddColumn(ColProjectName, AlfaValueType.String);
                    oDataSet.AddColumn(ColProjectType, AlfaValueType.String);
                    oDataSet.AddColumn(ColApprovedStart, AlfaValueType.String);
                    oDataSet.AddColumn(ColApprovedEnd, AlfaValueType.String);
                    oDataSet.AddColumn(ColProjectId, AlfaValueType.String);
                    oDataSet.AddColumn(ColDescription, AlfaValueType.String);
                    oDataSet.AddColumn(ColCreationDate, AlfaValueType.String);
                    oDataSet.AddColumn(ColProjectSiteUrl, AlfaValueType.String);
                    AlfaDataSetRow oNewRow = oDataSet.AddEmptyRow();
                    int intDsRowIndex = aPo.DataSet.SelectedIndexes[0];
                    // The preview row keeps the grid row's synthetic reference.
                    oNewRow.Reference = aPo.DataSet.Rows[intDsRowIndex].Reference;
                    // All eight columns, hidden ones included, are copied as strings by index,
                    // which relies on the grid's column order.
                    oNewRow.Values[0].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(0, bGetTranslated: true));
                    oNewRow.Values[1].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(1, bGetTranslated: true));
                    oNewRow.Values[2].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(2, bGetTranslated: true));
                    oNewRow.Values[3].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(3, bGetTranslated: true));
                    oNewRow.Values[4].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(4, bGetTranslated: true));
                    oNewRow.Values[5].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(5, bGetTranslated: true));
                    oNewRow.Values[6].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(6, bGetTranslated: true));
                    oNewRow.Values[7].Set(aPo.DataSet.Rows[intDsRowIndex].GetString(7, bGetTranslated: true));
                    anInfo.DataSet = oDataSet;
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = string.Format(ExtensionsTr.Translate("Error on loading preview data set : {0}"), ex.GetCombinedMessageFromAllExceptions());
                aPo.View.ErrorState.SetError(strErrorMsg);
                aPo.View.ErrorState.Error = AppError.Warning;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, strErrorMsg, aPo.View, MessageType.Error);
            }
        }

        /// <summary>
        /// Searches the published projects on the selected project server.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSearchButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Clears any earlier message before the new search.
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, string.Empty, aView);
                _oSelDataCon = GetSelectedProjectServerDetails(aView);
                // No connection resolves when connections were never loaded or the chosen name
                // matches none; the previous results are then kept.
                if (_oSelDataCon == null)
                {
                    ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, ExtensionsTr.Translate("Please select any MS Project Server to search."), aView, MessageType.Warning);
                    return;
                }
                string strSearchTxt = aView.GetControlValue("txtSerach");
                // The search type is taken from the raw text with its wildcards; * and % are then
                // stripped to form the keyword, e.g. "Plan*" becomes the keyword "Plan".
                CommonUtils.SearchOperationTypes oSearchType = CommonUtils.GetSearchOperation(strSearchTxt);
                // Without loaded proxy settings, the additional proxy is null.
                AdditionalProxyInfo oAddionalProxy = _oProxyInfo?.GetAdditionalProxy(_oSelDataCon.Proxy);
                string strSearchKeyword = strSearchTxt.Replace("*", "").Replace("%", "");
                _lstFilteredProjMeta = new List<ServerMPPMeta>();
                MPPServerManager mPPServerManager = new MPPServerManager();
                _lstFilteredProjMeta = mPPServerManager.GetPublishedProjectsInfo(_oSelDataCon, oAddionalProxy, oSearchType, strSearchKeyword);
                // A null result gives no warning, because the lifted comparison null <= 0 is
                // false, yet the grid still comes out empty.
                if (_lstFilteredProjMeta?.Count <= 0)
                {
                    ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, ExtensionsTr.Translate("No project details were received from the MS Project Server."), aView, MessageType.Warning);
                }
            }
            catch (Exception ex)
            {
                // On failure, the results become an empty list so the grid shows no stale
                // projects.
                _lstFilteredProjMeta = new List<ServerMPPMeta>();
                string strErrMsg = ExtensionsTr.Translate("Error on loading project connections.");
                FileHelper.WriteToLogHelper(strErrMsg + "-OnSearchButtonClick()-" + ex.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(strErrMsg);
                aView.ErrorState.Error = AppError.Warning;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, strErrMsg, aView, MessageType.Error);
            }
        }

        /// <summary>
        /// Clear search query controller on server selection change.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnServerSelectionChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Results are dropped first, so they are cleared even when the controls below are not
            // found.
            _lstFilteredProjMeta = new List<ServerMPPMeta>();
            if (aView.FindControl("prntShowProjectServers") == null)
                return;
            IAlfaControl oSearchCrt = aView.FindControl("txtSerach");
            if (oSearchCrt == null)
                return;
            // Empties the search text so that a search on the newly chosen server starts blank.
            oSearchCrt.Data = string.Empty;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView view, bool bRes)
        {
            try
            {
                string strProjectPath = string.Empty;
                // An import needs a selected grid row. Without search results the list is null, so
                // the exit ends with a warning and nothing is imported.
                if (_oProjectList == null || _oProjectList.SelectedIndexes.Count <= 0)
                {
                    string strValidationErrMsg = ExtensionsTr.Translate("You must select a project to proceed.");
                    view.ErrorState.SetError(strValidationErrMsg);
                    view.ErrorState.Error = AppError.Warning;
                    return;
                }
                // Every row is scanned; with single selection at most one matches, and if several
                // did, the last selected row's ID would be used.
                for (int intSelIndex = 0; intSelIndex < _oProjectList.Count; intSelIndex++)
                {
                    if (_oProjectList[intSelIndex].IsSelected)
                    {
                        strProjectPath = _oProjectList[intSelIndex].GetString(_oProjectList.GetColIndex(ColProjectId));
                    }
                }
                // Checks run in order (user input, then the resolved matches for the methodology),
                // and the first error stops the import.
                string oMethodologyId = view.GetControlValue(_MppMethodologyControl);
                string strErrMsg = ValidateUserInput(view, oMethodologyId);
                if (!string.IsNullOrWhiteSpace(strErrMsg))
                {
                    view.ErrorState.SetError(strErrMsg);
                    view.ErrorState.Error = AppError.Warning;
                    return;
                }
                AlfaMPPMatches oMPPMatches = GetUserSelectedDetails(view, oMethodologyId);
                string strErrorMsg = ValidateSelectedMethodlogy(view, oMPPMatches);
                if (!string.IsNullOrWhiteSpace(strErrorMsg))
                {
                    view.ErrorState.SetError(strErrorMsg);
                    view.ErrorState.Error = AppError.Warning;
                    return;
                }
                MPPServerProjectProcessor mPPServerProjectProcessor = new MPPServerProjectProcessor(Cntx);
                // Only a base reference whose instance ID is not -1 is loaded and given to the
                // processor as the root project instance.
                if (view.BaseReference.InstanceId != -1)
                    mPPServerProjectProcessor.AlfaRootProjectInstance = Cntx.GetInstance(view.BaseReference);
                string strProjectType = view.GetControlValue(_cmbProjectTypeControl);
                // The stereotype mappings of the selected map are recomputed from the chosen
                // project type before processing.
                oMPPMatches.SelectedMppMapDetails.StereoTypeMappings = GetUpdateStreotypeMappings(view, oMPPMatches.SelectedMppMapDetails?.StereoTypeMappings, strProjectType);
                // The processor reports problems as returned text; a non-empty text is translated
                // and set as a warning.
                string error = mPPServerProjectProcessor.ReadMppFileToAlfaInstance(oMPPMatches, _oSelDataCon, strProjectPath, _lstFilteredProjMeta);
                if (!string.IsNullOrEmpty(error))
                {
                    string strMpException = ExtensionsTr.Translate(error);
                    view.ErrorState.SetError(strMpException);
                    view.ErrorState.Error = AppError.Warning;
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = string.Format(ExtensionsTr.Translate("Error on processing projects from the MS Project Server : {0}"), ex.GetCombinedMessageFromAllExceptions());
                view.ErrorState.SetError(strErrorMsg);
                view.ErrorState.Error = AppError.Warning;
            }
        }

        /// <summary>
        /// Returns DataConnection object of selected project server
        /// </summary>
        /// <returns>DataConnection</returns>
        internal DataConnection GetSelectedProjectServerDetails(IAlfaView aView)
        {
            DataConnection oDataConnection = null;
            string sSelCon = aView.GetControlValue("cmbSelectProjectServerConnection", false);
            // A blank selection is replaced by "*" and then looked up like any other name.
            sSelCon = string.IsNullOrWhiteSpace(sSelCon) ? "*" : sSelCon;
            if (string.IsNullOrWhiteSpace(sSelCon) || _oDataCons == null)
                return oDataConnection;
            // Returns the first connection whose name equals the selection, ignoring case, or null
            // when none matches.
            oDataConnection = _oDataCons?.LstDataConnection.FirstOrDefault((DataConnection item) => string.Equals(item.Name, sSelCon, StringComparison.OrdinalIgnoreCase));
            return oDataConnection;
        }
    }
}
