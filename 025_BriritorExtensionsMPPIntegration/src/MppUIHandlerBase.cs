using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Base class for the all user actions in the MPP integration solution
    /// </summary>
    public class MppUIHandlerBase : ADIF_AssistantHandlerBase
    {
        #region Constructors
        #endregion

        #region Fields

        internal String _MppMethodologyControl = "cmbMPPMethodologies";
        internal String _DefaultSkillControl = "cmbDefaultSkill";
        internal String _FileControl = "flSelMPPFiles";
        internal String _cmbProjectTypeControl = "cmbProjectType";
        internal bool _bLaunchedAsWizard;

        internal Dictionary<String, String> dtMethodologyDescriptions = new Dictionary<string, string>();

        #endregion

        #region Public Methods
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme oCurrentAdifScheme)
        {
            return new ErrorState() { Error = AppError.None };
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {

        }

        #endregion

        #region User Action Methods

        /// <summary>
        /// User action code to get the tasks mapping methodology data set
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetTaskProjectMappings(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var lstMethodology = new AlfaStrArray();

                //Get the current selected methology
                String sMethodology = GetSelectedMethodology(aView, aCtrl.Name);

                //Get the methodology data set to proceed with the import
                var dtMethodology = Cntx.GetAllTableData(MPPIntegrationConstants.MPPCONN_CLASS);
                String sApprovedStatus = Cntx.ReleaseStatusManager.GetReleaseStatusDef(MPPIntegrationConstants.MPPCONN_CLASS)?.ApprovedStatus;
                if (dtMethodology?.Rows?.Count <= 0) return;

                // Only methodologies whose status is in the approved-status list are offered. When
                // no approved status is defined, the list is null and every row is accepted.
                for (int iMappingIndex = 0; iMappingIndex < dtMethodology?.Rows?.Count; iMappingIndex++)
                {
                    //Set the methodology status value
                    String sMethodologyStatus = dtMethodology.GetString(iMappingIndex, "Status");

                    // The approved statuses are a comma-separated string and are compared without
                    // trimming, so "A, B" would need a status of " B" to match.
                    List<string> lstReleaseStatus = sApprovedStatus?.Split(',').ToList();

                    if (lstReleaseStatus?.Count > 0 && !lstReleaseStatus.Any(item => string.Equals(item, sMethodologyStatus, StringComparison.OrdinalIgnoreCase))) continue;
                    String sMethodologyname = dtMethodology.GetString(iMappingIndex, "Name");

                    //Get the methodology description
                    if (!dtMethodologyDescriptions.ContainsKey(sMethodologyname))
                    {
                        String sDescription = dtMethodology.GetString(iMappingIndex, "Description");
                        dtMethodologyDescriptions.Add(sMethodologyname, sDescription);
                    }

                    //Add the methodology to the list
                    lstMethodology.Add(sMethodologyname);
                }

                //Set the dataset to the mpp mappings combo
                AlfaDataSet dtMethodologies = Cntx.CreateStringDataSet(lstMethodology);

                //Pre select the methodology if opened from the methodology details dialog
                Int32 iRowToSelect = dtMethodologies.FindRowIndexByValue("Name", sMethodology);
                // FindRowIndexByValue returns -1 when the methodology is absent or empty, in which
                // case no row is preselected.
                if (iRowToSelect != -1) dtMethodologies.Select(iRowToSelect);

                //Set the dataset to the methodologies combo
                aCtrl.DataSet = dtMethodologies;

                //Preload the methodology control
                PrepareMethodologyControl(aView, _MppMethodologyControl);
            }
            catch (Exception ex)
            {
                // Load errors are shown both through the view's error state and in the message
                // control, and the combo is left without data.
                String sErrorMessage = String.Format(ExtensionsTr.Translate("Error on loading tasks mapping : {0}"), ex.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(sErrorMessage);
                aView.ErrorState.Error = AppError.Error;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, sErrorMessage, aView);
            }
        }

        /// <summary>
        /// User action code to load the dataset for the skill combo
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetForDefaultResourceMappings(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                //Get the current control value
                String sCurValue = aView.GetControlValue(_DefaultSkillControl);

                //Read skill data create the data set
                var oSkillData = Cntx.GetAllTableData(MPPIntegrationConstants.ALFASKILL_CLASS);
                var dsAlfaSkills = new AlfaDataSet("Name");
                if (oSkillData?.Rows?.Count <= 0) return;

                //Initialize the control index to -1
                int iSelectedControlValueindex = -1;

                // Skill rows are added in table order, so the source index is also the dataset row
                // index used for preselection.
                for (int iSkillIndex = 0; iSkillIndex < oSkillData?.Rows?.Count; iSkillIndex++)
                {
                    var oDataRow = dsAlfaSkills.AddEmptyRow();
                    String sSkillName = oSkillData.GetString(iSkillIndex, "Name");

                    //Add the skill reference and name into a dataset
                    oDataRow[0].Set(oSkillData.Rows[iSkillIndex].Reference.ToString()).TranslatedDatum = sSkillName;

                    //Check for a match to pre select the value in the form
                    if (!string.IsNullOrWhiteSpace(sCurValue) && String.Equals(sSkillName, sCurValue, StringComparison.OrdinalIgnoreCase))
                    {
                        // On duplicate skill names the last match is the one preselected.
                        iSelectedControlValueindex = iSkillIndex;
                    }
                }

                if (iSelectedControlValueindex != -1)
                    dsAlfaSkills.Select(iSelectedControlValueindex);

                //Set the skill combo data
                aCtrl.DataSet = dsAlfaSkills;

                //Preload the methodology control
                PrepareMethodologyControl(aView, _DefaultSkillControl);

            }
            catch (Exception ex)
            {
                String sErrorMessage = String.Format(ExtensionsTr.Translate("Error on loading default resource mapping : {0}"), ex.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(sErrorMessage);
                aView.ErrorState.Error = AppError.Error;
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, sErrorMessage, aView);
            }
        }

        /// <summary>
        /// User action code to update other properties onclick of the button
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnComboButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The hint names the button the user will press, which is Next in the wizard and
            // Import in the dialog.
            String sHintMessage = ExtensionsTr.Translate("All required projects and skill requests will be created upon clicking the Import button.");
            if (_bLaunchedAsWizard)
            {
                sHintMessage = ExtensionsTr.Translate("All required projects and skill requests will be created upon clicking the Next button.");
            }
            aView.CurrentSubmitMessage.SetInfo(sHintMessage);
        }

        /// <summary>
        /// User action code to get the project type to be updated on the export to Microsoft project window
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetForProjectTypeMappings(IAlfaView aView, IAlfaControl aCtrl)
        {
            var sTypeList = new AlfaProjectManagerHelper().ReadProjectStereoTypeDetails(Cntx);

            var lstProjectStereoType = new AlfaStrArray();
            // The stored value is a stereotype name, but the combo holds captions. It is
            // translated below so the saved type can be found and preselected.
            string _sStereoTypeValue = Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.TableColumnStereotype);

            for (int iIndex = 0; iIndex < sTypeList.Count; iIndex++)
            {
                if (string.IsNullOrWhiteSpace(sTypeList[iIndex].Caption)) continue;

                lstProjectStereoType.Add(sTypeList[iIndex].Caption);

                // A blank stored type skips the name-to-caption check but still lists every
                // caption.
                if (string.IsNullOrWhiteSpace(_sStereoTypeValue)) continue;

                if (string.Equals(_sStereoTypeValue, sTypeList[iIndex].Name, StringComparison.OrdinalIgnoreCase))
                {
                    _sStereoTypeValue = sTypeList[iIndex].Caption;
                }
            }

            AlfaDataSet dsProjectStereoType = Cntx.CreateStringDataSet(lstProjectStereoType, false);
            int iSelectdRow = dsProjectStereoType.FindRowIndexByValue("Name", _sStereoTypeValue);
            if (iSelectdRow != -1)
                dsProjectStereoType.Select(iSelectdRow);

            aCtrl.DataSet = dsProjectStereoType;

            //Disable the stereo type drop down control if launched from project context explorer or management exploer
            String sApplicationName;
            if (_bLaunchedAsWizard)
            {
                // In wizard mode the launching application is read from the wizard's current
                // function. Otherwise it comes from the view's activator directly.
                sApplicationName = ((AlfaWizard)((AlfaPresentationObject)aView).Activator)?.Manager.CurrentHandler.CurrentFunction.Name;
            }
            else
            {
                sApplicationName = ((AlfaPresentationObject)aView.Activator).Name;
            }

            // The project type can only be changed when launched from one of these four
            // applications. Anywhere else the combo stays read-only.
            aCtrl.Enabled = string.Equals(sApplicationName, "PRJG_Projects", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(sApplicationName, "BKT_Projects", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(sApplicationName, "PRJG_Management", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(sApplicationName, "BKT_Explorer", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// User action code to get the methodology description
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetMethodologyDescription(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The description is cleared first, so an unknown or empty methodology never leaves a
            // stale text from an earlier selection.
            SetMethodologyDescription(aCtrl, string.Empty);
            String sMethodology = GetSelectedMethodology(aView, _MppMethodologyControl);

            if (string.IsNullOrWhiteSpace(sMethodology))
            {
                return;
            }
            if (!dtMethodologyDescriptions.TryGetValue(sMethodology, out var sDescription))
            {
                return;
            }

            SetMethodologyDescription(aCtrl, sDescription);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {

        }

        /// <summary>
        /// In wizard mode, a value saved in the wizard globals under the control's name locks the
        /// control to that value. Outside wizard mode, or when no value is saved, the control stays
        /// editable.
        /// </summary>
        private void PrepareMethodologyControl(IAlfaView aView, String sControlToUpdate)
        {
            if (!_bLaunchedAsWizard) return;

            String sMethodology = (String)((AlfaWizard)((AlfaPresentationObject)aView)?.Activator)?.Globals[sControlToUpdate];
            if (string.IsNullOrWhiteSpace(sMethodology)) return;

            AlfaControl methodologyControl = aView.FindControl(sControlToUpdate) as AlfaControl;
            if (methodologyControl == null) return;

            Int32 iRowIndex = -1;
            for (int i = 0; i < methodologyControl.DataSet.Rows.Count; i++)
            {
                // This is an exact, case-sensitive match, unlike the other lookups in this class.
                // When nothing matches, the index stays -1, yet the control is still disabled.
                if (sMethodology.Equals(methodologyControl.DataSet.GetString(i, "Name")))
                {
                    iRowIndex = i;
                }
            }

            methodologyControl.Enabled = false;

            methodologyControl.DataSet.Select(iRowIndex, true);
        }

        #endregion

        #region internal Methods

        /// <summary>
        /// Throws AlfaDataGetterException, after writing to the log, when the methodology has no
        /// mapping details. Callers must therefore validate the methodology name first.
        /// </summary>
        internal AlfaMPPMatches GetUserSelectedDetails(IAlfaView aView, String sMethodology, bool bIgnoreAlfaRef = false)
        {
            //Initialize the metholodogy helper for importing the mpp file methodology details
            BriritorMPPMethodologyHelper oMPPMapping = new BriritorMPPMethodologyHelper();

            //Get the selected methodology import and export mapping details
            AlfaMPPMatches oUserSelection = oMPPMapping.GetUserSelectionMapDetails(Cntx, sMethodology, true);

            if (oUserSelection?.SelectedMppMapDetails == null)
            {
                String sMessage = String.Format(ExtensionsTr.Translate("Mapping methodology details {0} not found."), sMethodology);
                FileHelper.WriteLogs(sMessage, Cntx.LogWriter);
                throw new AlfaDataGetterException(sMessage);
            }

            //Set the default resource value to the methodology
            oUserSelection.oDefaultResource = GetDefaultSkillResource(aView);

            //Ignore the alfa reference information in MPP file for project imports
            if (bIgnoreAlfaRef)
            {
                // Blanking the custom field name makes the import skip any reference stored in the
                // plan file, so projects are created as new instead of being matched.
                oUserSelection.SelectedMppMapDetails.AdditionalExportInfo.MppCustomFieldName = string.Empty;
            }

            return oUserSelection;
        }

        /// <summary>
        /// Returns an empty string when all required inputs are present. Otherwise it returns one
        /// message listing the captions of the missing fields, with the file control first.
        /// </summary>
        internal String ValidateUserInput(IAlfaView aView, String sMethodology, UploadedFilesArray oFileArray)
        {
            //Validate certain user input values after user selection form is submitted
            String sNotAvailable = ValidateUserInput(aView, sMethodology);

            String sSelFileMissing = string.Empty;

            //Check for the entity methodology details match
            IAlfaControl fileControl = aView.FindControl("flSelMPPFiles");
            // The file field counts as missing only when the view actually has a file control, so
            // views without one never fail on it.
            if (fileControl != null && oFileArray == null)
            {
                sSelFileMissing = ExtensionsTr.Tr(fileControl.Caption);
            }

            if (!string.IsNullOrWhiteSpace(sNotAvailable) || !string.IsNullOrWhiteSpace(sSelFileMissing))
            {
                String sMessage = ExtensionsTr.Translate("The following mandatory field(s) are missing:");
                if (!string.IsNullOrWhiteSpace(sSelFileMissing))
                {
                    sMessage = sMessage + "\r\n" + sSelFileMissing;
                }
                if (!string.IsNullOrWhiteSpace(sNotAvailable))
                {
                    sMessage = sMessage + "\r\n" + sNotAvailable;
                }
                return sMessage;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the view has no skill control, which callers treat as "not required"
        /// rather than "missing".
        /// </summary>
        internal AlfaReference GetDefaultSkillResource(IAlfaView aView)
        {
            //Get the default resource to be used
            BriritorMPPMethodologyHelper oMappingHelper = new BriritorMPPMethodologyHelper();
            object objSkillCtrl = aView.FindControl(_DefaultSkillControl);
            //If the skill control is not found
            if (objSkillCtrl == null)
            {
                return null;
            }

            AlfaDataSet dsDataSet = aView.GetControlDataSet(_DefaultSkillControl);
            String sSkillname = aView.GetControlValue(_DefaultSkillControl);

            return oMappingHelper.GetSkillReference(dsDataSet, sSkillname);
        }

        /// <summary>
        /// Keeps only the mappings whose level is at or below the selected stereotype and renumbers
        /// them from zero. For example, if the selection maps to level 2 of levels 0..4, the result
        /// holds the old levels 2, 3 and 4 as levels 0, 1 and 2. With no match, or an empty
        /// selection, the input list is returned unchanged.
        /// </summary>
        internal List<StereoTypeMapping> GetUpdateStreotypeMappings(IAlfaView aView, List<StereoTypeMapping> lstStreoTypeDetails,
                                                                    String sSelStereoType)
        {
            List<StereoTypeMapping> lstUpdateMapping = new List<StereoTypeMapping>();

            //Get the current selected stereo type
            String sCurSelStereotype = GetSeletedStereoType(aView, sSelStereoType);
            int iStreoIndx = -1;

            //Streotype combo is not yet loaded
            lstStreoTypeDetails.ForEach(item =>
            {
                // If several mappings share the name, the last one's level wins because the loop
                // does not break.
                if (string.Equals(sCurSelStereotype, item.StereoTypeName, StringComparison.OrdinalIgnoreCase))
                {
                    iStreoIndx = item.MappingLevelID;
                }
            });
            if (iStreoIndx == -1) return lstStreoTypeDetails;

            int iNewLevel = -1;
            lstStreoTypeDetails.ForEach(item =>
            {
                // The renumbering follows list order, not level order. The input is therefore
                // expected to be sorted by MappingLevelID already.
                if (item.MappingLevelID < iStreoIndx) return;
                lstUpdateMapping.Add(new StereoTypeMapping
                {
                    MappingLevelID = ++iNewLevel,
                    StereoTypeName = item.StereoTypeName,
                    StereoTypeStatus = item.StereoTypeStatus
                });
            });
            return lstUpdateMapping;
        }

        /// <summary>
        /// Get the seleted sterotype
        /// </summary>
        /// <param name="aView"></param>
        /// <returns></returns>
        private String GetSeletedStereoType(IAlfaView aView, String sSelStereoType)
        {
            // Accepts either a caption or a name and returns the name. Input that matches neither
            // is returned as it was given.
            if (string.IsNullOrWhiteSpace(sSelStereoType)) return string.Empty;

            //Convert back the sSelStereoType to caption for read operation
            AlfaProjectManagerHelper oProjHelper = new AlfaProjectManagerHelper();
            var sStereoTypes = oProjHelper.ReadProjectStereoTypeDetails(Cntx);
            for (int iIndex = 0; iIndex < sStereoTypes.Count; iIndex++)
            {
                if (string.Equals(sSelStereoType, sStereoTypes[iIndex].Caption, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(sSelStereoType, sStereoTypes[iIndex].Name, StringComparison.OrdinalIgnoreCase))
                {
                    sSelStereoType = sStereoTypes[iIndex].Name;
                    break;
                }
            }
            return sSelStereoType;
        }

        /// <summary>
        /// Expands the upload into plain file paths. Non-zip files pass through with any extension.
        /// Zip files are extracted, and only the .mpp files inside them, in any subfolder, are
        /// kept. An empty list comes back when nothing was uploaded.
        /// </summary>
        internal List<string> GetListofFiles(IAlfaView aView, UploadedFilesArray oFileArray)
        {
            List<string> lstFiles = new List<string>();
            if (oFileArray != null)
            {
                oFileArray.ToArray().ToList().ForEach(sFileUserInput =>
                {
                    FileInfo oFileInfo = new FileInfo(sFileUserInput.PhysFilePath);
                    if (!String.Equals(oFileInfo.Extension, ".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        lstFiles.Add(sFileUserInput.PhysFilePath);
                        return;
                    }

                    //Unzip the selected zip file to get the subfiles
                    string sExtractDirUID = AlfaGuid.New();
                    // Each archive gets its own new GUID folder next to the upload, so two zips
                    // with the same inner file names cannot overwrite each other.
                    string sUnzipTargetDir = Path.Combine(oFileInfo.DirectoryName ?? string.Empty, sExtractDirUID);
                    ZipUtils.ExtractZipFile(sFileUserInput.PhysFilePath, sUnzipTargetDir, false,"");

                    //For each extracted files get the individual file path
                    DirectoryInfo oEndTargetDirInfo = new DirectoryInfo(sUnzipTargetDir);
                    FileInfo[] arMppFilesInfo = oEndTargetDirInfo.GetFiles("*", SearchOption.AllDirectories);
                    //For each extracted files get the individual file path

                    arMppFilesInfo.ToList().ForEach(item =>
                    {
                        if (File.Exists(item.FullName) && String.Equals(item.Extension, ".mpp", StringComparison.OrdinalIgnoreCase))
                        {
                            lstFiles.Add(item.FullName);
                        }
                    });
                    // The extraction folder is only registered for later removal. It must still
                    // exist while the returned paths are being imported.
                    AlfaRunTimeEnv.AddDirToDelete(sUnzipTargetDir);
                });
            }
            return lstFiles;
        }

        internal UploadedFilesArray PopulateFileArray(IAlfaView aView)
        {
            // Get the file upload control and initialize its files array
            AlfaControl oControl = aView.FindControl(_FileControl) as AlfaControl;
            if (oControl == null) return null;
            UploadedFilesArray oFileArray = oControl.UserData as UploadedFilesArray;
            return oFileArray;
        }

        /// <summary>
        /// Imports every plan file in the upload. A parent project is attached only when the view
        /// has a saved base instance (InstanceId other than -1) and this is not a sync run.
        /// Stereotype mappings are rebased to the selected project type before any file is read.
        /// </summary>
        internal void ProcessSelectedProjectFiles(IAlfaView aView, AlfaMPPMatches oUserSelection, UploadedFilesArray oFileArray, String sSelStereoType, bool bSyncMPPFile)
        {
            MppFileProjectProcessor oPrjProcessMgr = new MppFileProjectProcessor(Cntx);

            //Set the parent project for multiple file imports
            if (aView.BaseReference.InstanceId != -1 && !bSyncMPPFile)
            {
                oPrjProcessMgr.AlfaRootProjectInstance = Cntx.GetInstance(aView.BaseReference);
            }

            //Get the streo type details of the project
            oUserSelection.SelectedMppMapDetails.StereoTypeMappings = GetUpdateStreotypeMappings(aView, oUserSelection?.SelectedMppMapDetails?.StereoTypeMappings, sSelStereoType);

            //Retrieve the list of files to be retrieved
            var lstFiles = GetListofFiles(aView, oFileArray);
            //For each selected file read the MPP content and process the project
            lstFiles.ForEach(sFilePath =>
             {
                 if (!oPrjProcessMgr.ReadMppFileToAlfaInstance(oUserSelection, sFilePath)) return;
                 // With more than one file, the root instance is cleared after the first
                 // successful read, so the first file attaches to the base project and later files
                 // do not. A file whose read returns false leaves the root in place for the next
                 // file.
                 if (lstFiles.Count > 1)
                 {
                     oPrjProcessMgr.AlfaRootProjectInstance = null;
                 }
             });
            // The final project instance update runs only for multi-file imports. A single-file
            // import relies on the read call alone.
            if (lstFiles.Count > 1)
            {
                oPrjProcessMgr.UpdateProjectInstance();
            }
        }

        /// <summary>
        /// Returns a translated message when the selected project type is not among the
        /// methodology's stereotype mappings, and an empty string when it is. An empty selection
        /// resolves to an empty name, which only matches an empty mapping name.
        /// </summary>
        internal String ValidateSelectedMethodlogy(IAlfaView aView, AlfaMPPMatches oUserSelection)
        {
            //Get the selected stereo type
            String sSelProjectType = aView.GetControlValue(_cmbProjectTypeControl);
            //Get the message if there is a entity mapping mismatch
            String sNotAvailable = string.Empty;
            bool bMatchFound = false;
            // The combo shows captions, but the mappings store names, so the selection is
            // converted before it is compared.
            sSelProjectType = GetSeletedStereoType(aView, sSelProjectType);

            //Check for the selected streotype in user selection data
            oUserSelection.SelectedMppMapDetails.StereoTypeMappings.ForEach(item =>
            {
                if (string.Equals(item.StereoTypeName, sSelProjectType, StringComparison.OrdinalIgnoreCase))
                {
                    bMatchFound = true;
                }
            });
            if (!bMatchFound)
                sNotAvailable = String.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.ValidateStereotypeSelection), sSelProjectType);

            return sNotAvailable;
        }

        internal void SetMethodologyDescription(IAlfaControl alfaMetholodogyCtrl, String sDescription)
        {
            if (alfaMetholodogyCtrl == null) return;
            // Hint and Data are set together so the tooltip and the shown text never disagree.
            alfaMetholodogyCtrl.Hint = sDescription;
            alfaMetholodogyCtrl.Data = sDescription;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Read the methodology value
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="sCtrlName"></param>
        /// <returns></returns>
        private String GetSelectedMethodology(IAlfaView aView, String sCtrlName)
        {
            //Get the current methodology value
            String sMethodology = aView.GetControlValue(sCtrlName);

            //If the current methodology is not empty
            if (!string.IsNullOrWhiteSpace(sMethodology)) return sMethodology;

            //Get the value from the project data set
            var oMethodologyRef = Cntx.GetRefValue(aView.BaseReference, MPPIntegrationConstants.TableColumnIntegrationCon);

            // The fallback to the project's stored methodology applies only when the reference is
            // set and the view's base is a project. Otherwise the empty control value is returned.
            if (oMethodologyRef.IsEmpty) return sMethodology;

            //If the base reference is not a project context explorer, return empty
            if (Cntx.GetClassId(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME) != aView.BaseReference.ClassId) return sMethodology;

            sMethodology = Cntx.GetStrValue(oMethodologyRef, "Name");

            //Return the methodology value
            return sMethodology;
        }

        /// <summary>
        /// Each missing caption is prefixed with a line break, so the result can be appended
        /// directly below the header message.
        /// </summary>
        internal String ValidateUserInput(IAlfaView aView, String sMethodology)
        {
            string sNotAvailable = string.Empty;

            //Validate the methodology value
            AlfaReference oDefaultSkillRef = GetDefaultSkillResource(aView);
            if (string.IsNullOrWhiteSpace(sMethodology))
            {
                // This assumes the methodology control exists whenever the methodology is empty.
                // FindControl returning null here would throw.
                sNotAvailable = sNotAvailable + "\r\n" + ExtensionsTr.Tr(aView.FindControl(_MppMethodologyControl).Caption);
            }

            IAlfaControl oSkillCtrl = aView.FindControl(_DefaultSkillControl);
            if (oSkillCtrl != null)
            {
                if (oDefaultSkillRef == null || oDefaultSkillRef.IsEmpty)
                {
                    sNotAvailable = sNotAvailable + "\r\n" + ExtensionsTr.Tr(oSkillCtrl.Caption);
                }
            }
            return sNotAvailable;
        }

        #endregion
    }
}
