/*
 * Drives the editor view of a data capture template. On entry it decides whether an existing
 * template is being edited, loads that template and sets which controls are visible. It then fills
 * pick lists and five detail grids (class properties, role types, indicators, life cycles and
 * generic attributes) as the view asks for them. Each grid is built by Initialize into a working
 * data set held in a field, filled from the stored template on its first fetch in edit mode, and
 * copied into a snapshot after every fetch so the next fetch can tell which Mandatory or Include
 * cells changed. Changing the class, the stereotype or the primary language throws away cached
 * grids and rebuilds them. On a confirmed exit the view's selections are written back to the base
 * instance, grid contents go to DCTUtility.InsertDetails, and in asynchronous mode table usages
 * are recorded.
 */
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Keeps per-view state in fields across the handler calls of one editor session: working grid
    /// data sets, their snapshots and one-shot refill flags. The order of calls therefore matters.
    /// A grid fetch made before a class is chosen returns without data, and the field stays null,
    /// so the next fetch tries to build the grid again.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class DCTClass_EditorHandler : DCTArtifactEditorHandler
    {
        /// <summary>
        /// Working data sets shown in the grids. Null means the set has not been built yet;
        /// ResetAll and OnStereotypeChange set them back to null so the next fetch rebuilds them
        /// through Initialize.
        /// </summary>
        private AlfaDataSet dsClassProperties;
        private AlfaDataSet dsRoleTypes;
        private AlfaDataSet dsIndicators;
        private AlfaDataSet dsLifeCycles;

        /// <summary>
        /// Snapshots of the working sets, taken at the end of each grid fetch. UpdateIncludeColum
        /// pairs live rows with snapshot rows by Tag to find which flags the user just changed; an
        /// empty snapshot turns that comparison into a no-op.
        /// </summary>
        private AlfaDataSet dsUClassProperties = new AlfaDataSet();
        private AlfaDataSet dsURoleTypes = new AlfaDataSet();
        private AlfaDataSet dsUIndicators = new AlfaDataSet();
        private AlfaDataSet dsULifeCycles = new AlfaDataSet();
        private AlfaDataSet dsUGenericAttributes = new AlfaDataSet();

        /// <summary>
        /// Responsible User and Stereotype rows of the class properties grid, remembered the first
        /// time they are found. OnGetPropertiesDetails can append them again after it has removed
        /// them. ResetAll clears them together with the rest of the grid state.
        /// </summary>
        private AlfaDataSetRow rowResUser, rowStereotype;
        /// <summary>
        /// One-shot flags, one per grid. While a flag is true and the view edits an existing
        /// template, the next fetch of that grid copies the stored template details into it and
        /// then clears the flag, so later fetches keep the user's edits. OnStereotypeChange re-arms
        /// the indicator flag.
        /// </summary>
        bool cpFillOnEdit = true;
        bool rtFillOnEdit = true;
        bool iFillOnEdit = true;
        bool lcFillOnEdit = true;
        bool gaFillOnEdit = true;
        /// <summary>
        /// Previously chosen document folder, passed unchanged to JSUtility.GetIdocDataSet together
        /// with TreeLevel.
        /// </summary>
        private AlfaReference prevIdoc = AlfaReference.Empty;
        private AlfaDataSet dsGenericAttributes;
        /// <summary>
        /// True when the base instance already exists or already has a name. It is set in
        /// OnEnterView and read by every grid fetch, by Initialize and by the language pickers.
        /// </summary>
        bool isEdit;
        /// <summary>
        /// Stored template loaded in OnEnterView; it is null for a new template or when neither
        /// lookup finds one. The refill methods query the template again into a local of the same
        /// name instead of reading this field.
        /// </summary>
        DataCaptureTemplate exDCT = null;
        private AlfaDataSet dsIdoc;
        /// <summary>
        /// Tree depth passed by ref to JSUtility.GetIdocDataSet, so whatever value that call leaves
        /// behind carries into the next OnGetData.
        /// </summary>
        int TreeLevel = 1;
        /// <summary>
        /// Result of DCTUtility.CheckFastLane, taken on view entry. It decides whether the customer
        /// checkboxes are visible and is copied into each DCTCntx that Initialize builds.
        /// </summary>
        private bool _isFastLane;



        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            string name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // An instance counts as edited when it is not new, or when it is new but already has a
            // Name. A new instance with a non-blank Name therefore still gives isEdit true: its
            // template is looked up, but the class enable check below is skipped because
            // isEditTemp is false.
            bool isEditTemp = !Cntx.IsInstanceNew(aView.BaseReference);
            isEdit = isEditTemp || !string.IsNullOrWhiteSpace(name);

            // This block runs only in edit mode. It ends by disabling the class picker whether or
            // not a template was found, so OnClassChange and its ResetAll cannot be triggered for
            // an edited template.
            if (isEdit)
            {
                // If GetDCT finds no stored template, GetActiveTrDCT is tried as a fallback. Every
                // refill method repeats the same two-step lookup.
                exDCT = DBQuery.GetDCT(Cntx, aView.BaseReference);
                if (exDCT != null && isEditTemp)
                {
                    AlfaClass alfaClass = Cntx.FindClassByName(exDCT.Class);
                    // The template's class must be enabled for data capture templates. If it is
                    // not, the error is logged and set on the view as a warning, and entry
                    // continues anyway.
                    if (!alfaClass.EnableForDataCaptureTemplates)
                    {
                        string errorMessage = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), alfaClass.Name);
                        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(errorMessage, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
                        aView.ErrorState.Set(new Exception(errorMessage), AppError.Warning);
                    }
                }
                if (exDCT == null)
                {
                    exDCT = DBQuery.GetActiveTrDCT(Cntx, aView.BaseReference);
                }

                if (exDCT != null)
                {
                    // Runs the template enable validation and shows any error text in the
                    // htmlError area; the view stays open either way.
                    var response = DataValidation.ValidateDCTEnable(Cntx, exDCT);
                    if (response != null && response.HasError)
                    {
                        ShowProcessingMessage("htmlError", response.Msg, aView, MessageType.Error);
                    }
                }
                ((AlfaControl)aView.FindControl("cbClass")).Enabled = false;
            }

            // Visibility of the validation picker depends only on the class; an empty class hides
            // it (see DisplayValidationControl).
            string aClass = Cntx.GetStrValue(aView.BaseReference, "Class");
            ((AlfaControl)aView.FindControl("ccbValidation")).Visible = DisplayValidationControl(aClass);
            // Refreshes the report parameter display on entry. OnExternalRecordProviderChange
            // refreshes it again whenever the provider changes.
            DisplayReportParameter(aView);


            // The customer indicator and customer role checkboxes are shown only in fast-lane
            // mode; the flag is also kept for Initialize.
            _isFastLane = DCTUtility.CheckFastLane(Cntx);

            if (_isFastLane)
            {
                ((AlfaControl)aView.FindControl("cbCustomerIndicator")).Visible = true;
                ((AlfaControl)aView.FindControl("cbCustomerRole")).Visible = true;
            }
            else
            {
                ((AlfaControl)aView.FindControl("cbCustomerIndicator")).Visible = false;
                ((AlfaControl)aView.FindControl("cbCustomerRole")).Visible = false;
            }

            // Loads the report array last. The class filter, sample report and master property
            // handlers read it, and Initialize refreshes it through ref.
            dctReportArray = DCTUtility.GetDCTReportArray(Cntx);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBasicData(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Lists the classes that support data capture and preselects the class stored on the
            // base instance.
            List<string> supportedClasses = Utility.GetDataCaptureSupportedClasses(Cntx);

            AlfaDataSet dsClasses = Cntx.CreateStringDataSet(new AlfaStrArray(supportedClasses), true, false);
            string val = Cntx.GetStrValue(aView.BaseReference, "Class");
            dsClasses.Select(val, true);
            aCtrl.DataSet = dsClasses;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBaseClassFilter(IAlfaView aView, IAlfaControl aCtrl)
        {
            string aClass = Cntx.GetStrValue(aView.BaseReference, "Class");

            // Without a class there is nothing to filter on, so the control keeps whatever data
            // set it already had.
            if (String.IsNullOrWhiteSpace(aClass))
                return;


            // Uses a single-entry map from the chosen class to the list ["REFSTR"] to pick the
            // matching reports from the report array, with no extra condition.
            Dictionary<string, List<string>> reportDict = new Dictionary<string, List<string>>();
            reportDict.Add(aClass, new List<string>() { "REFSTR" });

            AlfaDataSet dsClassFilter = DCTUtility.GetDCTUIReportDataSet(Cntx, dctReportArray, reportDict, Condition.None);
            aCtrl.DataSet = dsClassFilter;

            AlfaReference val = Cntx.GetRefValue(aView.BaseReference, "ClassFilter");

            // With no stored report, the filter type chooses the selection: an empty type selects
            // the first row and "All" selects the second. Any other type selects nothing here.
            if (AlfaReference.IsNullOrEmpty(val))
            {
                string classFilterType = Cntx.GetStrValue(aView.BaseReference, "ClassFilterType");
                if (String.IsNullOrWhiteSpace(classFilterType))
                {
                    dsClassFilter.Select(0, true);
                    return;
                }
                else if (classFilterType.Equals("All"))
                {
                    dsClassFilter.Select(1, true);
                    return;
                }
            }
            else
            {
                // A stored report reference is selected directly, and the filter type is not
                // consulted.
                dsClassFilter.Select(val, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSampleReport(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Follows the same steps as OnGetBaseClassFilter, but reads SampleRecord and
            // SampleFilterType instead of ClassFilter and ClassFilterType.
            string aClass = Cntx.GetStrValue(aView.BaseReference, "Class");

            if (string.IsNullOrWhiteSpace(aClass))
                return;

            Dictionary<string, List<string>> reportDict = new Dictionary<string, List<string>>();
            reportDict.Add(aClass, new List<string>() { "REFSTR" });

            AlfaDataSet dsSampleReport = DCTUtility.GetDCTUIReportDataSet(Cntx, dctReportArray, reportDict, Condition.None);
            AlfaReference val = Cntx.GetRefValue(aView.BaseReference, "SampleRecord");
            aCtrl.DataSet = dsSampleReport;
            if (AlfaReference.IsNullOrEmpty(val))
            {
                string classFilterType = Cntx.GetStrValue(aView.BaseReference, "SampleFilterType");
                if (String.IsNullOrWhiteSpace(classFilterType))
                {
                    dsSampleReport.Select(0, true);
                    return;
                }
                else if (classFilterType.Equals("All"))
                {
                    dsSampleReport.Select(1, true);
                    return;
                }
            }
            else
            {
                dsSampleReport.Select(val, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetClassStereotypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            string aClass = Cntx.GetStrValue(aView.BaseReference, "Class");

            if (string.IsNullOrWhiteSpace(aClass))
                return;

            // A class without stereotypes gets no data set, so the picker keeps what it had.
            // Otherwise the stored ClassStereotype is preselected.
            if (!Cntx.ModelSource.FindClassByName(aClass).HasStereotypes)
                return;

            AlfaDataSet dsClassStereotypes = AlfaDataSetExtensions.GetStereotypeDateSet(Cntx, aClass, true);
            string val = Cntx.GetStrValue(aView.BaseReference, "ClassStereotype");
            dsClassStereotypes.Select(val, true);
            aCtrl.DataSet = dsClassStereotypes;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetPropertiesDetails(AlfaPresentationDataSet anObject)
        {
            // The set is built only when it is missing. Unlike the role type and indicator grids,
            // an existing but empty set is not rebuilt here.
            if (dsClassProperties == null)
            {
                if (!Initialize(anObject))
                {
                    return;
                }
            }
            bool bResUser = Cntx.GetBoolValue(anObject.BaseReference, "DataLoadingUserAsRespUser");
            string sStereotype = Cntx.GetStrValue(anObject.BaseReference, "ClassStereotype");
            // Each fetch looks up the Responsible User and Stereotype rows by their Property
            // value. The ??= lines keep the first row objects seen, so those rows survive the
            // removal below.
            AlfaDataSetRow rowRespUser = dsClassProperties.FindRowByValue("Property", "ResponsibleUser");
            AlfaDataSetRow rowRespStrt = dsClassProperties.FindRowByValue("Property", "Stereotype");
            rowResUser ??= rowRespUser;
            rowStereotype ??= rowRespStrt;

            // When the data-loading user is the responsible user, the Responsible User row is
            // given the reference DCTConstants.ResUserRef and then removed by that reference. When
            // the option is turned off later, the remembered row is appended again, at the end of
            // the set, but only if it is not already present.
            if (bResUser && rowRespUser != null)
            {
                rowRespUser.Reference = DCTConstants.ResUserRef;
                dsClassProperties.RemoveRow(DCTConstants.ResUserRef);
            }
            else if (!bResUser)
            {
                if (rowResUser != null && rowRespUser == null)
                    dsClassProperties.Rows.Add(rowResUser);
            }


            // The Stereotype row follows the same pattern: it is removed while a class stereotype
            // is chosen and appended again once the stereotype is cleared.
            if (!string.IsNullOrWhiteSpace(sStereotype) && rowRespStrt != null)
            {
                rowRespStrt.Reference = DCTConstants.StereotypeRef;
                dsClassProperties.RemoveRow(DCTConstants.StereotypeRef);
            }
            else if (string.IsNullOrWhiteSpace(sStereotype))
            {
                if (rowStereotype != null && rowRespStrt == null)
                    dsClassProperties.Rows.Add(rowStereotype);
            }

            // The Mandatory/Include coupling is applied before the set is handed to the grid, by
            // comparing against the snapshot taken at the end of the previous fetch.
            UpdateIncludeColum(dsClassProperties);

            anObject.DataSet = dsClassProperties;

            // Stored details are copied in only on the first fetch in edit mode; after that the
            // rows carry the template's captions, flags and order.
            if (isEdit && cpFillOnEdit)
            {
                ReFillDCTPropertyDetails(anObject.BaseReference);
                cpFillOnEdit = false;
            }

            // The snapshot is taken last, after any refill, so the next UpdateIncludeColum
            // compares against exactly what the grid was given.
            dsUClassProperties.Clear();
            dsUClassProperties.CopyFrom(dsClassProperties);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetRoleTypeDetails(AlfaPresentationDataSet anObject)
        {
            // Rebuilt when missing or empty. Otherwise this follows the class properties flow
            // without the row removal step.
            if (dsRoleTypes == null || dsRoleTypes.Count == 0)
            {
                if (!Initialize(anObject))
                {
                    return;
                }
            }

            UpdateIncludeColum(dsRoleTypes);

            anObject.DataSet = dsRoleTypes;

            if (isEdit && rtFillOnEdit)
            {
                ReFillDCTRoleDetails(anObject.BaseReference);
                rtFillOnEdit = false;
            }


            dsURoleTypes.Clear();
            dsURoleTypes.CopyFrom(dsRoleTypes);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetIndicatorDetails(AlfaPresentationDataSet anObject)
        {
            // Same flow as the role type grid, using the indicator set, its snapshot and its own
            // refill flag.
            if (dsIndicators == null || dsIndicators.Count == 0)
            {
                if (!Initialize(anObject))
                {
                    return;
                }
            }

            UpdateIncludeColum(dsIndicators);

            anObject.DataSet = dsIndicators;

            if (isEdit && iFillOnEdit)
            {
                ReFillDCTIndicatorDetails(anObject.BaseReference);
                iFillOnEdit = false;
            }


            dsUIndicators.Clear();
            dsUIndicators.CopyFrom(dsIndicators);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetLifeCycleDetails(AlfaPresentationDataSet anObject)
        {
            // The life cycle grid gets data only while CaptureLifeCycle is set on the base
            // instance; otherwise the grid is left as it is.
            if (!Cntx.GetBoolValue(anObject.BaseReference, "CaptureLifeCycle"))
                return;

            if (dsLifeCycles == null && !Initialize(anObject))
            {
                return;
            }

            // Initialize returns true even when the presentation object's name matches none of its
            // cases, so the set is checked for null again before it is used.
            if (dsLifeCycles == null)
                return;

            UpdateIncludeColum(dsLifeCycles);

            anObject.DataSet = dsLifeCycles;


            if (isEdit && lcFillOnEdit)
            {
                ReFillLifeCycleDetails(anObject.BaseReference);
                lcFillOnEdit = false;
            }


            dsULifeCycles.Clear();
            dsULifeCycles.CopyFrom(dsLifeCycles);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCaptureLifeCycle(IAlfaView aView, IAlfaControl aCtrl)
        { }

        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public virtual void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Only the first entry of the latest update info is inspected, and a null object or
            // cell ends the handler.
            var cell = anObject?.LatestUpdateInfo?.First()?.CellInfo;

            if (anObject == null || cell == null)
                return;

            // Column 7 is where the refill writes the reference filter type, such as Stereotype or
            // Report. A change there is passed to DCTUtility.OnChangeFilterType together with the
            // report array.
            if (cell.Col == 7)
            {
                DCTUtility.OnChangeFilterType(Cntx, anObject, dctReportArray);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnResetClassProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Rebuilds the class properties set from the model through Initialize. The snapshot
            // and the refill flag are left as they are.
            AlfaControl pClassProperties = (AlfaControl)aView.FindControl("pClassProperties");
            if (pClassProperties == null)
            {
                return;
            }
            AlfaPresentationDataSet objStProp = (AlfaPresentationDataSet)pClassProperties.PresentationObject;
            Initialize(objStProp);
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnResetRoleTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl pRoleType = (AlfaControl)aView.FindControl("pRoleType");
            if (pRoleType == null)
            {
                return;
            }
            AlfaPresentationDataSet objRoleType = (AlfaPresentationDataSet)pRoleType.PresentationObject;
            Initialize(objRoleType);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnResetIndicators(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl pIndicatorType = (AlfaControl)aView.FindControl("pIndicatorType");
            if (pIndicatorType == null)
            {
                return;
            }
            AlfaPresentationDataSet objIndicatorType = (AlfaPresentationDataSet)pIndicatorType.PresentationObject;
            Initialize(objIndicatorType);
        }


        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExcludeAllClassProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Works directly on the working set field rather than on the grid's presentation
            // object; the grid shows the new values on its next fetch.
            UpdateExcludeAll(dsClassProperties);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeAllClassProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateIncludeAll(dsClassProperties);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeCustomerRole(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl pRoleType = (AlfaControl)aView.FindControl("pRoleType");
            if (pRoleType == null)
            {
                return;
            }
            AlfaPresentationDataSet objStProp = (AlfaPresentationDataSet)pRoleType.PresentationObject;
            // Initialize first rebuilds dsRoleTypes from the model, so the loop marks rows of a
            // fresh set. Columns are looked up by name here, not by position: rows whose
            // CustomerProperty is true get Include set, and other rows keep what the rebuild gave
            // them.
            if (!Initialize(objStProp))
            {
                return;
            }

            int customerRolePropColIndex = dsRoleTypes.GetColIndex("CustomerProperty");
            int includeColIndex = dsRoleTypes.GetColIndex("Include");

            foreach (var row in dsRoleTypes.Rows)
            {
                if (row.GetBool(customerRolePropColIndex))
                {
                    row.Values[includeColIndex].Set(true);
                }
            }
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeCustomerIndicator(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl pIndicatorType = (AlfaControl)aView.FindControl("pIndicatorType");
            if (pIndicatorType == null)
            {
                return;
            }
            AlfaPresentationDataSet objStProp = (AlfaPresentationDataSet)pIndicatorType.PresentationObject;
            if (!Initialize(objStProp))
            {
                return;
            }

            // Same steps as OnIncludeCustomerRole, applied to the indicator set.
            int customerRolePropColIndex = dsIndicators.GetColIndex("CustomerProperty");
            int includeColIndex = dsIndicators.GetColIndex("Include");

            foreach (var row in dsIndicators.Rows)
            {
                if (row.GetBool(customerRolePropColIndex))
                {
                    row.Values[includeColIndex].Set(true);
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExcludeAllRoleTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateExcludeAll(dsRoleTypes);
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExcludeAllRoleTypeAddhoc(IAlfaView aView, IAlfaControl aCtrl) {
            // Sets AllowAdhocCreation on every role type row. The null-conditional makes this a
            // no-op until the role type grid has been built.
            dsRoleTypes?.SetColumnValue("AllowAdhocCreation", false);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeAllRoleTypeAddhoc(IAlfaView aView, IAlfaControl aCtrl) {
            dsRoleTypes?.SetColumnValue("AllowAdhocCreation", true);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeAllRoleTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateIncludeAll(dsRoleTypes);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExcludeAllIndicators(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateExcludeAll(dsIndicators);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeAllIndicators(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateIncludeAll(dsIndicators);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetPrimaryLanguage(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The control shows UI display names. When it is empty, the previous language is used:
            // the stored template's in edit mode, or else the model's primary language. Its
            // culture name is written to PrimaryLanguage, so the base instance holds culture names
            // while the list shows display names.
            string val = aCtrl.Data;

            var model = AlfaUtils.GetPrimaryLanguage(Cntx.ModelSource);

            string prevLanguage = isEdit && exDCT != null ? exDCT.PrimaryLanguage : model.Name;
            string prevLanguageUI = isEdit && exDCT != null ? AlfaMMExtensions.GetCultureInfoUIDisplayName(Cntx, exDCT.PrimaryLanguage) : AlfaMMExtensions.GetCultureInfoUIDisplayName(model);

            AlfaDataSet dsPrimaryLang = Cntx.CreateStringDataSet(AlfaMMExtensions.GetAllCultureUIDisplayNames(Cntx), true, true);

            if (string.IsNullOrWhiteSpace(val))
            {
                dsPrimaryLang.Select(prevLanguageUI, true);
                Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", prevLanguage);
            }
            else
            {
                // A chosen display name is mapped back to its CultureInfo, and the culture's Name
                // is stored.
                dsPrimaryLang.Select(val, true);
                model = AlfaMMExtensions.GetCultureInfo(Cntx, val);
                Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", model.Name);
            }

            aCtrl.DataSet = dsPrimaryLang;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSuportedLanguage(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Depends on the primary language picker, so nothing is built until that picker has a
            // value.
            var picklistControl = (AlfaControl)aView.FindControl("cbPrimaryLanguage");
            var primaryLanguage = picklistControl.Data;
            if (string.IsNullOrWhiteSpace(primaryLanguage))
            {
                return;
            }

            CultureInfo selectedCultureInfo = AlfaMMExtensions.GetCultureInfo(Cntx, primaryLanguage);
            var langs = AlfaUtils.GetAllLanguages(Cntx.ModelSource);
            // Removes the primary language from the choices by culture name, so it cannot also be
            // picked as a supported language.
            langs.RemoveAll(s => s.Name.Equals(selectedCultureInfo.Name));
            AlfaDataSet dsLanguagesUI = Cntx.CreateStringDataSet(Utility.GetCultureInfoUIDisplayNames(langs), true, true);

            // Current selections are collected from the old data set before it is replaced, so a
            // refresh keeps the user's picks.
            AlfaStrArray selectedLanguages = new AlfaStrArray();
            if (aCtrl.DataSet != null)
            {
                foreach (AlfaDataSetRow row in aCtrl.DataSet.Rows)
                {
                    if (row.IsSelected)
                        selectedLanguages.Add(row[0].ToString());
                }
            }

            aCtrl.DataSet = dsLanguagesUI;

            // In edit mode with a stored template, the template's supported languages are selected
            // instead of the collected picks.
            AlfaStrArray dctSelectedLanguages = isEdit && exDCT != null ? AlfaMMExtensions.GetCultureInfoUIDisplayNames(Cntx, exDCT.SuportedLanguages) : selectedLanguages;

            if (!dctSelectedLanguages.IsNullOrEmpty())
            {
                foreach (string lang in dctSelectedLanguages)
                {
                    aCtrl.DataSet?.Select(lang, true);
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnClassChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // ResetAll drops every grid and the chosen stereotype, then fetches the grids again
            // for the new class.
            ResetAll(aView);
            string aClass = Cntx.GetStrValue(aView.BaseReference, "Class");
            ((AlfaControl)aView.FindControl("ccbValidation")).Visible = DisplayValidationControl(aClass);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnStereotypeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Only the indicator grid is dropped and rebuilt when the stereotype changes. In edit
            // mode its one-shot refill is re-armed, so the stored indicator details are applied to
            // the new set.
            dsIndicators = null;
            dsUIndicators.Clear();
            AlfaControl pIndicatorType = (AlfaControl)aView.FindControl("pIndicatorType");
            if (pIndicatorType == null)
            {
                return;
            }

            AlfaPresentationDataSet objStProp = (AlfaPresentationDataSet)pIndicatorType.PresentationObject;

            if (isEdit)
                iFillOnEdit = true;

            OnGetIndicatorDetails(objStProp);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnPrimaryLangChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The picked display name is converted to a culture name and stored before ResetAll,
            // because Initialize reads PrimaryLanguage from the base instance when it builds each
            // grid.
            string val = aCtrl.Data;
            string lang = AlfaMMExtensions.GetCultureInfoName(Cntx, val);
            Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", lang);
            ResetAll(aView);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Builds the list from the DCTOperations enum and selects each operation already
            // stored on the base instance.
            AlfaStrArray ops = Cntx.GetStrArrayValue(aView.BaseReference, "Operations");
            AlfaDataSet dsOps = Cntx.CreateEnumDataSet("DCTOperations", false, false);
            aCtrl.DataSet = dsOps;
            foreach (var op in ops)
            {
                dsOps.Select(op, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecutePropertyAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Each move works on the presentation object's data set; any other action name is
            // ignored.
            switch (anInfo.Name)
            {
                case "btnPropMoveUp":
                {
                    Utility.DoPropUp(anObject.DataSet);
                    break;
                }

                case "btnPropMoveDown":
                {
                    Utility.DoPropDown(anObject.DataSet);
                    break;
                }

                case "btnPropMoveToTop":
                {
                    Utility.DoPropMoveToTop(anObject.DataSet);
                    break;
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetValidation(IAlfaView aView, IAlfaControl aCtrl)
        {
            string aClass = Cntx.GetStrValue(aView.BaseReference, "Class");
            if (string.IsNullOrWhiteSpace(aClass))
                return;

            // Each stored validation flag selects or deselects its row by key. OnExitView writes
            // the row selections back to the same three properties.
            bool valLevelId = Cntx.GetBoolValue(aView.BaseReference, "ValidateLevelID");
            bool valBSDate = Cntx.GetBoolValue(aView.BaseReference, "ValidateBSDate");
            bool valIFDate = Cntx.GetBoolValue(aView.BaseReference, "ValidateIFDate");

            AlfaDataSet dsValidations = DCTValidations.GetDCTValidations(Cntx, aClass);
            dsValidations.Select("LevelID", valLevelId);
            dsValidations.Select("BSDate", valBSDate);
            dsValidations.Select("IFDate", valIFDate);
            aCtrl.DataSet = dsValidations;
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The nested editor gets its context through Globals. In edit mode the stored
            // template's filter parameters are put in first when none are present; a temporary
            // CntxDummy instance is edited instead of a real one; and ReportRef and
            // ReportParameters are then set from the view's ClassFilter and ClassFilterParams.
            if (isEdit && exDCT != null && anObject.Globals["ReportParameters"] == null)
            {
                anObject.Globals["ReportParameters"] = exDCT.ClassFilterParams;
            }
            anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");

            AlfaReference reportReference = Cntx.GetRefValue(anObject.View.BaseReference, "ClassFilter");
            anObject.Globals["ReportRef"] = reportReference.ToString();
            anObject.Globals["ReportParameters"] = Cntx.GetStrValue(anObject.View.BaseReference, "ClassFilterParams");
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // Copies whatever the nested edit left in ReportParameters back to ClassFilterParams,
            // regardless of bRes, then clears both globals so the next edit starts from the view's
            // values.
            var reportParameters = (string)anObject.Globals["ReportParameters"];
            Cntx.PutValue(anObject.View.BaseReference, "ClassFilterParams", reportParameters);
            anObject.Globals["ReportParameters"] = null;
            anObject.Globals["ReportRef"] = null;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExternalRecordProviderChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Clears ClassFilterParams after refreshing the display, so parameters from the
            // earlier selection are not carried over.
            DisplayReportParameter(aView);
            Cntx.ClearValue(aView.BaseReference, "ClassFilterParams");
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The document folder tree is loaded only for asynchronous templates. The stored
            // IDocLocation, if any, is passed along so the earlier folder can be found.
            if (!Cntx.GetBoolValue(((IAlfaView)anObject.View).BaseReference, "Async"))
                return;

            string idocFolderAttr = "IDOC Folder";
            JSUtility.GetIdocDataSet(Cntx, "Class", idocFolderAttr, anObject, dsIdoc, ref TreeLevel, isEdit, prevIdoc, exDCT?.IDocLocation);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetGenericAttrDetails(AlfaPresentationDataSet anObject)
        {
            // The generic attribute grid follows the life cycle flow and gets data only while
            // CaptureGenericAttribute is set.
            if (!Cntx.GetBoolValue(anObject.BaseReference, "CaptureGenericAttribute"))
                return;

            if (dsGenericAttributes == null && !Initialize(anObject))
            {
                return;
            }

            if (dsGenericAttributes == null)
                return;

            UpdateIncludeColum(dsGenericAttributes);

            anObject.DataSet = dsGenericAttributes;


            if (isEdit && gaFillOnEdit)
            {
                ReFillGenericAttributeDetails(anObject.BaseReference);
                gaFillOnEdit = false;
            }


            dsUGenericAttributes.Clear();
            dsUGenericAttributes.CopyFrom(dsGenericAttributes);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is written when the view is left without confirmation.
            base.OnExitView(aView, bRes);
            if (!bRes)
            {
                return;
            }

            //LOV to AlfaStrArray
            string primaryLanguage = Cntx.GetStrValue(aView.BaseReference, "PrimaryLanguage");
            // The supported language list holds display names. Selected rows are collected and
            // converted to culture names before being stored as SupportedLanguages.
            AlfaControl languageListControl = (AlfaControl)aView.FindControl("ccbSuportedLanguage");
            AlfaStrArray selectedLanguages = new AlfaStrArray();

            if (languageListControl.DataSet != null)
            {
                foreach (AlfaDataSetRow row in languageListControl.DataSet.Rows)
                {
                    if (row.IsSelected)
                        selectedLanguages.Add(row[0].ToString());
                }
            }
            AlfaStrArray selectedSupportedLanguages = AlfaMMExtensions.GetCultureInfoNames(Cntx, selectedLanguages);


            Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", primaryLanguage);
            Cntx.PutValue(aView.BaseReference, "SupportedLanguages", selectedSupportedLanguages);


            var selectedOperations = Cntx.GetStrArrayValue(aView.BaseReference, "Operations");
            Cntx.PutValue(aView.BaseReference, "Operations", selectedOperations);

            // Grid contents are read from the controls, not from the fields; these locals shadow
            // the fields of the same names.
            AlfaDataSet dsClassProperties = aView.GetControlDataSet("pClassProperties");
            AlfaDataSet dsRoleTypes = aView.GetControlDataSet("pRoleType");
            AlfaDataSet dsIndicatorType = aView.GetControlDataSet("pIndicatorType");
            AlfaDataSet dsLifeCycle = aView.GetControlDataSet("pLifeCycle");
            AlfaDataSet dsGenericAttr = aView.GetControlDataSet("pGenericAttr");

            // The selected class filter is read here; a blank value means the export usage below
            // is not recorded.
            string selectedClassFilter = aView.GetControlDataSet("cbClassFilter").GetSelectedValue(0);

            AlfaControl validationControl = (AlfaControl)aView.FindControl("ccbValidation");
            // Each validation row maps to one boolean property by its key, and rows with any other
            // key are ignored.
            if (validationControl.DataSet != null)
            {
                foreach (AlfaDataSetRow row in validationControl.DataSet.Rows)
                {
                    string key = row[0].ToString();

                    switch (key)
                    {
                        case "LevelID":
                            Cntx.PutValue(aView.BaseReference, "ValidateLevelID", row.IsSelected);
                            break;
                        case "BSDate":
                            Cntx.PutValue(aView.BaseReference, "ValidateBSDate", row.IsSelected);
                            break;
                        case "IFDate":
                            Cntx.PutValue(aView.BaseReference, "ValidateIFDate", row.IsSelected);
                            break;
                    }
                }
            }


            var isAsync = Cntx.GetBoolValue(aView.BaseReference, "Async");
            var po = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("PresentationIdoc")).PresentationObject;
            // In asynchronous mode a document folder must be chosen. The first selected row is
            // used, with GetFirstSelectedRow as a fallback, and a missing row or reference throws
            // before InsertDetails runs.
            if (isAsync && po.DataSet != null)
            {
                AlfaDataSetRow selectedRow = po.DataSet.Rows.Find(r => r.IsSelected);
                if (selectedRow == null)
                {
                    selectedRow = po.DataSet.GetFirstSelectedRow();
                }
                if (selectedRow == null || AlfaReference.IsNullOrEmpty(selectedRow.Reference))
                {
                    throw new Exception(ExtensionsTr.Translate("Select the document folder to export asynchronously.", true));
                }
                Cntx.PutValue(aView.BaseReference, "IDocLocation", selectedRow.Reference);
            }

            // One call per grid, each against the same base instance, edit flag and stored
            // template, in the order properties, roles, indicators, life cycle, generic
            // attributes.
            DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, dsClassProperties);
            DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, dsRoleTypes);
            DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, dsIndicatorType);
            DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, dsLifeCycle);
            DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, dsGenericAttr);

            if (isAsync)
            {
                // Table usage is recorded only for grids that hold rows. For example, a template
                // with property and role rows but empty indicator, life cycle and generic
                // attribute grids records usage for the class's table and for Role only.
                var isClassPropDis = dsClassProperties != null && dsClassProperties.Count > 0;
                var isRoleDis = dsRoleTypes != null && dsRoleTypes.Count > 0;
                var isIndicatorDis = dsIndicatorType != null && dsIndicatorType.Count > 0;
                var isLifeCycleDis = dsLifeCycle != null && dsLifeCycle.Count > 0;
                var isGenericAttrDis = dsGenericAttr != null && dsGenericAttr.Count > 0;
                var export = !string.IsNullOrWhiteSpace(selectedClassFilter);
                InsertTableUsage(aView.BaseReference, isClassPropDis, isRoleDis, isIndicatorDis, isLifeCycleDis, export, isGenericAttrDis);
            }
        }



        /// <summary>
        /// For each flagged grid, the existing usage of that class's table is deleted before a new
        /// one is inserted, so repeated saves replace rather than add. Properties use the
        /// template's own class; the other grids use the fixed classes Role, Indicator, TimeStatus
        /// and GENERICATTRIBUTE.
        /// </summary>
        private void InsertTableUsage(AlfaReference owner, bool hasProperty, bool hasRole, bool hasIndicator, bool hasLifeCycle, bool export, bool hasGenericAttribute)
        {
            string aClass = Cntx.GetStrValue(owner, "Class");
            AlfaClass alfaClass = Cntx.FindClassByName(aClass);
            if (hasProperty)
            {
                AlfaTableUsageManager.DeleteTableUsage(Cntx, owner, alfaClass.TechName);
                AlfaTableUsageManager.InsertTableUsage(Cntx, owner, alfaClass.TechName, 2, true);
                // With an export selected, the class's table gets a second usage with different
                // arguments, inserted after the first.
                if (export)
                {
                    AlfaTableUsageManager.InsertTableUsage(Cntx, owner, alfaClass.TechName, 1, false);
                }
            }
            if (hasRole)
            {
                alfaClass = Cntx.FindClassByName("Role");
                AlfaTableUsageManager.DeleteTableUsage(Cntx, owner, alfaClass.TechName);
                AlfaTableUsageManager.InsertTableUsage(Cntx, owner, alfaClass.TechName, 2, true);
            }
            if (hasIndicator)
            {
                alfaClass = Cntx.FindClassByName("Indicator");
                AlfaTableUsageManager.DeleteTableUsage(Cntx, owner, alfaClass.TechName);
                AlfaTableUsageManager.InsertTableUsage(Cntx, owner, alfaClass.TechName, 2, true);
            }
            if (hasLifeCycle)
            {
                alfaClass = Cntx.FindClassByName("TimeStatus");
                AlfaTableUsageManager.DeleteTableUsage(Cntx, owner, alfaClass.TechName);
                AlfaTableUsageManager.InsertTableUsage(Cntx, owner, alfaClass.TechName, 2, true);
            }
            if (hasGenericAttribute)
            {
                alfaClass = Cntx.FindClassByName("GENERICATTRIBUTE");
                AlfaTableUsageManager.DeleteTableUsage(Cntx, owner, alfaClass.TechName);
                AlfaTableUsageManager.InsertTableUsage(Cntx, owner, alfaClass.TechName, 2, true);
            }
        }


        private void ResetAll(IAlfaView aView)
        {
            // Drops all cached grids, remembered rows and snapshots, and clears ClassStereotype,
            // so the next build starts from the model with no stereotype chosen.
            dsClassProperties = null;
            dsRoleTypes = null;
            dsIndicators = null;
            dsLifeCycles = null;
            dsGenericAttributes = null;
            rowResUser = null;
            rowStereotype = null;

            dsUClassProperties.Clear();
            dsURoleTypes.Clear();
            dsUIndicators.Clear();
            dsULifeCycles.Clear();
            dsUGenericAttributes.Clear();

            Cntx.ClearValue(aView.BaseReference, "ClassStereotype");

            // Then fetches the grids again in a fixed order, and a missing panel stops the rest.
            // For example, without pRoleType neither indicators, life cycles nor generic
            // attributes are fetched again. The life cycle and generic attribute fetches still
            // return early unless their capture flags are set.
            AlfaControl pClassProperties = (AlfaControl)aView.FindControl("pClassProperties");
            if (pClassProperties == null)
            {
                return;
            }
            AlfaPresentationDataSet objStProp = (AlfaPresentationDataSet)pClassProperties.PresentationObject;
            OnGetPropertiesDetails(objStProp);

            AlfaControl pRoleType = (AlfaControl)aView.FindControl("pRoleType");
            if (pRoleType == null)
            {
                return;
            }
            AlfaPresentationDataSet objRoleType = (AlfaPresentationDataSet)pRoleType.PresentationObject;
            OnGetRoleTypeDetails(objRoleType);

            AlfaControl pIndicatorType = (AlfaControl)aView.FindControl("pIndicatorType");
            if (pIndicatorType == null)
            {
                return;
            }
            AlfaPresentationDataSet objIndicatorType = (AlfaPresentationDataSet)pIndicatorType.PresentationObject;
            OnGetIndicatorDetails(objIndicatorType);

            AlfaControl pLifeCycle = (AlfaControl)aView.FindControl("pLifeCycle");
            if (pLifeCycle == null)
            {
                return;
            }
            AlfaPresentationDataSet objLifeCycle = (AlfaPresentationDataSet)pLifeCycle.PresentationObject;
            OnGetLifeCycleDetails(objLifeCycle);

            AlfaControl pGenericAttr = (AlfaControl)aView.FindControl("pGenericAttr");
            if (pGenericAttr == null)
            {
                return;
            }
            AlfaPresentationDataSet objGenericAttr = (AlfaPresentationDataSet)pGenericAttr.PresentationObject;
            OnGetGenericAttrDetails(objGenericAttr);
        }

        private bool Initialize(AlfaPresentationDataSet anObject)
        {

            // Returns false without building anything while no class is chosen, and the calling
            // fetch then leaves its grid without data.
            if (string.IsNullOrWhiteSpace(Cntx.GetStrValue(anObject.BaseReference, "Class")))
                return false;

            // The context carries the fast-lane flag, the edit flag, the report data set and a
            // template built from the view's current values. GetDCTReportDataSet also refreshes
            // dctReportArray through ref.
            DCTCntx dtx = new DCTCntx();
            dtx.IsFastLane = _isFastLane;

            dtx.Cntx = Cntx;
            dtx.ReportDataSet = DCTUtility.GetDCTReportDataSet(Cntx, ref dctReportArray);
            dtx.DCTReportArray = dctReportArray;
            dtx.IsEdit = isEdit;

            DataCaptureTemplate dataCaptureTemplate = new DataCaptureTemplate();
            dataCaptureTemplate.Class = Cntx.GetStrValue(anObject.BaseReference, "Class");
            dataCaptureTemplate.ClassStereotype = Cntx.GetStrValue(anObject.BaseReference, "ClassStereotype");


            dataCaptureTemplate.DataLoadingUserAsRespUser = Cntx.GetBoolValue(anObject.BaseReference, "DataLoadingUserAsRespUser");
            dataCaptureTemplate.CaptureLifeCycle = Cntx.GetBoolValue(anObject.BaseReference, "CaptureLifeCycle");
            dataCaptureTemplate.CaptureGenericAttribute = Cntx.GetBoolValue(anObject.BaseReference, "CaptureGenericAttribute");
            dataCaptureTemplate.CustomerIndicator = Cntx.GetBoolValue(anObject.BaseReference, "CustomerIndicator");
            dataCaptureTemplate.CustomerRoleType = Cntx.GetBoolValue(anObject.BaseReference, "CustomerRoleType");
            dtx.DataCaptureTemplate = dataCaptureTemplate;
            dtx.DataCaptureTemplate.PrimaryLanguage = Cntx.GetStrValue(anObject.BaseReference, "PrimaryLanguage");


            // Only the set whose case matches the presentation object's name is rebuilt. A name
            // that matches no case builds nothing but still returns true.
            switch (anObject.Name)
            {
                case "PO_ClassProperties":
                    dsClassProperties = Utility.GetClassPropertyDataSet(dtx);
                    var clsPropCount = dsClassProperties.Count;
                    // Each row's Tag is set to its original index. The tag stays with the row
                    // through later sorting, and UpdateIncludeColum uses it to pair rows with
                    // snapshot rows.
                    for (int i = 0; i < clsPropCount; i++)
                    {
                        dsClassProperties.Rows[i].Tag = i;
                    }
                    // The builder can put error text on the data set's Tag, which is then shown in
                    // the htmlError area; otherwise an empty message is passed to that area.
                    if (dsClassProperties.Tag != null)
                    {
                        ShowProcessingMessage("htmlError", dsClassProperties.Tag.ToString(), anObject.View, MessageType.Error);
                    }
                    else
                    {
                        ShowProcessingMessage("htmlError", "", anObject.View, MessageType.Error);
                    }
                    break;
                case "PO_RoleType":
                    dsRoleTypes = Utility.GetRoleTypeDataSet(dtx);
                    var roleTypeCount = dsRoleTypes.Count;
                    for (int i = 0; i < roleTypeCount; i++)
                    {
                        dsRoleTypes.Rows[i].Tag = i;
                    }
                    break;
                case "PO_IndicatorType":
                    dsIndicators = Utility.GetIndicatorTypeDataSet(dtx);
                    var indCount = dsIndicators.Count;
                    for (int i = 0; i < indCount; i++)
                    {
                        dsIndicators.Rows[i].Tag = i;
                    }
                    break;
                case "pLifeCycle":
                    dsLifeCycles = Utility.GetLifeCycleDataSet(dtx);
                    var lcCount = dsLifeCycles.Count;
                    for (int i = 0; i < lcCount; i++)
                    {
                        dsLifeCycles.Rows[i].Tag = i;
                    }
                    break;
                case "pGenericAttr":
                    dsGenericAttributes = Utility.GetGenericAttributeDataSet(dtx);
                    var gaCount = dsGenericAttributes.Count;
                    for (int i = 0; i < gaCount; i++)
                    {
                        dsGenericAttributes.Rows[i].Tag = i;
                    }
                    break;
            }

            return true;
        }


        /// <summary>
        /// Copies stored detail settings onto rows matched by Name; details with no matching row
        /// are skipped.
        /// </summary>
        private void ReFillDCTPropertyDetails(AlfaReference BaseReference)
        {
            DataCaptureTemplate exDCT = DBQuery.GetDCT(Cntx, BaseReference);
            if (exDCT == null)
            {
                exDCT = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
            }

            if (exDCT == null)
                return;

            var alfaClassProperties = Utility.GetBriritorProperties(Cntx, exDCT.Class);

            // Every row first gets Count + 1, and matched rows then get their stored order. For
            // example, with 20 rows and stored orders 1 to 3, three rows hold 1, 2 and 3 and the
            // rest hold 21, so the sort at the end puts the stored columns first.
            dsClassProperties.SetColumnValue("ColumnOrder", dsClassProperties.Count + 1);
            //Reorder the columns in the order they were exported during export.
            exDCT.DataCaptureTemplateDetails = exDCT.DataCaptureTemplateDetails.OrderBy(s => s.ColumnOrder).ToList();
            foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in exDCT.DataCaptureTemplateDetails)
            {
                var row = dsClassProperties.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
                if (row == null)
                    continue;

                // Restores by column position: 1 caption, 2 mandatory, 4 set to true (the column
                // UpdateIncludeColum treats as Include), 10 edit hint and 13 column order. The
                // row's Reference becomes the stored detail's reference.
                row.Reference = dataCaptureTemplateDetail.Reference;
                row.Values[1].Set(dataCaptureTemplateDetail.Caption);
                row.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                row.Values[4].Set(true);
                row.Values[10].Set(dataCaptureTemplateDetail.EditHint);
                row.Values[13].Set(dataCaptureTemplateDetail.ColumnOrder);

                // Simple property types need nothing more. Only Reference and ReferenceArray
                // details restore filter settings, and any other type falls through with nothing
                // further set.
                switch (dataCaptureTemplateDetail.PropertyType)
                {
                    case SupportedPropertyType.Boolean:
                    case SupportedPropertyType.Date:
                    case SupportedPropertyType.DateTime:
                    case SupportedPropertyType.Integer:
                    case SupportedPropertyType.Real:
                    case SupportedPropertyType.String:
                    case SupportedPropertyType.Text:
                    case SupportedPropertyType.Time:
                    case SupportedPropertyType.Url:
                    case SupportedPropertyType.Email:
                        continue;
                    case SupportedPropertyType.Reference:
                    case SupportedPropertyType.ReferenceArray:
                        AlfaProperty dfProp = alfaClassProperties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Property));
                        AlfaDataSetCellInfo classFilterCell = row.GetCellInfo(7);
                        // Stereotype filter: column 7 and its range are set to Stereotype, and
                        // column 9's range becomes the stereotypes of the referenced property.
                        // Column 8 gets an empty string range. Any stored stereotypes are written
                        // into column 9 joined by line breaks and selected in its range.
                        if (dataCaptureTemplateDetail.ReferenceClassFilterType == "Stereotype")
                        {
                            row.Values[7].Set("Stereotype");
                            classFilterCell.Range.Select("Stereotype", true);

                            AlfaStrArray classStereotypes = Utility.GetAllRefPropertyStereotypes(Cntx, dfProp);

                            AlfaDataSetCellInfo txtfilterCell = row.GetCellInfo(9);
                            AlfaDataSet dsClassStereotype = classStereotypes.GetStringDataSet(true);
                            txtfilterCell.Range = dsClassStereotype;

                            AlfaDataSetCellInfo txtClassFilterCell = row.GetCellInfo(8);
                            AlfaDataSet dsClassFilter = AlfaDataSetExtensions.GetStringDataSet();
                            txtClassFilterCell.Range = dsClassFilter;
                            if (!dataCaptureTemplateDetail.ReferenceClassStereotype.IsNullOrEmpty())
                            {
                                string txtClassStereotype = dataCaptureTemplateDetail.ReferenceClassStereotype.BuildString("\r\n");

                                row.Values[9].Set(txtClassStereotype);

                                foreach (var stereotype in dataCaptureTemplateDetail.ReferenceClassStereotype)
                                {
                                    txtfilterCell.Range.Select(stereotype, true);
                                }


                            }
                        }
                        else if (dataCaptureTemplateDetail.ReferenceClassFilterType == "Report")
                        {
                            // Report filter: column 8's range comes from the report array,
                            // filtered with OR by the properties named in column 6. Column 6 is
                            // read as it stands at this point, before the stored PropertyDetails
                            // are written further down.
                            row.Values[7].Set("Report");
                            classFilterCell.Range.Select("Report", true);

                            AlfaDataSet dsClassFilter = new AlfaDataSet();
                            var reportDetails = row.GetString(6, false);
                            if (!String.IsNullOrWhiteSpace(reportDetails))
                            {
                                var reportProps = DCTUtility.GetPropertyDetails(reportDetails);
                                var joinResult = reportProps.ToCommaString();
                                Dictionary<string, List<string>> param = new Dictionary<string, List<string>>();
                                foreach (string item in reportProps)
                                {
                                    param.Add(item, new List<string>() { "REFSTR" });
                                }
                                dsClassFilter = DCTUtility.GetDCTReportDataSet(dctReportArray, param, Condition.OR);
                            }

                            var c = row.GetCellInfo(8);
                            c.Range = dsClassFilter;

                            AlfaDataSetCellInfo txtClassFilterCell = row.GetCellInfo(9);
                            AlfaDataSet ds = AlfaDataSetExtensions.GetStringDataSet();
                            txtClassFilterCell.Range = ds;

                            // A stored report reference is written to column 8 and selected in the
                            // range built above.
                            if (!AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
                            {
                                row.Values[8].Set(dataCaptureTemplateDetail.ReferenceClassFilter);
                                dsClassFilter.Select(dataCaptureTemplateDetail.ReferenceClassFilter, true);
                            }
                        }
                        else
                        {
                            // Any other filter type is copied into column 7 as stored, without
                            // setting up ranges.
                            row.Values[7].Set(dataCaptureTemplateDetail.ReferenceClassFilterType);
                        }

                        // Reference details also restore ReplaceOnLoad in column 12 and
                        // AllowAdhocCreation in column 11.
                        row.Values[12].Set(dataCaptureTemplateDetail.ReplaceOnLoad);
                        row.Values[11].Set(dataCaptureTemplateDetail.AllowAdhocCreation);

                        // Stored property details are comma separated and are shown one per line.
                        // For example, "Name,Code" becomes "Name\r\nCode" in column 6, and the
                        // same entries are selected in that cell's range when it has one.
                        if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.PropertyDetails))
                        {
                            string[] propDetails = dataCaptureTemplateDetail.PropertyDetails.Split(',');
                            var txtReportDetails = propDetails.BuildString("\r\n");

                            row.Values[6].Set(txtReportDetails);
                            var reportDetails = row.GetCellInfo(6).Range;
                            if (reportDetails != null)
                            {
                                reportDetails.Select(new AlfaStrArray(propDetails), true);
                            }
                        }


                        break;
                }
            }


            // Sorting by ColumnOrder puts the template's columns first, in their stored order; the
            // rows' Tags keep their original indexes.
            dsClassProperties.SortByColumn("ColumnOrder");
        }



        /// <summary>
        /// Uses the same restore pattern as the property refill. Every matched row also gets
        /// AllowAdhocCreation in column 11, ReplaceOnLoad in column 12 and ColumnOrder in column
        /// 13, and the same Count + 1 default sends unmatched rows to the end.
        /// </summary>
        private void ReFillDCTRoleDetails(AlfaReference BaseReference)
        {
            DataCaptureTemplate exDCT = DBQuery.GetDCT(Cntx, BaseReference);
            if (exDCT == null)
            {
                exDCT = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
            }

            if (exDCT == null)
                return;

            dsRoleTypes.SetColumnValue("ColumnOrder", dsRoleTypes.Count + 1);
            exDCT.DataCaptureTemplateDetails = exDCT.DataCaptureTemplateDetails.OrderBy(s => s.ColumnOrder).ToList();
            foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in exDCT.DataCaptureTemplateDetails)
            {
                var row = dsRoleTypes.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
                if (row == null)
                    continue;

                row.Reference = dataCaptureTemplateDetail.Reference;
                row.Values[1].Set(dataCaptureTemplateDetail.Caption);
                row.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                row.Values[4].Set(true);
                row.Values[10].Set(dataCaptureTemplateDetail.EditHint);
                row.Values[11].Set(dataCaptureTemplateDetail.AllowAdhocCreation);
                row.Values[13].Set(dataCaptureTemplateDetail.ColumnOrder);
                row.Values[12].Set(dataCaptureTemplateDetail.ReplaceOnLoad);

                // Only Role details restore their filter into column 8.
                if (dataCaptureTemplateDetail.PropertyType == SupportedPropertyType.Role)
                {
                    row.Values[8].Set(dataCaptureTemplateDetail.ReferenceClassFilter);
                }
            }

            dsRoleTypes.SortByColumn("ColumnOrder");
        }


        /// <summary>
        /// Restores caption, mandatory, the include column, edit hint and order for matched
        /// indicator rows, then sorts so stored indicators come first.
        /// </summary>
        private void ReFillDCTIndicatorDetails(AlfaReference BaseReference)
        {
            DataCaptureTemplate exDCT = DBQuery.GetDCT(Cntx, BaseReference);
            if (exDCT == null)
            {
                exDCT = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
            }

            if (exDCT == null)
                return;

            dsIndicators.SetColumnValue("ColumnOrder", dsIndicators.Count + 1);
            exDCT.DataCaptureTemplateDetails = exDCT.DataCaptureTemplateDetails.OrderBy(s => s.ColumnOrder).ToList();
            foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in exDCT.DataCaptureTemplateDetails)
            {
                var row = dsIndicators.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
                if (row == null)
                    continue;

                row.Reference = dataCaptureTemplateDetail.Reference;
                row.Values[1].Set(dataCaptureTemplateDetail.Caption);
                row.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                row.Values[4].Set(true);
                row.Values[10].Set(dataCaptureTemplateDetail.EditHint);
                row.Values[13].Set(dataCaptureTemplateDetail.ColumnOrder);
            }

            dsIndicators.SortByColumn("ColumnOrder");
        }

        /// <summary>
        /// Restores caption, mandatory, the include column and edit hint only. No ColumnOrder is
        /// set and nothing is sorted, so row order stays as the builder made it.
        /// </summary>
        private void ReFillLifeCycleDetails(AlfaReference BaseReference)
        {
            DataCaptureTemplate exDCT = DBQuery.GetDCT(Cntx, BaseReference);
            if (exDCT == null)
            {
                exDCT = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
            }
            if (exDCT == null)
                return;
            foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in exDCT.DataCaptureTemplateDetails)
            {
                var row = dsLifeCycles.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
                if (row == null)
                    continue;

                row.Reference = dataCaptureTemplateDetail.Reference;
                row.Values[1].Set(dataCaptureTemplateDetail.Caption);
                row.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                row.Values[4].Set(true);
                row.Values[10].Set(dataCaptureTemplateDetail.EditHint);
            }

        }


        /// <summary>
        /// Same restore as the life cycle refill, applied to the generic attribute rows.
        /// </summary>
        private void ReFillGenericAttributeDetails(AlfaReference BaseReference)
        {
            DataCaptureTemplate exDCT = DBQuery.GetDCT(Cntx, BaseReference);
            if (exDCT == null)
            {
                exDCT = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
            }
            if (exDCT == null)
                return;
            foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in exDCT.DataCaptureTemplateDetails)
            {
                var row = dsGenericAttributes.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
                if (row == null)
                    continue;

                row.Reference = dataCaptureTemplateDetail.Reference;
                row.Values[1].Set(dataCaptureTemplateDetail.Caption);
                row.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                row.Values[4].Set(true);
                row.Values[10].Set(dataCaptureTemplateDetail.EditHint);
            }
        }

        private void OnMandatoryClick(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        { }

        /// <summary>
        /// Picks the snapshot by the data set's Name. An unknown name or an empty snapshot leaves
        /// the rows untouched.
        /// </summary>
        private void UpdateIncludeColum(AlfaDataSet ds)
        {
            if (ds == null)
                return;

            AlfaDataSet dsU = null;

            switch (ds.Name)
            {
                case "ClassProperties":
                    dsU = dsUClassProperties;
                    break;
                case "RoleTypes":
                    dsU = dsURoleTypes;
                    break;
                case "Indicators":
                    dsU = dsUIndicators;
                    break;
                case "LifeCycles":
                    dsU = dsULifeCycles;
                    break;
                case "GenericAttributes":
                    dsU = dsUGenericAttributes;
                    break;
            }

            if (dsU == null || dsU.Count == 0)
                return;

            // Rows pair with snapshot rows by Tag, and only cells that differ from the snapshot
            // trigger a change. Mandatory (column 2) turned on forces Include (column 4) on, and
            // Include turned off forces Mandatory off. For example, a row that was Mandatory
            // false, Include false and is now Mandatory true ends with Include true.
            foreach (AlfaDataSetRow row in ds.Rows)
            {
                AlfaDataSetRow urow = dsU.FindByTag(row.Tag);
                if (urow == null)
                    continue;

                if (row.GetBool(2) != urow.GetBool(2))
                {
                    if (row.GetBool(2))
                        row.Values[4].Set(true);
                }
                if (row.GetBool(4) != urow.GetBool(4))
                {
                    if (!row.GetBool(4))
                        row.Values[2].Set(false);
                }
            }
        }
        /// <summary>
        /// The validation picker is shown when the class is business-supported, has a LevelID
        /// property, or is InformationFlow; a blank name returns false before the class lookup.
        /// </summary>
        private bool DisplayValidationControl(string className)
        {
            if (string.IsNullOrWhiteSpace(className))
                return false;

            var aClass = Cntx.FindClassByName(className);
            var isBusinessSupportedClass = DCTUtility.IsBusinessSupportedClass(className);
            var hasLevelID = aClass.HasProperty("LevelID");
            var isIFClass = className.Equals("InformationFlow");
            if (isBusinessSupportedClass || hasLevelID || isIFClass)
                return true;

            return false;
        }
    }
}
