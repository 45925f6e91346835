/*
 * Editor handler for a data-connection artifact. The environment and data-transfer combos are
 * preselected from the stored instance. Choosing a transfer map lets OnGetApplications create a
 * table connector, fetch the environment details (cached per transfer name), remember the
 * environment ID and name, and list its applications. Choosing an application stores it and reads
 * project settings, cached per environment ID, and the branch list is built from the stored
 * application and environment. UpdateCurrentSelections writes the environment name, the ID and the
 * serialized settings back on exit and before a connection test. OnEnterView must run first to
 * create the caches, and OnGetApplications must succeed before branches or the test can use the
 * connector and environment ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.Apptio
{
    [AlfaClass("EditorHandler")]
    public class ApptioDataConnectionHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Set only when OnGetApplications gets valid environment details. Written back to the
        /// instance by UpdateCurrentSelections.
        /// </summary>
        private string _ApptioEnvID = string.Empty;
        private string _ApptioEvnIDName = string.Empty;
        private ApptioTableConnector _anApptioTableCon;
        private const string ctrl_cmbDataTransferMap = "cmbDataTransferMap";
        private const string ctrl_cmbApplication = "cmbApplication";
        /// <summary>
        /// Keyed by data-transfer name. A result carrying an error response is cached too, so that
        /// transfer map is not queried again until OnEnterView recreates the dictionary.
        /// </summary>
        private Dictionary<string, ApptioEnvironmentDetails> _dtEnvDetails;
        /// <summary>
        /// Keyed by environment ID. It holds one entry per environment, and each read replaces that
        /// entry.
        /// </summary>
        private Dictionary<string, ApptioProjectSettings> _dtProjSettings;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                _dtEnvDetails = new Dictionary<string, ApptioEnvironmentDetails>();
                _dtProjSettings = new Dictionary<string, ApptioProjectSettings>();
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromAllExceptions(), LogSubjects.REST);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetEnvironment(IAlfaView aView, IAlfaControl aCtrl)
        {
            ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.None);
            AlfaDataSet anEnvDataSet = Cntx.CreateEnumDataSet("ApptioEnvironment", false, false);
            // Selects the environment already stored on the instance, if it is in the enum list.
            PreselectOptions(aView, anEnvDataSet, ApptioConstants.ApptioDBCon_Property_Environment.Datum);
            aCtrl.DataSet = anEnvDataSet;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDataTransferLists(IAlfaView aView, IAlfaControl aCtrl)
        {
            ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.None);
            ApptioConfigHandler aHandler = new ApptioConfigHandler(Cntx);
            AlfaStrArray anDataTransferMappings = aHandler.GetDataTransferMappings();
            AlfaDataSet draMapsDs = Cntx.CreateStringDataSet(anDataTransferMappings, bEmptyLine: false,
                       bSort: false, bTranslate: false);
            PreselectOptions(aView, draMapsDs, ApptioConstants.ApptioDBCon_Property_DataTransferName.Datum);
            aCtrl.DataSet = draMapsDs;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetApplications(IAlfaView aView, IAlfaControl aCtrl)
        {
            ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.None);
            // Applications can only be listed once a data-transfer map is chosen in its combo.
            string sSelTransfer = aView.FindControl(ctrl_cmbDataTransferMap).Data;
            if (string.IsNullOrWhiteSpace(sSelTransfer)) return;

            // A new connector on every call. Branch listing, settings reads and the connection
            // test all use whichever connector was created last.
            _anApptioTableCon = new ApptioTableConnector(Cntx, sSelTransfer);
            ApptioEnvironmentDetails anEnvDetails = null;
            if (_dtEnvDetails.ContainsKey(sSelTransfer))
            {
                anEnvDetails = _dtEnvDetails[sSelTransfer];
            }
            else
            {
                anEnvDetails = _anApptioTableCon.GetEnvDetails();
                _dtEnvDetails.Add(sSelTransfer, anEnvDetails);
            }

            // On a null or failed lookup the error is shown, and the earlier environment ID and
            // name are kept.
            if (anEnvDetails == null || !string.IsNullOrEmpty(anEnvDetails.ErrorResponse))
            {
                ShowProcessingMessage(CtrId_htmProcessingMessage, anEnvDetails?.ErrorResponse, aView, MessageType.Error);
                return;
            }

            _ApptioEnvID = anEnvDetails.EnvID;
            _ApptioEvnIDName = anEnvDetails.EnvName;
            AlfaDataSet anApplicationsDS = Cntx.CreateStringDataSet(anEnvDetails.AvailableApplications, bEmptyLine: false,
                       bSort: false, bTranslate: false);

            PreselectOptions(aView, anApplicationsDS, ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum);
            aCtrl.DataSet = anApplicationsDS;
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public virtual void OnSelectApplication(IAlfaView aView, IAlfaControl aCtrl)
        {
            string sSelTransfer = aView.FindControl(ctrl_cmbDataTransferMap).Data;
            if (string.IsNullOrWhiteSpace(sSelTransfer)) return;

            string sSelApp = aCtrl.Data;
            if (string.IsNullOrWhiteSpace(sSelApp)) return;

            ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.None);
            // Stored at once because OnGetApplicationBranches and TestApptioConnection read the
            // application from the instance, not from the control.
            Cntx.PutValue(aView.BaseReference, ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum, sSelApp);
            ReadProjectSettings(aView, sSelApp);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetApplicationBranches(IAlfaView aView, IAlfaControl aCtrl)
        {
            string sSelApp = Cntx.GetStrValue(aView.BaseReference,
                ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum.ToString());

            string sEnvironment = Cntx.GetStrValue(aView.BaseReference,
                ApptioConstants.ApptioDBCon_Property_Environment.Datum.ToString());

            if (string.IsNullOrWhiteSpace(sSelApp) || string.IsNullOrWhiteSpace(sEnvironment))
                return;

            ShowProcessingMessage(CtrId_htmProcessingMessage, string.Empty, aView, MessageType.None);
            // No connector means OnGetApplications has not run in this view session, so no
            // branches are listed.
            if (_anApptioTableCon == null) return;
            // Uses the environment ID remembered by the last successful OnGetApplications.
            ApptioApplicationBranches anAppBranches = _anApptioTableCon.GetApplicationBranches(_ApptioEnvID, sSelApp);

            AlfaDataSet anAppBranchesDS = Cntx.CreateStringDataSet(anAppBranches.AvailableBranches, bEmptyLine: false,
                   bSort: false, bTranslate: false);

            PreselectOptions(aView, anAppBranchesDS, ApptioConstants.ApptioDBCon_Property_AppBranches.Datum);
            aCtrl.DataSet = anAppBranchesDS;

            // Project settings are read again each time branches are requested, replacing the
            // cached entry for the environment.
            ReadProjectSettings(aView, sSelApp);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void TestApptioConnection(IAlfaView aView, IAlfaControl aCtrl)
        {
            string sMessage = string.Empty;
            string sSelEnv = Cntx.GetStrValue(aView.BaseReference,
                ApptioConstants.ApptioDBCon_Property_Environment.Datum.ToString());
            string sSelApp = Cntx.GetStrValue(aView.BaseReference,
                ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum.ToString());

            // Collects the translated names of the missing fields. With both missing, the message
            // receives both names joined by a comma with no space.
            List<string> anMandatoryProps = new List<string>();
            if (string.IsNullOrWhiteSpace(sSelEnv))
                anMandatoryProps.Add(ApptioConstants.ApptioDBCon_Property_Environment.TranslatedDatum.ToString());
            if (string.IsNullOrWhiteSpace(sSelApp))
                anMandatoryProps.Add(ApptioConstants.ApptioDBCon_Property_ApplicationName.TranslatedDatum.ToString());

            if (anMandatoryProps.Count > 0)
            {
                sMessage = string.Format(ApptioCommon.msgErr_SelectMandatoryField, string.Join(",", anMandatoryProps));
                ShowProcessingMessage(CtrId_htmProcessingMessage, sMessage, aView, MessageType.Error);
                return;
            }

            ShowProcessingMessage(CtrId_htmProcessingMessage, sMessage, aView, MessageType.None);
            // A null connector means no application list was loaded in this view, so the
            // environment is reported as failing.
            if (_anApptioTableCon == null)
            {
                sMessage = string.Format(ExtensionsTr.Tr(ApptioCommon.msgEnviornmentError), sSelEnv);
                ShowProcessingMessage(CtrId_htmProcessingMessage, sMessage, aView, MessageType.Error);
                return;
            }
            // Written first so the instance passed as SelDbConRef carries the current environment
            // ID and project settings.
            UpdateCurrentSelections(aView);

            // The test reads table data of the fixed element "Currency Exchange". Any non-blank
            // error response counts as failure.
            ApptioElementProcessingParams anAptioParams = new ApptioElementProcessingParams()
            {
                SelDbConRef = aView.BaseReference,
                ElementName = "Currency Exchange",
                ReadSection = ApptioElementReadSet.TableData
            };

            if (!string.IsNullOrWhiteSpace(_anApptioTableCon.CheckTableConnectivity(anAptioParams).ErrorResponse))
            {
                sMessage = string.Format(ExtensionsTr.Tr(ApptioCommon.msgEnviornmentError), sSelEnv);
                ShowProcessingMessage(CtrId_htmProcessingMessage, sMessage, aView, MessageType.Error);
                return;
            }

            sMessage = string.Format(ExtensionsTr.Tr(ApptioCommon.msgEnviornmentInfo), sSelEnv);
            ShowProcessingMessage(CtrId_htmProcessingMessage, sMessage, aView, MessageType.Info);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // Exceptions are logged under the REST subject instead of being propagated.
                UpdateCurrentSelections(aView);
            }
            catch (Exception ex)
            {
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromAllExceptions(), LogSubjects.REST);
            }
        }

        private void ReadProjectSettings(IAlfaView aView, string sApplication)
        {
            // The result is stored even when it is null or carries an error, replacing any entry
            // for the same environment ID.
            ApptioProjectSettings anProjSettings = _anApptioTableCon.GetProjectSettings(_ApptioEnvID, sApplication);
            if (_dtProjSettings.ContainsKey(_ApptioEnvID))
            {
                _dtProjSettings.Remove(_ApptioEnvID);
            }
            _dtProjSettings.Add(_ApptioEnvID, anProjSettings);

            if (anProjSettings == null || !string.IsNullOrEmpty(anProjSettings.ErrorResponse))
            {
                ShowProcessingMessage(CtrId_htmProcessingMessage, anProjSettings?.ErrorResponse,
                        aView, MessageType.Error);
            }
        }

        private void UpdateCurrentSelections(IAlfaView aView)
        {
            // Name and ID are written unconditionally. If OnGetApplications never succeeded, these
            // are the empty strings set at construction.
            Cntx.PutValue(aView.BaseReference, ApptioConstants.ApptioDBCon_Property_EnvName.Datum, _ApptioEvnIDName);
            Cntx.PutValue(aView.BaseReference, ApptioConstants.ApptioDBCon_Property_EnvironmentID.Datum, _ApptioEnvID);
            // Settings are written only when some were read for the current environment ID. They
            // are stored as UTF-8 XML.
            if (_dtProjSettings.ContainsKey(_ApptioEnvID))
            {
                string sSerProjSettings = XmlSerializableUtils.SerializeToXml(_dtProjSettings[_ApptioEnvID], Encoding.UTF8);
                Cntx.PutValue(aView.BaseReference, ApptioConstants.ApptioDBCon_Property_ProjectSettings.Datum,
                    sSerProjSettings);
            }
        }

        private void PreselectOptions(IAlfaView aView, AlfaDataSet anSrcDs, string sSelProperty)
        {
            string sSelValue = Cntx.GetStrValue(aView.BaseReference, sSelProperty);
            // Looks up the stored value in the Name column. -1 (not found) leaves the dataset
            // without a selection.
            int iIndex = anSrcDs.FindRowIndexByValue(ApptioConstants.ApptioDBCon_Property_Name.Datum, sSelValue);
            if (iIndex != -1) anSrcDs.Select(iIndex, true);
        }
    }
}
