/*
 * Drives an editor assistant that maps properties of the model's project and skill-request classes
 * to MPP project and task properties. It also collects stereotype-to-status choices, resource
 * match options, language, currency, release status and an MPP template file. OnEnterView
 * deserializes the stored "Definition" XML, loads configured defaults, builds three
 * property-mapping datasets and binds them to controls. The framework then calls the
 * attribute-tagged getters to fill single controls, and rebuilds the stereotype grid once after
 * entry, cascading edits through UpdateSubSequentRows. OnExitView validates the grid, reads the
 * user's choices back into the mapping details and serializes them to "Definition" and
 * "ResourceMatchOptions".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Editor handler whose public methods are bound to view events by their attributes. The
    /// private fields carry state from OnEnterView through the control-data callbacks to OnExitView
    /// within one assistant session.
    /// </summary>
    [AlfaClassAttribute(AlfaClasses.EditorHandler)]
    public class MppPropertiesMapAssistantHandler : ADIF_AssistantHandlerBase
    {
        #region [Local Variables]
        /// <summary>
        /// Model project properties against MPP project properties. Replaced by
        /// ReadProjectMapDetails and returned by GetClassMappings for the "PROJECT" parameter.
        /// </summary>
        private AlfaDataSet _dsProjectProp = new AlfaDataSet();
        /// <summary>
        /// Skill-request properties against MPP task properties. Replaced by ReadTaskMapDetails and
        /// returned for the "TASK" parameter.
        /// </summary>
        private AlfaDataSet _dsTaskProp = new AlfaDataSet();
        /// <summary>
        /// Project properties against MPP task properties. Replaced by ReadTaskProjectMapDetails
        /// and returned for the "TASKPROJECT" parameter.
        /// </summary>
        private AlfaDataSet _dsTaskProjectProp = new AlfaDataSet();
        /// <summary>
        /// Mapping details being edited. It stays null until a non-blank Definition is loaded or
        /// OnExitView creates an empty instance, so most readers use null-conditional access.
        /// </summary>
        private MPPMappingDetails _oCurrentMppMappingDetails;
        private readonly List<MppCustomFieldDetail> _lstMppCusFieldDtls;
        /// <summary>
        /// Configured default mappings read from the "MPPDefaultMappings" XML object.
        /// ReadDefaultMPPMappings can set this to null when that object has no XML.
        /// </summary>
        private MPPMappingDetails _MPPDefaultMapping = new MPPMappingDetails();
        /// <summary>
        /// Name of the file control whose selected file name is stored as the custom-field source
        /// file.
        /// </summary>
        private string ctrlName_SelectMPPForCustomFields = "flsSelectMPPForCustomFields";
        /// <summary>
        /// Name of the file control used to upload an MPP template. It is read by the upload,
        /// validation and extension checks.
        /// </summary>
        private string ctrlName_selMPPTemplate = "selMPPTemplate";
        /// <summary>
        /// Created in OnEnterView. It supplies the data type mappings and resource match options,
        /// so it must exist before any method that reads them.
        /// </summary>
        private MPPConfigurationHelper _oMPPConfig;
        /// <summary>
        /// Stereotype-to-status grid. It is an empty dataset after OnEnterView and is rebuilt by
        /// GetStereotypeStatus.
        /// </summary>
        private AlfaDataSet _oAlfaStereotypeDataSet;
        /// <summary>
        /// Set at the end of OnEnterView and cleared after the first grid build. Later presentation
        /// requests then get the existing grid back, with the user's edits kept.
        /// </summary>
        private bool _bOnInit = false;
        /// <summary>
        /// Set once the user presses the template file button. ValidateTemplateFile then rejects a
        /// name that already exists in the templates folder.
        /// </summary>
        private bool _bUserChangedTemplateFile = false;
        /// <summary>
        /// Value of the first row of the template list, which stands for the default template
        /// rather than an uploaded document.
        /// </summary>
        private string sDefaultTemplateRef = "Default";
        /// <summary>
        /// Templates uploaded during this session, by document reference and name.
        /// GetMPPTemplatFiles lists them, and ValidateTemplateFile rejects a second upload of the
        /// same name.
        /// </summary>
        private Dictionary<AlfaReference, string> _dtUploadedFiles = new Dictionary<AlfaReference, string>();
        /// <summary>
        /// Templates folder cached by GetMppFolder, so the lookup or creation runs at most once per
        /// handler instance.
        /// </summary>
        private DocNodeInfo _dtInfoTemplateDirectory = null;
        /// <summary>
        /// One-row dataset holding "NA". Stereotype and status cells use it as their choice list
        /// when no real choices apply.
        /// </summary>
        private AlfaDataSet _oNaDataSet;
        #endregion

        /// <summary>
        /// Returns a fresh ErrorState, so starting the assistant does no preprocessing here.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme oScheme)
        {
            return new ErrorState();
        }


        /// <summary>
        /// Prepares the assistant. The order matters: the NA dataset, config helper and grid
        /// placeholder must exist before later callbacks use them. Defaults must be read before the
        /// property datasets are built, because FillUpWithClassesProperties reads them. Any
        /// exception is turned into a translated error on the view and shown in the message
        /// control.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnEnterView)]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The NA list is created with one row, selected and given the value "NA", so cells
                // that use it show NA as their current choice.
                _oNaDataSet = Cntx.CreateStringDataSet(new AlfaStrArray { "NA" }, false, false, false);
                _oNaDataSet.Select(0, true);
                _oNaDataSet.SetValue(0, "Name", "NA");
                string sMppMappingData = Cntx.GetStrValue(aView.BaseReference, "Definition");
                _oMPPConfig = new MPPConfigurationHelper(Cntx);
                _oAlfaStereotypeDataSet = Cntx.CreateDataSet();

                // With a blank Definition the current details stay null, and the datasets below
                // are built without saved proposals or custom fields.
                if (!string.IsNullOrWhiteSpace(sMppMappingData))
                {
                    _oCurrentMppMappingDetails = new MPPMappingDetails();
                    _oCurrentMppMappingDetails = XmlHelper.Deserialize<MPPMappingDetails>(sMppMappingData);
                }
                // Must run before ReadInitialMaptoDataSet, which builds the rows from these
                // defaults.
                ReadDefaultMPPMappings();
                ReadInitialMaptoDataSet(aView, _oCurrentMppMappingDetails?.MppCustomFieldInfo?.MppCustomFields);
                CheckForMPPExtensions(aView);
                UpdateMatchAlias(aView);
                // Only a previously saved definition can hold match properties that no longer fit
                // the current configuration, so the check is skipped for a new one.
                if (!string.IsNullOrWhiteSpace(sMppMappingData))
                {
                    CheckForChangeInMatchProperty(aView);
                }
                // Allows exactly one rebuild of the stereotype grid on the next
                // GetStereotypeStatus call.
                _bOnInit = true;
            }
            catch (Exception oexp)
            {
                // The exception is recorded first, then replaced by a readable message, and the
                // error level is forced to Error.
                aView.ErrorState.Set(oexp, AppError.Error);
                string trMesg = string.Format(ExtensionsTr.Translate("Error on loading Microsoft Project Plan mapping assistant : {0}", true), oexp.GetCombinedMessageFromAllExceptions());
                aView.ErrorState.SetError(trMesg);
                aView.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
            }
        }

        /// <summary>
        /// Hands out one of the three mapping datasets based on the control's parameter, compared
        /// case-insensitively through ToUpper. Any other parameter returns without touching the
        /// presentation object's DataSet.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetPresentationData)]
        public void GetClassMappings(AlfaPresentationDataSet anObject)
        {
            // For example, a parameter of "TaskProject" becomes "TASKPROJECT" and gets
            // _dsTaskProjectProp.
            switch (anObject.ControlParameters.ToUpper())
            {
                case "PROJECT":
                    {
                        anObject.DataSet = _dsProjectProp;
                        break;
                    }
                case "TASK":
                    {
                        anObject.DataSet = _dsTaskProp;
                        break;
                    }
                case "TASKPROJECT":
                    {
                        anObject.DataSet = _dsTaskProjectProp;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Fills the search-pattern list from an enum's values. It returns silently when the enum
        /// is missing.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetMatchPatterns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaEnum oTempEnum = Cntx.ModelSource.EnumManager.FindEnum(MPPIntegrationConstants.MPP_ENUM_SEARCHMATCHPATTERN);
                if (oTempEnum == null)
                {
                    return;
                }
                AlfaStrArray oTMatchPatternArray = new AlfaStrArray();
                foreach (string sEnumVal in oTempEnum.Content)
                {
                    oTMatchPatternArray.Add(sEnumVal);
                }
                var oShowSearchPattern = Cntx.CreateStringDataSet(oTMatchPatternArray, false, false, false);
                // The stored value is looked up as a translated value. When it is not found, index
                // -1 falls back to the first entry, and that entry's native value is written back.
                // The stored value therefore ends up as a valid enum value, for example the first
                // one when nothing was saved.
                int index = oTempEnum.GetTranslatedValueIndex(Cntx.GetStrValue(aView.BaseReference, aCtrl.Name));
                index = (index == -1) ? 0 : index;
                aCtrl.Enabled = true;
                Cntx.PutValue(aView.BaseReference, aCtrl.Name, oTempEnum.GetNativeValue(index));
                oShowSearchPattern.TranslateEnumValues("Name");
                oShowSearchPattern.Select(index, true);
                aCtrl.DataSet = oShowSearchPattern;
            }
            catch (Exception oexp)
            {
                string trMesg = string.Format(ExtensionsTr.Translate("Error on loading search patterns : {0}", true), oexp.GetAllExceptions());
                aView.ErrorState.SetError(trMesg);
                aView.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
            }
        }

        /// <summary>
        /// Lists the match properties for the resource class named in the control's Parameters. The
        /// list holds the comma-separated Properties entries of the matching pattern, then that
        /// pattern's sub-pattern names, and the stored values are preselected.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetMatchProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                ResourceMatchOptions oMatchOptions = _oMPPConfig.GetResourceMatchOptions();
                aCtrl.Enabled = true;
                AlfaDataSet oShowMatchPropDataset = new AlfaDataSet("Name");
                oMatchOptions?.MatchPatterns.ForEach(item =>
                {
                    if (!string.Equals(item.Name, aCtrl.Parameters, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(item.Properties))
                    {
                        // Each entry is trimmed, so "Name, Email" yields rows "Name" and "Email".
                        // The same text is used as value and as caption.
                        item.Properties.Split(',').ToList().ForEach(p => oShowMatchPropDataset
                            .AddEmptyRow()[0].Set(p.Trim())
                            .TranslatedDatum = p.Trim());
                    }
                    // When MatchPattern is null, the lifted comparison is false, and the
                    // null-conditional chain below then does nothing.
                    if (item.Patterns?.MatchPattern?.Count <= 0)
                    {
                        return;
                    }

                    item.Patterns?.MatchPattern?
                        .ForEach(iPattern => oShowMatchPropDataset
                            .AddEmptyRow()[0].Set(iPattern.Name.Trim())
                            .TranslatedDatum = Tr.TranslateMM(iPattern.Name.Trim()));
                });
                AlfaStrArray oSelProp = new AlfaStrArray();
                AlfaValue oTmpVal = Cntx.GetValue(aView.BaseReference, aCtrl.Name);
                // The stored value can be a string array or a single value. Both forms are reduced
                // to an array for preselection.
                if(oTmpVal.Type == AlfaValueType.StringArray)
                {
                    oSelProp= Cntx.GetStrArrayValue(aView.BaseReference, aCtrl.Name);
                }
                else
                {
                    oSelProp.Add(oTmpVal.ToString());
                }
                PreSelectDataSet(oSelProp, oShowMatchPropDataset);
                aCtrl.DataSet = oShowMatchPropDataset;
            }
            catch (Exception oexp)
            {
                string trMesg = string.Format(ExtensionsTr.Translate("Error on loading the following matching properties: {0}", true), oexp.GetAllExceptions());
                aView.ErrorState.SetError(trMesg);
                aView.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
            }
        }

        /// <summary>
        /// Builds the language list. The first row is empty, for no language. Then comes one row
        /// per culture flagged IsInstTrans, whose value is the culture's BaseCulture and whose
        /// caption is its native name.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetDataMatchLanguage(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet oShowMatchPropDataset = new AlfaDataSet("Name");
                AlfaDataSetRow aRow = oShowMatchPropDataset
                        .AddEmptyRow();
                aRow[0].Set(string.Empty).TranslatedDatum = string.Empty;
                foreach (AlfaMMCulture oCulture in Cntx.ModelSource.MultiCultureManager.MMCultures)
                {
                    if (!oCulture.IsInstTrans) { continue; }

                    aRow = oShowMatchPropDataset
                        .AddEmptyRow();
                    string cutName = oCulture.NativeName;
                    // A positive BaseCulture is passed to CultureInfo as a culture identifier, and
                    // its three-letter Windows language name is put in front of the caption.
                    if (oCulture.BaseCulture > 0)
                    {
                        cutName = new CultureInfo(oCulture.BaseCulture).ThreeLetterWindowsLanguageName + " " + cutName;
                    }
                    aRow[0].Set(oCulture.BaseCulture).TranslatedDatum = cutName;
                }
                // Only one stored value is preselected. A value not in the list leaves nothing
                // selected.
                AlfaStrArray oSelProp = new AlfaStrArray { Cntx.GetStrValue(aView.BaseReference, aCtrl.Name) };
                PreSelectDataSet(oSelProp, oShowMatchPropDataset);
                aCtrl.DataSet = oShowMatchPropDataset;
            }
            catch (Exception oexp)
            {
                string trMesg = string.Format(ExtensionsTr.Translate("Error on loading the following matching languages: {0}", true), oexp.GetAllExceptions());
                aView.ErrorState.SetError(trMesg);
                aView.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
            }
        }

        /// <summary>
        /// Lists currencies as references, captioned "Name (Symbol)". The stored currency is
        /// selected; failing that, the row whose EBC flag is set.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetAlfaCurrency(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var oProjHelper = new AlfaProjectManagerHelper();
                var oDsAlafCurrenices = oProjHelper.GetAlfaCurrencyRef(Cntx, MPPIntegrationConstants.TableColumnCurrency, "Name,Code,Symbol,EBC");
                var oAlafCurrencyDataset = new AlfaDataSet("Name");
                var iDefaultIndex = -1;
                var iSelIndex = -1;
                var oAlfaCurrency = Cntx.GetRefValue(aView.BaseReference, "AlfaCurrency");
                for (var iCnt = 0; iCnt < oDsAlafCurrenices.Rows.Count; iCnt++)
                {
                    oAlafCurrencyDataset
                        .AddEmptyRow()[0].Set(oDsAlafCurrenices[iCnt].Reference)
                        .TranslatedDatum = oDsAlafCurrenices.GetString(iCnt, "Name") + " (" + oDsAlafCurrenices.GetString(iCnt, "Symbol") + ")";
                    // Later matches overwrite earlier ones, so if several rows have EBC set, the
                    // last one becomes the default.
                    if (oDsAlafCurrenices.GetBool(iCnt, "EBC"))
                    {
                        iDefaultIndex = iCnt;
                    }
                    if (oDsAlafCurrenices[iCnt].Reference.Equals(oAlfaCurrency))
                    {
                        iSelIndex = iCnt;
                    }
                }
                // For example, with the stored currency at row 2 and EBC at row 1, row 2 is
                // selected. With no stored match, row 1 is selected.
                var iSelRowIndex = iSelIndex != -1 ? iSelIndex : iDefaultIndex;
                oAlafCurrencyDataset.Select(iSelRowIndex, true);
                aCtrl.DataSet = oAlafCurrencyDataset;
            }
            catch (Exception oexp)
            {
                string trMesg = string.Format(ExtensionsTr.Translate("Error on loading currencies : {0}", true), oexp.GetAllExceptions());
                aView.ErrorState.SetError(trMesg);
                aView.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
            }
        }

        /// <summary>
        /// Builds the release status list from the comma-separated status set of the view's object.
        /// It returns without a dataset when no status definition exists.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetReleaseStatus(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var oStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(aView.BaseReference);
                if (oStatusDef == null)
                {
                    return;
                }
                AlfaStrArray oStatusArray = new AlfaStrArray(oStatusDef.StatusSet, ',');
                AlfaDataSet dsReleaseStatus = Cntx.CreateStringDataSet(oStatusArray, false,
                    false, false);
                var sCurStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);
                // A blank status falls back to the definition's default status.
                if (string.IsNullOrWhiteSpace(sCurStatus))
                {
                    sCurStatus = oStatusDef.DefaultStatus;
                }
                if (dsReleaseStatus.Count > 0)
                {
                    // A status not in the set falls back to the first entry, and that entry is
                    // written back. The stored status therefore always belongs to a non-empty set;
                    // with an empty set it is cleared.
                    var iIndex = oStatusArray.IndexOf(sCurStatus);
                    if (iIndex == -1)
                    {
                        iIndex = 0;
                    }
                    Cntx.PutValue(aView.BaseReference, "Status", oStatusArray[iIndex]);
                    dsReleaseStatus.Select(iIndex, true);
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "Status");
                }
                // Translation runs after selection, so the values stay native while the captions
                // become translated.
                CommonUtil.TranslateMMDataSet(dsReleaseStatus);
                aCtrl.DataSet = dsReleaseStatus;
            }
            catch (Exception oexp)
            {
                string trMesg = string.Format(ExtensionsTr.Translate("Error on loading release status : {0}", true), oexp.GetAllExceptions());
                aView.ErrorState.SetError(trMesg);
                aView.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
            }
        }

        /// <summary>
        /// Builds the stereotype grid: one row per stereotype level, each with a stereotype choice
        /// and a status choice. Before OnEnterView finishes, or after the first build, the existing
        /// dataset is returned unchanged, so user edits survive repeated presentation requests.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetPresentationData)]
        public void GetStereotypeStatus(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!_bOnInit)
                {
                    anObject.DataSet = _oAlfaStereotypeDataSet;
                    return;
                }
                _oAlfaStereotypeDataSet = new AlfaDataSet();
                // Column 0 holds the stereotype name and column 1 the status. These two indexes
                // are used by every method that reads or updates the grid.
                _oAlfaStereotypeDataSet.AddColumn(MPPIntegrationTransConstants.TableColumnstereotype, AlfaValueType.String, false);
                _oAlfaStereotypeDataSet.AddColumn(MPPIntegrationTransConstants.TableColNameStatus, AlfaValueType.StringArray, false);

                int iStereoTypeColIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
                int iMppAlfaStatusColIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
                // The row count comes from the deepest stereotype hierarchy, so each level gets
                // its own row.
                int iMaxLevel = GetMaxStereotypeLevels();
                _oAlfaStereotypeDataSet.Info = new AlfaDataSetInfo();
                _oAlfaStereotypeDataSet.Info.CreateColInfo(ExtensionsTr.Tr(MPPIntegrationTransConstants.TableColumnstereotype), iStereoTypeColIndex, 30);
                _oAlfaStereotypeDataSet.Info.CreateColInfo(ExtensionsTr.Tr(MPPIntegrationTransConstants.TableColNameStatus), iMppAlfaStatusColIndex, 150);
                // Without saved stereotype mappings every row starts at NA. Otherwise the saved
                // chain is restored row by row.
                if (_oCurrentMppMappingDetails?.StereoTypeMappings == null || _oCurrentMppMappingDetails.StereoTypeMappings.Count <= 0)
                {
                    UpdateDefaultStereotype(iMaxLevel);
                }
                else
                {
                    UpdateDefaultStereotypeWithPreselection(iMaxLevel);
                }
                anObject.DataSet = _oAlfaStereotypeDataSet;
                // Clearing the flag here stops later calls from rebuilding and discarding the
                // user's selections.
                _bOnInit = false;
            }
            catch (Exception oexp)
            {
                var sErrorMessage = string.Format(ExtensionsTr.Translate("Error on loading stereotype : {0}", true), oexp.GetAllExceptions());
                anObject.View.ErrorState.SetError(sErrorMessage);
                anObject.ErrorState.Error = AppError.Error;
                base.ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, sErrorMessage, anObject.View);
            }
        }

        /// <summary>
        /// Runs when a grid cell value changes. anInfo.Row is the edited row and anInfo.Argument
        /// the newly chosen stereotype. The cell updates for that row and the rows below are
        /// collected and returned through anInfo.Tag. Objects that are not presentation datasets
        /// are ignored.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnMasterPropertyValueChanged)]
        public void PrtStererotypeUpdate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (anObject is not AlfaPresentationDataSet oPrtDataSet)
            {
                return;
            }
            var updateInfo = new AlfaDataSetUpdateInfo(oPrtDataSet.DataSet);
            AlfaReleaseStatusDef statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME);
            UpdateSubSequentRows(anInfo.Row, anInfo.Argument.ToString(), statusDef, updateInfo);
            anInfo.Tag = updateInfo;
        }

        /// <summary>
        /// Lists the MPP custom text fields. It preselects the stored field, or "Text27" when none
        /// is stored. The chosen name is written back even when it is not in the list, so the
        /// stored value is never blank afterwards.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetMppCustomField(IAlfaView aView, IAlfaControl aCtrl)
        {
            MppProjectHelper oMppHelper = new MppProjectHelper();
            var oFieldsArray = oMppHelper.GetMPPCustomTextFields();
            var oFieldsDataSet = Cntx.CreateStringDataSet(oFieldsArray, true, false, false);
            var sDefaultFieldName = Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.TableColumnMppCustomColumn, false);
            if (string.IsNullOrWhiteSpace(sDefaultFieldName))
            {
                sDefaultFieldName = "Text27";
            }
            int result = oFieldsDataSet.FindRowIndexByValue("Name", sDefaultFieldName);
            if (result != -1)
            {
                oFieldsDataSet.Select(result, true);
            }
            Cntx.PutValue(aView.BaseReference, MPPIntegrationConstants.TableColumnMppCustomColumn, sDefaultFieldName);
            aCtrl.DataSet = oFieldsDataSet;
        }

        /// <summary>
        /// Handles the template button. The flag is set before validation so that the folder
        /// duplicate check applies. A validation message is shown on submit and stops the upload;
        /// otherwise the file is uploaded and recorded in _dtUploadedFiles.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnButtonClick)]
        public virtual void FileControlEdit(IAlfaView view, IAlfaControl aCtrl)
        {
            _bUserChangedTemplateFile = true;
            string sValidationMsg = ValidateTemplateFile(view);
            if (!string.IsNullOrWhiteSpace(sValidationMsg))
            {
                view.CurrentSubmitMessage.SetError(sValidationMsg);
                return;
            }
            GetUploadFileRefence(view);
        }

        /// <summary>
        /// Lists the template choices in a fixed order: first the default template row, then the
        /// documents already in the templates folder, then the files uploaded this session. The
        /// saved template is selected by its reference string, and row 0 (the default template) is
        /// selected otherwise.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnGetControlData)]
        public void GetMPPTemplatFiles(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDocMan docManNP = new AlfaDocMan(Cntx.ModelSource);
            var dtDocNodeInfo = GetMppFolder();
            var dtDocuments = (ArrayList)docManNP.ReadDocuments(dtDocNodeInfo);
            var searchTemplateFile = GetExistingTemplateFileName(aView);
            AlfaDataSet dOshowMppTemplates = new AlfaDataSet("Name");
            AlfaDataSetRow aRow = dOshowMppTemplates.AddEmptyRow();
            aRow[0].Set(sDefaultTemplateRef).TranslatedDatum = ExtensionsTr.Translate("Default MS Project Template", true);

            dtDocuments?.ToArray().ToList().ForEach(item =>
            {
                DocNodeInfo dtDocumentInfo = (DocNodeInfo)item;
                aRow = dOshowMppTemplates.AddEmptyRow();
                aRow[0].Set(dtDocumentInfo.Reference).TranslatedDatum = dtDocumentInfo.Name;
            });
            //adding uploaded files during this session
            if (_dtUploadedFiles.Count > 0)
            {
                foreach (var oInfo in _dtUploadedFiles)
                {
                    aRow = dOshowMppTemplates.AddEmptyRow();
                    aRow[0].Set(oInfo.Key).TranslatedDatum = oInfo.Value;
                }
            }
            int rowIndex = -1;
            if (searchTemplateFile != null && !searchTemplateFile.Reference.IsEmpty)
            {
                rowIndex = dOshowMppTemplates.FindRowIndexByValue("Name", searchTemplateFile.Reference.ToRefString());
            }
            // For example, a saved reference missing from the folder leaves rowIndex at -1, so the
            // default template row is selected.
            rowIndex = rowIndex != -1 ? rowIndex : 0;
            dOshowMppTemplates.Select(rowIndex, true);
            aCtrl.DataSet = dOshowMppTemplates;
        }

        /// <summary>
        /// Saves the assistant. It runs only when the exit was accepted. The stereotype grid is
        /// validated first, the user's choices are read into the mapping details, the export info
        /// is added, and both the mapping and the current resource match options are serialized to
        /// the view object.
        /// </summary>
        [AlfaMethodAttribute(AlfaClasses.EditorHandler, AlfaMethodNames.OnExitView)]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                {
                    return;
                }
                // A stereotype chosen without a status stops the save, and the offending names are
                // reported on the view.
                var sValidationMsg = ValidateSterotypeStatusSelection(aView);
                if (!string.IsNullOrWhiteSpace(sValidationMsg))
                {
                    bRes = false;
                    aView.ErrorState.SetError(sValidationMsg);
                    return;
                }
                // A new definition starts from empty mapping details, because ReadUserSelections
                // writes into this object.
                if (_oCurrentMppMappingDetails == null)
                {
                    _oCurrentMppMappingDetails = new MPPMappingDetails();
                }
                if (!ReadUserSelections(aView))
                {
                    bRes = false;
                    return;
                }
                UpdateExportAdditionalInfo(aView);
                var sXmlString = XmlHelper.XmlSerialize(_oCurrentMppMappingDetails, null, null, false);
                Cntx.PutValue(aView.BaseReference, "Definition", sXmlString);
                // The resource match options saved here come from the configuration helper, not
                // from the view's controls.
                sXmlString = XmlHelper.XmlSerialize(_oMPPConfig.GetResourceMatchOptions(), null, null, false);
                Cntx.PutValue(aView.BaseReference, "ResourceMatchOptions", sXmlString);
                base.SetResultMessage(ExtensionsTr.Translate("Project file import completed.", true));
            }
            catch (Exception oexp)
            {
                string trMesg = string.Format(ExtensionsTr.Translate("Error on creation - {0}. ", true), oexp.GetCombinedMessageFromAllExceptions());
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, trMesg, aView);
                aView.ErrorState.SetError(trMesg);
            }
        }

        #region [Private Methods]
        /// <summary>
        /// Builds the mapping grid for one model class and one MPP class. Each visible global
        /// property of the model class gets a row with its name, caption and MPP property. The MPP
        /// property cell offers the candidates of a matching data type, and the saved mapping wins
        /// over the configured default. Returns null and writes a log entry when the model class is
        /// not found.
        /// </summary>
        private AlfaDataSet FillUpWithClassesProperties(string sAlfaClass, string sMppClass,
            List<PropertyMapping> oPropMappings, DataTypeMappings oConfDataTypeMaps,
            Dictionary<string, string> dtAsopseClsKeys, List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            var lstDefaultProperties = ReadDefaultClassesProperties(sAlfaClass, sMppClass);

            var oAlfaClass = Cntx.ModelSource.FindClassByName(sAlfaClass);
            // The callers store this null straight into the dataset field, so a missing class
            // leaves that grid without data.
            if (oAlfaClass == null)
            {
                FileHelper.WriteLogs(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectObjectCreationFailed), Cntx.LogWriter);
                return null;
            }

            AlfaDataSet dsReturnProp = Cntx.CreateDataSet();
            dsReturnProp.AddColumn(MPPIntegrationTransConstants.TableColumnname, AlfaValueType.String, true);
            dsReturnProp.AddColumn(MPPIntegrationTransConstants.TableColumnCaption, AlfaValueType.String, false);
            dsReturnProp.AddColumn(MPPIntegrationTransConstants.TableMpppropertyname, AlfaValueType.String, false);

            int iAlfaPropName = dsReturnProp.GetColIndex(MPPIntegrationTransConstants.TableColumnname);
            int iAlfaPropCaption = dsReturnProp.GetColIndex(MPPIntegrationTransConstants.TableColumnCaption);
            int iMppPropName = dsReturnProp.GetColIndex(MPPIntegrationTransConstants.TableMpppropertyname);
            dsReturnProp.Info = new AlfaDataSetInfo();
            dsReturnProp.Info.CreateColInfo(ExtensionsTr.Tr(MPPIntegrationTransConstants.TableColumnname), iAlfaPropName, 100);
            dsReturnProp.Info.CreateColInfo(ExtensionsTr.Tr(MPPIntegrationTransConstants.TableColumnCaption), iAlfaPropCaption, 100);
            dsReturnProp.Info.CreateColInfo(ExtensionsTr.Tr(MPPIntegrationTransConstants.TableMpppropertyname), iMppPropName, 100);
            AlfaPropertyArray alfaPropArray = new AlfaPropertyArray(oAlfaClass.GlobalProperties);
            var oProplist = GetMPPClassProperties(sMppClass);
            // Aliases of the saved custom fields are added to the MPP property names, so they can
            // be offered like built-in properties when their field type matches.
            if (lstMppCusFieldDtls != null && lstMppCusFieldDtls.Count > 0)
            {
                lstMppCusFieldDtls.ForEach(item => oProplist.Add(item.PropertyAliasName));
            }
            for (int iClsProp = 0; iClsProp < alfaPropArray.Count; iClsProp++)
            {
                var alfatype = alfaPropArray[iClsProp].Type;
                string oAlfapropName = alfaPropArray[iClsProp].Name;
                PropertyMapping oConfigProp = lstDefaultProperties?.Find(item => string.Equals(item.BriritorProperty, oAlfapropName, StringComparison.OrdinalIgnoreCase));
                // Reference-typed properties are hidden unless the configured defaults list them
                // and mark them visible.
                if (alfatype is (AlfaValueType.Reference or AlfaValueType.Reference) &&
                    (oConfigProp == null || !oConfigProp.IsVisible))
                {
                    continue;
                }
                // Properties that the defaults mark invisible are never shown.
                if (oConfigProp != null && !oConfigProp.IsVisible)
                {
                    continue;
                }
                PropertyMapping oProposed = oPropMappings?.Find(item => string.Equals(item.BriritorProperty, oAlfapropName, StringComparison.OrdinalIgnoreCase));
                // Candidates are limited to MPP properties whose field type is mapped to this
                // property's data type. NA is always offered first.
                var lstMppProps = FilterMppPropList(oProplist, alfatype, oConfDataTypeMaps, dtAsopseClsKeys);
                var dsMppProperties = Cntx.CreateStringDataSet(lstMppProps, true, false, false);
                bool bIsMPPPropDisabled = false;
                bool bIsMPPPropVisible = true;
                AlfaDataSetRow oRow = dsReturnProp.AddEmptyRow();
                oRow.Values[iAlfaPropName].Set(oAlfapropName);
                string sPropCaption = Cntx.GetPropertyCaption(oAlfaClass.Name, alfaPropArray[iClsProp].Name, false);
                oRow.Values[iAlfaPropCaption].Set(sPropCaption);
                //Setting empty row in case if there is not match found
                if (lstMppProps.Count <= 0)
                {
                    oRow.Values[iMppPropName].Set(MPPIntegrationTransConstants.NoMatch);
                    oRow.CreateCellInfo(iMppPropName, true);
                    continue;
                }
                // A read-only default with an external property fixes the cell to that value. For
                // example, a read-only entry mapping to "Name" shows "Name" and gets no choice
                // list.
                if (oConfigProp != null)
                {
                    bIsMPPPropDisabled = oConfigProp.IsReadOnly;
                    bIsMPPPropVisible = oConfigProp.IsVisible;
                    if (!string.IsNullOrWhiteSpace(oConfigProp.ExternalProperty) && bIsMPPPropDisabled)
                    {
                        oRow.Values[iMppPropName].Set(oConfigProp.ExternalProperty);
                    }
                }
                // Only editable cells get the candidate list as a drop-down. The read-only flag is
                // applied to every cell.
                if (!bIsMPPPropDisabled)
                {
                    oRow.CreateCellInfo(iMppPropName, dsMppProperties);
                }
                oRow.CreateCellInfo(iMppPropName, bIsMPPPropDisabled);
                oRow.IsExpanded = bIsMPPPropVisible;
                int iDefaultSelIndex = -1;
                // The saved mapping takes precedence over the configured default. For example,
                // saved "Text1" against default "Name" shows "Text1". A value that is not among
                // the candidates is still written, but nothing in the list is selected.
                if (oProposed?.ExternalProperty != null)
                {
                    iDefaultSelIndex = dsMppProperties.FindRowIndexByValue("Name", oProposed.ExternalProperty);
                    oRow.Values[iMppPropName].Set(oProposed.ExternalProperty);
                }
                else if (oConfigProp?.ExternalProperty != null)
                {
                    iDefaultSelIndex = dsMppProperties.FindRowIndexByValue("Name", oConfigProp.ExternalProperty);
                    oRow.Values[iMppPropName].Set(oConfigProp.ExternalProperty);
                }
                if (iDefaultSelIndex != -1)
                {
                    dsMppProperties.Select(iDefaultSelIndex, true);
                }
            }
            return dsReturnProp;
        }

        /// <summary>
        /// Collects the property mappings of every default class mapping whose model and external
        /// class names both match, ignoring case. Entries from several matching mappings are all
        /// added. Returns an empty list when no defaults are loaded.
        /// </summary>
        private List<PropertyMapping> ReadDefaultClassesProperties(string sAlfaClass, string sMppClass)
        {
            //This list is for default property values mapped in config file to make them view only properties
            var lstDefaultProperties = new List<PropertyMapping>();
            _MPPDefaultMapping?.ClassPropertyMappings.ForEach(item =>
            {
                if (!string.Equals(item.BriritorClass, sAlfaClass, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(item.ExternalClass, sMppClass, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                item.PropertiesMap.ForEach(iProp => lstDefaultProperties.Add(iProp));
            });
            return lstDefaultProperties;
        }
        /// <summary>
        /// Loads the default mappings. A missing XML object leaves the previous value in place. An
        /// object without XML sets the defaults to null, and readers then get empty lists.
        /// </summary>
        private void ReadDefaultMPPMappings()
        {
            var oAlfaObject = CommonUtils.GetXmlObject(Cntx, "MPPDefaultMappings");
            if (oAlfaObject == null)
            {
                return;
            }
            var sXMLStr = oAlfaObject.XmlDef;
            _MPPDefaultMapping = new MPPMappingDetails();
            _MPPDefaultMapping = sXMLStr != null ? XmlHelper.XmlDeserialize<MPPMappingDetails>(sXMLStr) : null;
        }
        
        /// <summary>
        /// The MPP processor supplies the property names of the given MPP class.
        /// FillUpWithClassesProperties appends custom field aliases to that list.
        /// </summary>
        private AlfaStrArray GetMPPClassProperties(string sClassName)
        {
            MppFileProjectProcessor mppProcessor = new MppFileProjectProcessor(Cntx);
            return mppProcessor.GetMppClassPropertiesList(sClassName);
        }

        /// <summary>
        /// Rebuilds the stereotype mappings and class property mappings from the grid and controls.
        /// Earlier lists in the current details are replaced, not merged.
        /// </summary>
        private bool ReadUserSelections(IAlfaView aView)
        {
            _oCurrentMppMappingDetails.StereoTypeMappings = new List<StereoTypeMapping>();
            int iStNameIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
            int iSatusIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
            for (int iRow = 0; iRow < _oAlfaStereotypeDataSet.Rows.Count; iRow++)
            {
                var sStName = _oAlfaStereotypeDataSet.Rows[iRow].GetString(iStNameIndex, false);
                var sStatus = _oAlfaStereotypeDataSet.Rows[iRow].GetString(iSatusIndex, false);
                // Rows with a blank or NA stereotype or status are skipped. MappingLevelID keeps
                // the grid row index, so keeping rows 0 and 2 gives IDs 0 and 2.
                if (string.IsNullOrWhiteSpace(sStatus) || string.IsNullOrWhiteSpace(sStName)
                    || string.Equals(sStatus, "NA", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sStName, "NA", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var stMapping = new StereoTypeMapping
                {
                    MappingLevelID = iRow,
                    StereoTypeName = sStName,
                    StereoTypeStatus = sStatus
                };
                _oCurrentMppMappingDetails.StereoTypeMappings.Add(stMapping);
            }
            // The three mappings are added in a fixed order (project, task, task-with-project),
            // each read from its own grid control.
            _oCurrentMppMappingDetails.ClassPropertyMappings = new List<ClassPropertyMapping>();
            var projectMap = new ClassPropertyMapping
            {
                BriritorClass = MPPIntegrationConstants.ALFAPROJECT_CLASSNAME,
                ExternalClass = MPPIntegrationConstants.MPPPROJECT_CLASSNAME,
                PropertiesMap = new List<PropertyMapping>()
            };
            projectMap.PropertiesMap.AddRange(ReadUserMappings(aView, MPPIntegrationConstants.CtrlName_prnProjectProperties));
            _oCurrentMppMappingDetails.ClassPropertyMappings.Add(projectMap);

            var taskMap = new ClassPropertyMapping
            {
                BriritorClass = MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME,
                ExternalClass = MPPIntegrationConstants.MPPTASK_CLASSNAME,
                PropertiesMap = new List<PropertyMapping>()
            };
            taskMap.PropertiesMap.AddRange(ReadUserMappings(aView, MPPIntegrationConstants.CtrlName_prnTaskProperties));
            _oCurrentMppMappingDetails.ClassPropertyMappings.Add(taskMap);

            var taskWithProjectMap = new ClassPropertyMapping
            {
                BriritorClass = MPPIntegrationConstants.ALFAPROJECT_CLASSNAME,
                ExternalClass = MPPIntegrationConstants.MPPTASK_CLASSNAME,
                PropertiesMap = new List<PropertyMapping>()
            };
            taskWithProjectMap.PropertiesMap.AddRange(ReadUserMappings(aView, MPPIntegrationConstants.CtrlName_prnTaskWithProjectMappings));
            _oCurrentMppMappingDetails.ClassPropertyMappings.Add(taskWithProjectMap);
            PopulateCustomFieldInfo(aView);
            return true;
        }

        /// <summary>
        /// Turns one mapping grid into model-to-MPP property pairs. Only rows with a blank MPP
        /// property are skipped, so a row set to NA is stored as it is. Returns an empty list when
        /// the control has no dataset.
        /// </summary>
        private List<PropertyMapping> ReadUserMappings(IAlfaView aView, string sCtrlName)
        {
            var lstProperties = new List<PropertyMapping>();
            var oSrcDataSet = GetDataSetUsingCtrlName(aView, sCtrlName);
            if (oSrcDataSet == null)
            {
                return lstProperties;
            }
            int iAlfaPropName = oSrcDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnname);
            int iMppPropName = oSrcDataSet.GetColIndex(MPPIntegrationTransConstants.TableMpppropertyname);
            for (int iRow = 0; iRow < oSrcDataSet.Rows.Count; iRow++)
            {
                var sMPPUserProperty = oSrcDataSet.Rows[iRow].GetString(iMppPropName, false);
                if (string.IsNullOrWhiteSpace(sMPPUserProperty))
                {
                    continue;
                }
                var sAlfaUserProperty = oSrcDataSet.Rows[iRow].GetString(iAlfaPropName, false);
                var propVal = new PropertyMapping
                {
                    BriritorProperty = sAlfaUserProperty,
                    ExternalProperty = sMPPUserProperty
                };
                lstProperties.Add(propVal);
            }
            return lstProperties;
        }

        /// <summary>
        /// Builds the three mapping grids and binds them to their controls. Field types come from
        /// the saved custom fields: project field types for the project grid, task field types for
        /// both grids that map to the MPP task class.
        /// </summary>
        private void ReadInitialMaptoDataSet(IAlfaView aView, List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            DataTypeMappings oConfDataTypeMaps = _oMPPConfig.GetDataTypeMappings();
            MppProjectHelper oOppHelper = new MppProjectHelper();
            var dtAsopseProjKeys = oOppHelper.GetAsposeProjectFieldType(lstMppCusFieldDtls);
            var dtAsopseTaskKeys = oOppHelper.GetAsposeTaskFieldType(lstMppCusFieldDtls);
            ReadProjectMapDetails(oConfDataTypeMaps, dtAsopseProjKeys, lstMppCusFieldDtls);
            ReadTaskMapDetails(oConfDataTypeMaps, dtAsopseTaskKeys, lstMppCusFieldDtls);
            ReadTaskProjectMapDetails(oConfDataTypeMaps, dtAsopseTaskKeys, lstMppCusFieldDtls);
            aView.FindControl(MPPIntegrationConstants.CtrlName_prnProjectProperties).DataSet = _dsProjectProp;
            aView.FindControl(MPPIntegrationConstants.CtrlName_prnTaskWithProjectMappings).DataSet = _dsTaskProjectProp;
            aView.FindControl(MPPIntegrationConstants.CtrlName_prnTaskProperties).DataSet = _dsTaskProp;
        }

        /// <summary>
        /// Passes the saved property list for the project pair as proposals. When nothing is saved
        /// the proposals are null and only the configured defaults apply.
        /// </summary>
        private void ReadProjectMapDetails(DataTypeMappings oConfDataTypeMaps, Dictionary<string, string> dtAsopseProjKeys, List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            var oProjectProperties = _oCurrentMppMappingDetails?.ClassPropertyMappings?.Find(item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase) &&
                                                                              string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase))?
                                                                              .PropertiesMap;
            _dsProjectProp = FillUpWithClassesProperties(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, MPPIntegrationConstants.MPPPROJECT_CLASSNAME,
                                                        oProjectProperties, oConfDataTypeMaps, dtAsopseProjKeys, lstMppCusFieldDtls);
        }

        /// <summary>
        /// Same lookup for the skill-request and MPP task pair, using the task field types passed
        /// in.
        /// </summary>
        private void ReadTaskMapDetails(DataTypeMappings oConfDataTypeMaps, Dictionary<string, string> dtAsopseProjKeys, List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            var oTaskProperties = _oCurrentMppMappingDetails?.ClassPropertyMappings?.Find(item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, StringComparison.OrdinalIgnoreCase) &&
                                                                            string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase))?
                                                                            .PropertiesMap;
            _dsTaskProp = FillUpWithClassesProperties(MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, MPPIntegrationConstants.MPPTASK_CLASSNAME,
                                                oTaskProperties, oConfDataTypeMaps, dtAsopseProjKeys, lstMppCusFieldDtls);
        }

        /// <summary>
        /// Same lookup for the project and MPP task pair, which shares the task field types with
        /// the task grid.
        /// </summary>
        private void ReadTaskProjectMapDetails(DataTypeMappings oConfDataTypeMaps, Dictionary<string, string> dtAsopseProjKeys,
            List<MppCustomFieldDetail> lstMppCusFieldDtls)
        {
            var oTaskProjectProperties = _oCurrentMppMappingDetails?.ClassPropertyMappings?.Find(item => string.Equals(item.BriritorClass, MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, StringComparison.OrdinalIgnoreCase) &&
                                                                            string.Equals(item.ExternalClass, MPPIntegrationConstants.MPPTASK_CLASSNAME, StringComparison.OrdinalIgnoreCase))?
                                                                            .PropertiesMap;
            _dsTaskProjectProp = FillUpWithClassesProperties(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, MPPIntegrationConstants.MPPTASK_CLASSNAME,
                                                            oTaskProjectProperties, oConfDataTypeMaps, dtAsopseProjKeys, lstMppCusFieldDtls);
        }

        /// <summary>
        /// Prefers the dataset that the view holds for the control, which carries the user's edits,
        /// over the control's own DataSet.
        /// </summary>
        private AlfaDataSet GetDataSetUsingCtrlName(IAlfaView aView, string sCrtlName)
        {
            var oDataSet = aView.GetControlDataSet(sCrtlName) ?? aView.FindControl(sCrtlName).DataSet;
            return oDataSet;
        }

        /// <summary>
        /// Picks the MPP properties whose field type suits a model data type. The configured MPP
        /// types for the type's name are collected, falling back to "string" when none are listed
        /// and UnknownTypeAsString is set. Any property whose field type equals one of those is
        /// kept. For example, a String property mapped to "string" with field "Text1" of type
        /// "string" gives ["NA", "Text1"].
        /// </summary>
        private AlfaStrArray FilterMppPropList(AlfaStrArray oProplist, AlfaValueType oAlfaType,
                                                DataTypeMappings oConfDataTypeMaps, Dictionary<string, string> dtAsopseClsKeys)
        {
            var lstConfMppType = new List<string>();
            oConfDataTypeMaps.DataType.ForEach(iAlfaType =>
            {
                if (string.Equals(iAlfaType.AdifDataType, oAlfaType.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    lstConfMppType.Add(iAlfaType.MppDataType);
                }
            });
            if (lstConfMppType.Count <= 0 && oConfDataTypeMaps.UnknownTypeAsString)
            {
                lstConfMppType.Add("string");
            }
            AlfaStrArray oMppPropArray = new AlfaStrArray { "NA" };
            lstConfMppType.ForEach(sConfMppType =>
            {
                // The type list is the outer loop, so the result is grouped by MPP type in
                // configuration order. Properties with no entry in the field-type dictionary are
                // never offered.
                oProplist.ToArray().ToList().ForEach(item =>
                {
                    if (dtAsopseClsKeys.ContainsKey(item.ToString()) && string.Equals(dtAsopseClsKeys[item.ToString()], sConfMppType, StringComparison.OrdinalIgnoreCase))
                    {
                        oMppPropArray.Add(item);
                    }
                });
            });
            return oMppPropArray;
        }

        /// <summary>
        /// Returns the first uploaded file of a file control: its physical path by default, or its
        /// file name when bGetPath is false. Returns an empty string when the control is not found
        /// or holds no files.
        /// </summary>
        private string GetSelectedFilePath(IAlfaView aView, string sFileCtrl, bool bGetPath = true)
        {
            var sFileName = string.Empty;
            if (aView.FindControl(sFileCtrl) is not AlfaControl oControl)
            {
                return string.Empty;
            }
            var selFiles = oControl?.UserData as UploadedFilesArray;
            if (selFiles?.Count > 0)
            {
                sFileName = bGetPath ? selFiles?.FirstOrDefault()?.PhysFilePath : selFiles?.FirstOrDefault()?.FileName;
            }
            return sFileName;
        }
        /// <summary>
        /// Replaces the custom field info with the chosen source file name and a copy of the custom
        /// field list. Returns without change when the list is null.
        /// </summary>
        private void PopulateCustomFieldInfo(IAlfaView aView)
        {
            if (_lstMppCusFieldDtls == null)
            {
                return;
            }
            if (_oCurrentMppMappingDetails == null)
            {
                _oCurrentMppMappingDetails = new MPPMappingDetails();
            }
            _oCurrentMppMappingDetails.MppCustomFieldInfo = new MppCustomFieldDetails
            {
                SelectedMppFileName = GetSelectedFilePath(aView, ctrlName_SelectMPPForCustomFields, false),
                MppCustomFields = new List<MppCustomFieldDetail>()
            };
            _oCurrentMppMappingDetails.MppCustomFieldInfo.MppCustomFields.AddRange(_lstMppCusFieldDtls);
        }
        /// <summary>
        /// Selects every row whose "Name" value matches one of the given values. Values with no row
        /// are ignored, and earlier selections are not cleared here.
        /// </summary>
        private void PreSelectDataSet(AlfaStrArray oSelProp, AlfaDataSet oShowMatchPropDataset)
        {
            AlfaIntArray iSelArray = new AlfaIntArray();
            oSelProp.CaseInsensitive = true;
            if (oSelProp.Count > 0)
            {
                oSelProp.ToArray().ToList().ForEach(itm =>
                {
                    int index = oShowMatchPropDataset.FindRowIndexByValue("Name", itm.ToString());
                    if (index != -1) { iSelArray.Add(index); }
                });
            }
            iSelArray.ToArray().ToList().ForEach(iSelItm =>
            {
                oShowMatchPropDataset.Select(iSelItm, true);
            });
        }
        /// <summary>
        /// Chooses the status to preselect for a stereotype. A saved mapping comes first; if
        /// several match, the last wins. Next comes the stereotype's own default status, then the
        /// project class's default. Returns empty when none is set.
        /// </summary>
        private string GetSelectedStatus(string sStereotypeName, AlfaReleaseStatusDef statusDef, AlfaReleaseStatusDef oStereotypeDef)
        {
            string sDefault = string.Empty;
            _oCurrentMppMappingDetails?.StereoTypeMappings?.ForEach(item =>
            {
                if (string.Equals(sStereotypeName, item.StereoTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    sDefault = item.StereoTypeStatus;
                }
            });
            if (string.IsNullOrWhiteSpace(sDefault))
            {
                if (!string.IsNullOrWhiteSpace(oStereotypeDef?.DefaultStatus))
                {
                    sDefault = oStereotypeDef.DefaultStatus;
                }
            }
            if (string.IsNullOrWhiteSpace(sDefault))
            {
                if (!string.IsNullOrWhiteSpace(statusDef?.DefaultStatus))
                {
                    sDefault = statusDef.DefaultStatus;
                }
            }
            return sDefault;
        }

        /// <summary>
        /// Stores the export options: the alias-match checkbox, the selected template reference
        /// (empty when none) and the custom field column. An unparsable checkbox value counts as
        /// false.
        /// </summary>
        private void UpdateExportAdditionalInfo(IAlfaView aView)
        {
            AlfaReference oTemFileRef = GetSelTemplateFileRef(aView);

            _ = bool.TryParse(aView.GetControlValue("chkMatchAlfaAlias", true), out bool bMatchAlias);
            _oCurrentMppMappingDetails.AdditionalExportInfo = new AdditionalInfo
            {
                MatchProjectAliasWithBriritorAlias = bMatchAlias,
                MppTemplateFileIDocReference = AlfaReference.IsNullOrEmpty(oTemFileRef) ? string.Empty : oTemFileRef.ToRefString()
            };
            _oCurrentMppMappingDetails.AdditionalExportInfo.MppCustomFieldName = Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.TableColumnMppCustomColumn);
        }

        /// <summary>
        /// Uploads the file from the template control into the templates folder. A document with
        /// the same name is deleted first, so the upload replaces it. The new reference and name
        /// are recorded for this session. Returns null when the control has no file name or
        /// physical path.
        /// </summary>
        private AlfaReference GetUploadFileRefence(IAlfaView aView)
        {
            var oShowFile = new AlfaDocMan(Cntx.ModelSource);
            string sFilePath = GetSelectedFilePath(aView, ctrlName_selMPPTemplate, false);
            if (string.IsNullOrWhiteSpace(sFilePath))
            {
                return null;
            }
            string sPhysFilePath = GetSelectedFilePath(aView, ctrlName_selMPPTemplate, true);
            if (string.IsNullOrWhiteSpace(sPhysFilePath))
            {
                return null;
            }
            var dtInfoFolder = GetMppFolder();
            var dtInfoDocument = oShowFile.FindDocumentByName(dtInfoFolder, sFilePath);
            if (File.Exists(sPhysFilePath))
            {
                if (!AlfaReference.IsNullOrEmpty(dtInfoDocument?.Reference))
                {
                    oShowFile.DeleteDocument(dtInfoDocument);
                }
                dtInfoDocument = oShowFile.UploadDocument(dtInfoFolder, sPhysFilePath, sFilePath, null, null);
            }
            _dtUploadedFiles.Add(dtInfoDocument.Reference, dtInfoDocument.Name);
            return dtInfoDocument.Reference;
        }

        /// <summary>
        /// Finds the Templates folder under the system document path and creates it when missing.
        /// The result is cached in a field, so later calls reuse it.
        /// </summary>
        private DocNodeInfo GetMppFolder()
        {
            if (_dtInfoTemplateDirectory != null)
            {
                return _dtInfoTemplateDirectory;
            }
            AlfaDocMan oDocMan = new AlfaDocMan(Cntx.ModelSource);
            var sFolderName = "Templates";
            var sFolderPath = "IDOC:\\SYSTEM\\";
            DocNodeInfo dtParentFolder = oDocMan.FindFolderByPath(sFolderPath);
            DocNodeInfo dtInfoFolder = oDocMan.FindFolderByPath(sFolderPath + sFolderName);
            if (dtInfoFolder == null || AlfaReference.IsNullOrEmpty(dtInfoFolder.Reference))
            {
                dtInfoFolder = oDocMan.CreateFolder(dtParentFolder, sFolderName);
            }
            _dtInfoTemplateDirectory = dtInfoFolder;
            return dtInfoFolder;
        }

        private UploadedFilesArray GetUploadedFiles(string sAlfaFileRef)
        {
            var dtDocumentInfo = MppIntegrationCommon.GetDocNodeInfo(Cntx.ModelSource, sAlfaFileRef);
            var aFilesArray = new UploadedFilesArray();
            var oUploadedFiles = new UploadedFile
            {
                FileName = dtDocumentInfo.Name,
                PhysFilePath = dtDocumentInfo.Path
            };
            aFilesArray.Add(oUploadedFiles);
            return aFilesArray;
        }

        /// <summary>
        /// Checks the extensions accepted by the template control against the platform whitelist.
        /// Extensions that are not whitelisted are shown as a warning, and loading continues.
        /// </summary>
        private void CheckForMPPExtensions(IAlfaView aView)
        {
            var lstFiles = ((aView?.FindControl(ctrlName_selMPPTemplate) as AlfaControl)?.AcceptFiles).Split(',').ToList();
            string sResult = MppIntegrationCommon.IsFileExtensionWhitelisted(Cntx.ModelSource, lstFiles);
            if (!string.IsNullOrWhiteSpace(sResult))
            {
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL,
                    string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.FileExtensionsNotWhiteListed), sResult), aView,
                    msgType: MessageType.Warning);
            }
        }

        /// <summary>
        /// Copies the saved alias-match flag into the checkbox. The flag goes through ToString and
        /// TryParse, so missing details produce an empty string and leave the box false.
        /// </summary>
        private void UpdateMatchAlias(IAlfaView aView)
        {
            var oControl = aView.FindControl("chkMatchAlfaAlias") as AlfaControl;
            bool.TryParse(_oCurrentMppMappingDetails?.AdditionalExportInfo?.MatchProjectAliasWithBriritorAlias.ToString(), out bool bValue);
            if (oControl != null)
            {
                oControl.Data = bValue.ToString();
            }
        }

        /// <summary>
        /// Returns a translated error message, or an empty string when the template is acceptable.
        /// No selected file counts as acceptable. Once the user has changed the file, a name
        /// already in the templates folder is rejected; a name uploaded this session is rejected in
        /// any case. Otherwise the MPP processor validates the file.
        /// </summary>
        private string ValidateTemplateFile(IAlfaView aView)
        {
            string sPhysFilePath = GetSelectedFilePath(aView, ctrlName_selMPPTemplate);
            if (string.IsNullOrWhiteSpace(sPhysFilePath))
            {
                return string.Empty;
            }
            var oTempDoc = new AlfaDocMan(Cntx.ModelSource);
            DocNodeInfo dtInfoFolder = GetMppFolder();
            string sFileName = GetSelectedFilePath(aView, ctrlName_selMPPTemplate, false);
            var dtInfoDocument = oTempDoc.FindDocumentByName(dtInfoFolder, sFileName);
            if (_bUserChangedTemplateFile)
            {
                if (!AlfaReference.IsNullOrEmpty(dtInfoDocument?.Reference))
                {
                    return ExtensionsTr.Tr(MPPIntegrationTransConstants.DuplicateTemplateFile);
                }
            }
            //avoid duplicate file in an input formula
            if (_dtUploadedFiles.ContainsValue(sFileName))
            {
                return ExtensionsTr.Tr(MPPIntegrationTransConstants.DuplicateTemplateFile);
            }
            AlfaReference fDocRef = new AlfaReference(_oCurrentMppMappingDetails?.AdditionalExportInfo?.MppTemplateFileIDocReference);
            // Before any user change, a saved template is downloaded to the temporary path, and
            // that copy is validated instead of the selected file.
            if (!_bUserChangedTemplateFile && !AlfaReference.IsNullOrEmpty(fDocRef))
            {
                var dtDocInfo = MppIntegrationCommon.GetDocNodeInfo(Cntx.ModelSource, _oCurrentMppMappingDetails?.AdditionalExportInfo?.MppTemplateFileIDocReference);
                var sPhysicalFile = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, dtDocInfo.Name);
                if (oTempDoc.DownloadDocument(dtDocInfo, sPhysicalFile))
                {
                    sPhysFilePath = sPhysicalFile;
                }
            }
            MppFileProjectProcessor mppProcessor = new MppFileProjectProcessor(Cntx);
            string sValidateMsg = mppProcessor.ValidateProjectTemplate(sPhysFilePath);
            return sValidateMsg;
        }

        /// <summary>
        /// This will get the maximum depth of the project stereotype hierarchy.
        /// </summary>
        /// <returns></returns>
        private int GetMaxStereotypeLevels()
        {
            AlfaProjectManagerHelper oProjMgrHelper = new AlfaProjectManagerHelper();
            ProjectStereotypeArray oArray = oProjMgrHelper.ReadProjectStereoTypeDetails(Cntx);
            int iMax = 0;
            if (oArray != null && oArray.Count <= 0)
            {
                return iMax;
            }
            for (int i = 0; i < oArray?.Count; i++)
            {
                if (oArray[i].Parents?.Count > 0)
                {
                    continue;
                }
                int iTmp = GetStereoLevel(oArray[i]);
                iMax = Math.Max(iMax, iTmp);
            }
            return iMax == -1 ? 1 : iMax;
        }

        /// <summary>
        /// This will get the stereotype levels
        /// </summary>
        /// <param name="oPrjStereoType"></param>
        /// <returns></returns>
        private int GetStereoLevel(ProjectStereotype oPrjStereoType)
        {
            int iLevel = 1;
            if (oPrjStereoType.Stereotypes.Count <= 0)
            {
                return iLevel;
            }
            int iMax = 0;
            ProjectStereotypeArray oPrjTemp = null;
            if (oPrjStereoType.Stereotypes.Count == 1)
            {
                oPrjTemp = oPrjStereoType.Stereotypes[0].Stereotypes;
            }

            for (int i = 0; i < oPrjStereoType.Stereotypes.Count; i++)
            {
                if (oPrjStereoType.Stereotypes[i].Stereotypes.Count >= iMax)
                {
                    oPrjTemp = oPrjStereoType.Stereotypes[i].Stereotypes;
                    iMax = oPrjStereoType.Stereotypes[i].Stereotypes.Count;
                }
            }
            int itempLevel = iLevel;
            if (oPrjTemp != null)
            {
                iLevel += 1;
                GetStereoLevel(oPrjTemp, ref iLevel);
            }
            iLevel = Math.Max(iLevel, itempLevel);
            return iLevel;
        }
        /// <summary>
        /// This will get the stereotype levels
        /// </summary>
        /// <param name="oPrjStereoType"></param>
        /// <param name="iLevel"></param>
        /// <returns></returns>
        private int GetStereoLevel(ProjectStereotypeArray oPrjStereoType, ref int iLevel)
        {
            ProjectStereotypeArray oPrjTemp = null;
            int iMax = 0;
            if (oPrjStereoType.Count == 1)
            {
                oPrjTemp = oPrjStereoType[0].Stereotypes;
            }

            for (int i = 0; i < oPrjStereoType.Count; i++)
            {
                if (oPrjStereoType[i].Stereotypes.Count >= iMax)
                {
                    oPrjTemp = oPrjStereoType[i].Stereotypes;
                    iMax = oPrjStereoType[i].Stereotypes.Count;
                }
            }
            int itempLevel = iLevel;
            if (oPrjTemp != null)
            {
                iLevel += 1;
                GetStereoLevel(oPrjTemp, ref iLevel);
            }
            iLevel = Math.Max(iLevel, itempLevel);
            return iLevel;
        }

        /// <summary>
        /// Builds the grid for a project with no saved stereotype mappings, with iMaxLevel rows.
        /// Every status cell starts as NA. Row 0 offers the root stereotypes. The other rows offer
        /// only NA until the cascade fills them. Stereotype cells submit the dataset on change,
        /// which is what triggers PrtStererotypeUpdate.
        /// </summary>
        private void UpdateDefaultStereotype(int iMaxLevel)
        {
            int iStNameIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
            int iSatusIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
            var oProjHelper = new AlfaProjectManagerHelper();
            ProjectStereotypeArray oPrjStereoType = oProjHelper.ReadProjectStereoTypeDetails(Cntx);
            for (int iCounter = 0; iCounter < iMaxLevel; iCounter++)
            {
                var oRow = _oAlfaStereotypeDataSet.AddEmptyRow();
                oRow.CreateCellInfo(iSatusIndex, _oNaDataSet);
                oRow.CreateCellInfo(iSatusIndex, false);
                oRow.Values[iSatusIndex].Set("NA");
                if (iCounter != 0)
                {
                    oRow.CreateCellInfo(iStNameIndex, _oNaDataSet).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    oRow.CreateCellInfo(iStNameIndex, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    oRow.Values[iStNameIndex].Set("NA");
                    continue;
                }
                var oStDataSet = GetLevelBasedStereotypes(string.Empty, oPrjStereoType);
                oRow.CreateCellInfo(iStNameIndex, oStDataSet).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                oRow.CreateCellInfo(iStNameIndex, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
            }
        }

        /// <summary>
        /// Restores the saved stereotype chain. Saved mapping N gets a row whose choices are the
        /// children of the saved stereotype N-1, with row 0 offering the roots. The saved name and
        /// status are selected when they are still offered. Remaining levels are then padded: the
        /// first padded row offers the children of the last saved stereotype, and later rows offer
        /// only NA. For example, with 3 levels and 1 saved mapping: row 0 is saved, row 1 offers
        /// children, row 2 is NA.
        /// </summary>
        private void UpdateDefaultStereotypeWithPreselection(int iMaxLevel)
        {
            int iName = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
            int iStatus = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
            AlfaProjectManagerHelper oProjHelper = new AlfaProjectManagerHelper();
            ProjectStereotypeArray oPrjStereoType = oProjHelper.ReadProjectStereoTypeDetails(Cntx);
            int iCounter = 0;
            var sPreviousStereotypeName = string.Empty;
            var statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME);
            _oCurrentMppMappingDetails.StereoTypeMappings.ForEach(item =>
            {
                var oRow = _oAlfaStereotypeDataSet.AddEmptyRow();
                AlfaDataSet oLevelBasedStereotypes;
                if (iCounter == 0)
                {
                    oLevelBasedStereotypes = GetLevelBasedStereotypes(string.Empty, oPrjStereoType);
                }
                else
                {
                    oLevelBasedStereotypes = GetLevelBasedStereotypes(sPreviousStereotypeName, oPrjStereoType);
                }
                oRow.CreateCellInfo(iName, oLevelBasedStereotypes).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                oRow.CreateCellInfo(iName, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                int iSelIndex = oLevelBasedStereotypes.FindRowIndexByValue("Name", item.StereoTypeName);
                if (iSelIndex != -1)
                {
                    oLevelBasedStereotypes.Select(iSelIndex, true);
                    oRow.Values[iName].Set(item.StereoTypeName);
                }
                var oReleaseStatusSet = GetReleaseStatusSet(item.StereoTypeName, statusDef);
                oRow.CreateCellInfo(iStatus, oReleaseStatusSet);
                oRow.CreateCellInfo(iStatus, false);
                iSelIndex = oReleaseStatusSet?.FindRowIndexByValue("Name", item.StereoTypeStatus) ?? -1;
                if (iSelIndex != -1)
                {
                    oReleaseStatusSet.Select(iSelIndex, true);
                    oRow.Values[iStatus].Set(item.StereoTypeStatus);
                }
                sPreviousStereotypeName = item.StereoTypeName;
                iCounter += 1;
            });
            // When there are as many saved mappings as levels, or more, no padding rows are added.
            if (iCounter >= iMaxLevel)
            {
                return;
            }
            for (int iLevel = iCounter; iLevel < iMaxLevel; iLevel++)
            {
                var oRow = _oAlfaStereotypeDataSet.AddEmptyRow();

                oRow.CreateCellInfo(iStatus, _oNaDataSet);
                oRow.CreateCellInfo(iStatus, false);
                if (iLevel != iCounter)
                {
                    oRow.CreateCellInfo(iName, _oNaDataSet).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    oRow.CreateCellInfo(iName, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                    oRow.Values[iName].Set("NA");
                    continue;
                }
                var oLevelBasedStereotypes = GetLevelBasedStereotypes(sPreviousStereotypeName, oPrjStereoType);
                oRow.CreateCellInfo(iName, oLevelBasedStereotypes).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                oRow.CreateCellInfo(iName, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
            }
        }

        /// <summary>
        /// Returns the stereotype choices for one grid row, with NA first. An empty current name
        /// gives root stereotypes, meaning those with zero parents. Otherwise it gives stereotypes
        /// that have a parent with that name, ignoring case. The caption falls back to the name.
        /// The last stereotype flagged IsDefaultForCapture is selected; without one, NA is
        /// selected.
        /// </summary>
        private AlfaDataSet GetLevelBasedStereotypes(string sCurrentStereotype, ProjectStereotypeArray oPrjStereoType)
        {
            AlfaDataSet oDsStereotypes = new AlfaDataSet("Name");
            oDsStereotypes.AddEmptyRow()[0].Set("NA").TranslatedDatum = "NA";
            // An empty stereotype array returns only the NA row, without selecting it.
            if (oPrjStereoType is { Count: <= 0 })
            {
                return oDsStereotypes;
            }
            var sDefaultSt = string.Empty;
            for (var iStereo = 0; iStereo < oPrjStereoType?.Count; iStereo++)
            {
                var bAdd = false;
                if (string.IsNullOrEmpty(sCurrentStereotype))
                {
                    if (oPrjStereoType[iStereo].Parents?.Count == 0)
                    {
                        bAdd = true;
                    }
                }
                else
                {
                    for (var iPar = 0; iPar < oPrjStereoType[iStereo].Parents?.Count; iPar++)
                    {
                        if (!string.Equals(oPrjStereoType[iStereo].Parents[iPar].Name, sCurrentStereotype, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        bAdd = true;
                    }
                }

                if (!bAdd)
                {
                    continue;
                }
                var oRow = oDsStereotypes.AddEmptyRow();
                var sName = !string.IsNullOrWhiteSpace(oPrjStereoType[iStereo].Caption) ? oPrjStereoType[iStereo].Caption : oPrjStereoType[iStereo].Name;
                oRow[0].Set(oPrjStereoType[iStereo].Name).TranslatedDatum = sName;
                if (!oPrjStereoType[iStereo].IsDefaultForCapture)
                {
                    continue;
                }
                sDefaultSt = oPrjStereoType[iStereo].Name;
                oRow.Values[0].Set(oPrjStereoType[iStereo].Name);
            }
            if (!string.IsNullOrWhiteSpace(sDefaultSt))
            {
                int iIndex = oDsStereotypes.FindRowIndexByValue("Name", sDefaultSt);
                oDsStereotypes.Select(iIndex, true);
            }
            else
            {
                oDsStereotypes.Select(0, true);
                oDsStereotypes.SetValue(0, "Name", "NA");
            }
            return oDsStereotypes;
        }

        /// <summary>
        /// Resets the rows from iStartRow downward. Every status cell gets the NA list. Stereotype
        /// cells below the start row also get NA, while the start row keeps the list it was just
        /// given.
        /// </summary>
        private void UpdateDatasetWithDefaultValue(AlfaDataSetUpdateInfo updateInfo, int iStartRow)
        {
            int iName = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
            int iStatus = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
            for (var iCurRowIndex = iStartRow; iCurRowIndex < updateInfo.OriginalDataSet.Rows.Count; iCurRowIndex++)
            {
                if (iCurRowIndex != iStartRow)
                {
                    updateInfo.AddCellRangeUpdate(iCurRowIndex, iName, _oNaDataSet);
                }
                updateInfo.AddCellRangeUpdate(iCurRowIndex, iStatus, _oNaDataSet);
            }
        }

        /// <summary>
        /// Returns the status choices for a stereotype. NA gets the NA list. Otherwise the
        /// definition is looked up with the project class name, a colon and the stereotype name,
        /// and its comma-separated status set is used with the preferred status from
        /// GetSelectedStatus selected. Returns null when the stereotype has no definition.
        /// </summary>
        private AlfaDataSet GetReleaseStatusSet(string stereoType, AlfaReleaseStatusDef statusDef)
        {
            if (string.Equals(stereoType, "NA", StringComparison.OrdinalIgnoreCase))
            {
                return _oNaDataSet;
            }
            AlfaDataSet dsReturn = null;
            var oStereotypeDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME + ":" + stereoType);
            var curValue = GetSelectedStatus(stereoType, statusDef, oStereotypeDef);
            if (oStereotypeDef != null)
            {
                dsReturn = Cntx.CreateStringDataSet(new AlfaStrArray(oStereotypeDef.StatusSet, ','), true, false, false);
            }
            if (dsReturn != null)
            {
                var index = dsReturn.FindRowIndexByValue("Name", curValue);
                if (index != -1)
                {
                    dsReturn.Select(index, true);
                }
            }
            return dsReturn;
        }

        /// <summary>
        /// Collects every row that has a real stereotype but a blank or NA status, using the
        /// stereotype's translated value, and joins them with ", " into a translated message.
        /// Returns empty when every chosen stereotype has a status.
        /// </summary>
        private string ValidateSterotypeStatusSelection(IAlfaView aView)
        {
            int iStNameIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
            int iSatusIndex = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
            List<string> lstErrorRows = new List<string>();
            for (int iRow = 0; iRow < _oAlfaStereotypeDataSet.Rows.Count; iRow++)
            {
                var sStName = _oAlfaStereotypeDataSet.Rows[iRow].GetString(iStNameIndex, false);
                var sStatus = _oAlfaStereotypeDataSet.Rows[iRow].GetString(iSatusIndex, false);
                if (string.IsNullOrWhiteSpace(sStName) || string.Equals(sStName, "NA", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(sStatus) || string.Equals(sStatus, "NA", StringComparison.OrdinalIgnoreCase))
                {
                    lstErrorRows.Add(_oAlfaStereotypeDataSet.Rows[iRow].GetString(iStNameIndex, true));
                }
            }
            string trMsg = string.Empty;
            if (lstErrorRows.Count > 0)
            {
                trMsg = string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.ValidateStatusSelection), string.Join(", ", lstErrorRows));
            }
            return trMsg;
        }

        /// <summary>
        /// Returning the template reference 
        /// </summary>
        /// <param name="aView"></param>
        /// <returns></returns>
        private AlfaReference GetSelTemplateFileRef(IAlfaView aView)
        {
            var oSelFileControl = aView.FindControl("cmbSelectMPPTemplate") as AlfaControl;
            if (oSelFileControl == null)
            {
                return new AlfaReference();
            }
            var sSelectedVal = string.Empty;
            if (oSelFileControl?.DataSet?.Rows?.Count > 0 && oSelFileControl?.DataSet.SelectedIndexes.Count > 0)
            {
                var idx = oSelFileControl.DataSet.SelectedIndexes[0];
                sSelectedVal = oSelFileControl.DataSet.GetValue(idx, "Name").ToString();
            }
            else
            {
                sSelectedVal = _oCurrentMppMappingDetails?.AdditionalExportInfo?.MppTemplateFileIDocReference;
            }
            return !string.IsNullOrWhiteSpace(sSelectedVal) ? new AlfaReference(sSelectedVal) : new AlfaReference();
        }

        /// <summary>
        /// Resolves the saved template reference to its document info. Returns null when the
        /// template control is missing, nothing is saved, the reference is empty, or the instance
        /// can no longer be found.
        /// </summary>
        private DocNodeInfo GetExistingTemplateFileName(IAlfaView aView)
        {
            if (!(aView?.FindControl(ctrlName_selMPPTemplate) is AlfaControl) || _oCurrentMppMappingDetails?.AdditionalExportInfo?.MppTemplateFileIDocReference == null)
            {
                return null;
            }
            AlfaReference fReference = new AlfaReference(_oCurrentMppMappingDetails.AdditionalExportInfo.MppTemplateFileIDocReference);
            if (AlfaReference.IsNullOrEmpty(fReference))
            {
                return null;
            }
            var oNodeInfo = Cntx.ModelSource.GetInstance(fReference);
            return oNodeInfo == null ? null : MppIntegrationCommon.GetDocNodeInfo(Cntx.ModelSource, fReference.ToRefString());
        }

        /// <summary>
        /// Warns when saved match properties no longer appear in the current resource match
        /// options. Each resource class combines its array value and its single value. Classes are
        /// checked in order (skill, organisation unit, person), and the first failing class shows
        /// one warning and ends the check.
        /// </summary>
        private void CheckForChangeInMatchProperty(IAlfaView aView)
        {
            AlfaStrArray lstSkillProperties = new AlfaStrArray(Cntx.GetStrArrayValue(aView.BaseReference, MPPIntegrationConstants.SkillSearchProperties));
            AlfaStrArray lstPersonPropeties = new AlfaStrArray(Cntx.GetStrArrayValue(aView.BaseReference, MPPIntegrationConstants.PersonSearchProperties));
            AlfaStrArray lstOrgaPropeties = new AlfaStrArray(Cntx.GetStrArrayValue(aView.BaseReference, MPPIntegrationConstants.OrgaUnitSearchProperties));
            lstSkillProperties.Add(Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.SkillSearchProperty));
            lstPersonPropeties.Add(Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.PersonSearchProperty));
            lstOrgaPropeties.Add(Cntx.GetStrValue(aView.BaseReference, MPPIntegrationConstants.OrgaUnitSearchProperty));
            ResourceMatchOptions oResMatchOptions = _oMPPConfig.GetResourceMatchOptions();

            if (!CheckChangeInProperties(lstSkillProperties, oResMatchOptions, MPPIntegrationConstants.ALFASKILL_CLASS))
            {
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, ExtensionsTr.Tr(MPPIntegrationTransConstants.EditResourceMatchOptions), aView, MessageType.Warning);
                return;
            }

            if (!CheckChangeInProperties(lstOrgaPropeties, oResMatchOptions, MPPIntegrationConstants.ALFAORGAUNIT_CLASS))
            {
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, ExtensionsTr.Tr(MPPIntegrationTransConstants.EditResourceMatchOptions), aView, MessageType.Warning);
                return;
            }
            if (!CheckChangeInProperties(lstPersonPropeties, oResMatchOptions, MPPIntegrationConstants.ALFAPERSON_CLASS))
            {
                ShowProcessingMessage(MPPIntegrationConstants.MPP_MESSAGECONTROL, ExtensionsTr.Tr(MPPIntegrationTransConstants.EditResourceMatchOptions), aView, MessageType.Warning);
            }
        }
        /// <summary>
        /// Returns false as soon as a non-blank value is found neither among the class's
        /// comma-separated Properties nor among its pattern names. Comparison trims both sides and
        /// ignores case. Values are skipped when the class has no match pattern, and an empty input
        /// returns true. For example, Properties "Name,Email" accepts " email " but rejects "Phone"
        /// unless a pattern has that name.
        /// </summary>
        private bool CheckChangeInProperties(AlfaStrArray oInputPropArray, ResourceMatchOptions oResMatchOptions, string sClassName)
        {
            bool bResult = true;
            for (int iSortOrder = 0; iSortOrder < oInputPropArray.Count; iSortOrder++)
            {
                string sVal = oInputPropArray[iSortOrder];
                if (string.IsNullOrWhiteSpace(sVal))
                {
                    continue;
                }
                var srcProp = oResMatchOptions.MatchPatterns.Find(item => string.Equals(item.Name, sClassName, StringComparison.OrdinalIgnoreCase));
                if (srcProp == null)
                {
                    continue;
                }
                var splitProp = (srcProp.Properties ?? string.Empty).Split(',').ToList();
                bResult = splitProp.Any(srcName => string.Equals(sVal.Trim(), srcName.Trim(), StringComparison.OrdinalIgnoreCase));
                if (!bResult)
                {
                    bResult = srcProp.Patterns.MatchPattern.Any(srcPattern => string.Equals(sVal.Trim(), srcPattern.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                }
                if (!bResult)
                {
                    return bResult;
                }
            }
            return bResult;
        }
        #endregion

        /// <summary>
        /// This will update all the subsequence rows.
        /// </summary>
        /// <param name="iCurRowIndex"></param>
        /// <param name="stereoType"></param>
        /// <param name="statusDef"></param>
        /// <param name="updateInfo"></param>
        /// <returns></returns>
        public AlfaDataSetUpdateInfo UpdateSubSequentRows(int iCurRowIndex, string stereoType,
            AlfaReleaseStatusDef statusDef, AlfaDataSetUpdateInfo updateInfo)
        {
            int iName = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColumnstereotype);
            int iStatus = _oAlfaStereotypeDataSet.GetColIndex(MPPIntegrationTransConstants.TableColNameStatus);
            var dsStatus = GetReleaseStatusSet(stereoType, statusDef);
            updateInfo.AddCellRangeUpdate(iCurRowIndex, iStatus, dsStatus);
            var oProjHelper = new AlfaProjectManagerHelper();
            ProjectStereotypeArray oPrjStereoType = oProjHelper.ReadProjectStereoTypeDetails(Cntx);
            AlfaDataSet oDsLevel = GetLevelBasedStereotypes(stereoType, oPrjStereoType);
            // The row after the edited one is the only one given new stereotype choices. When the
            // edited row is the last grid row, only its status list is updated.
            int iAddLevel = iCurRowIndex + 1;
            if (oDsLevel.Rows.Count > 0 && updateInfo.OriginalDataSet.Rows.Count > iAddLevel)
            {
                updateInfo.AddCellRangeUpdate(iAddLevel, iName, oDsLevel);
                // The stereotype selected by default in the child list decides whether the cascade
                // continues.
                stereoType = oDsLevel.GetSelectedValue(iName);
                if (!string.IsNullOrWhiteSpace(stereoType) && !string.Equals(stereoType, "NA", StringComparison.OrdinalIgnoreCase))
                {
                    UpdateSubSequentRows(iAddLevel, stereoType, statusDef, updateInfo);
                }
                else
                {
                    UpdateDatasetWithDefaultValue(updateInfo, iAddLevel);
                }
            }
            return updateInfo;
        }
    }
}
