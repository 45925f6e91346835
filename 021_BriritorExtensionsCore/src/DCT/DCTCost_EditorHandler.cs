/*
 * Runs the editor for a data capture template over the BudgetValue class. OnEnterView checks that
 * BudgetValue and each property the template needs are enabled for templates, decides whether an
 * existing template is being edited, and loads it into exDCT. The OnGetControlData handlers fill
 * the combos and lists from values on the view's base instance, using the report array kept in
 * dctReportArray. The property grid is built on first demand by Initialize into dsClassProperties,
 * overlaid once with the stored template details when editing, and rebuilt by ResetAll when the
 * class or primary language changes. On a confirming exit, OnExitView checks the bucket, export
 * report and async folder settings, then passes the grid to DCTUtility.InsertDetails.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
	#region DCTCost_EditorHandler

	[AlfaClass("EditorHandler")]
	public class DCTCost_EditorHandler : DCTArtifactEditorHandler
	{
		#region Fields
		/// <summary>
		/// Grid rows built by Initialize. Null means not built yet, or dropped by ResetAll, and
		/// this makes OnGetPropertiesDetails rebuild it.
		/// </summary>
		private AlfaDataSet dsClassProperties;
		/// <summary>
		/// Snapshot copied from dsClassProperties at the end of each OnGetPropertiesDetails call
		/// and cleared by ResetAll.
		/// </summary>
		private AlfaDataSet dsUClassProperties = new AlfaDataSet();
		/// <summary>
		/// Makes the stored template details overlay the grid only on its first fill in edit mode.
		/// It is set to false right after ReFillDCTPropertyDetails runs.
		/// </summary>
		private bool cpFillOnEdit = true;
		/// <summary>
		/// Set in OnEnterView. It is true when the base instance already exists, or when a new
		/// instance already carries a name.
		/// </summary>
		private bool isEdit = false;
		/// <summary>
		/// Template found in OnEnterView, first through GetDCT and then through GetActiveTrDCT. It
		/// is null when neither lookup returns one.
		/// </summary>
		private DataCaptureTemplate exDCT;
		/// <summary>
		/// Passed by value to GetIdocDataSet, so within this class it stays AlfaReference.Empty.
		/// </summary>
		private AlfaReference prevIdoc = AlfaReference.Empty;
		/// <summary>
		/// Tree depth passed by ref to GetIdocDataSet, so a change made by one call carries into
		/// the next.
		/// </summary>
		private int TreeLevel = 1;
        /// <summary>
        /// Folder tree data set handed to GetIdocDataSet when exporting asynchronously.
        /// </summary>
        private AlfaDataSet dsIdoc;
        #endregion

        #region Events
        #region  OnEnterView
        /// <summary>
        /// Entering at view.
        /// Checks that the budget value class and its properties are enabled for data capture templates
        /// and loads the existing template when editing.
        /// </summary>
        /// <param name="aView">Opening view.</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			// Fails before any base setup runs: BudgetValue must be one of the classes enabled for
			// data capture templates.
			if (!Utility.GetDataCaptureSupportedClasses(Cntx).Contains("BudgetValue")) {
				throw new Exception(string.Format(DCTErrorMsg.EnableDCT, "BudgetValue"));
			}
			AlfaClass budgetValueCls = Cntx.FindClassByName("BudgetValue");
			// Starts from every property the template needs and strikes off each one the class has
			// enabled. Whatever is left is reported in one message; for example, two disabled
			// properties "A" and "B" appear as "A,B".
			List<string> newProperties = BudgetValue.GetDCTProperties();
			foreach (AlfaProperty prop in budgetValueCls.Properties) {
				if (prop.EnableForDataCaptureTemplates) {
					newProperties.RemoveAll(s => s == prop.Name);
				}
			}
			if (newProperties.Count > 0) {
				throw new Exception(string.Format(DCTErrorMsg.EnableDCTForClassAndProp, "Project", string.Join(",", newProperties)));
			}
			// The base entry logic runs only after both enablement checks have passed.
			base.OnEnterView(aView);
			string name = Cntx.GetStrValue(aView.BaseReference, "Name");
			bool isExisting = !Cntx.IsInstanceNew(aView.BaseReference);
			// A new instance that already has a name is also handled as an edit, so the template
			// lookups below still run.
			isEdit = isExisting || !string.IsNullOrWhiteSpace(name);
			if (isEdit) {
				exDCT = DBQuery.GetDCT(Cntx, aView.BaseReference);
				// Only for persisted instances: if the stored template's class is no longer
				// enabled, the warning is logged and set on the view, and entry is not blocked.
				if (exDCT != null & isExisting) {
					AlfaClass existClass = Cntx.FindClassByName(exDCT.Class);
					if (!existClass.EnableForDataCaptureTemplates) {
						string msg = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), existClass.Name);
						FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(msg, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.WARNING, null);
						aView.ErrorState.Set(new Exception(msg), AppError.Warning);
					}
				}
				// When no template is found directly, falls back to the active template lookup for
				// the same instance.
				if (exDCT == null) {
					exDCT = DBQuery.GetActiveTrDCT(Cntx, aView.BaseReference);
				}
				if (exDCT != null) {
					// Validation problems are shown as HTML in the htmlError area instead of being
					// thrown, so the editor still opens.
					ErrorMsg errObj = DataValidation.ValidateDCTEnable(Cntx, exDCT);
					if (errObj != null && errObj.HasError) {
						ShowProcessingMessage("htmlError", errObj.Msg, aView);
					}
				}
                // In edit mode the class combo is locked, so the class of an edited template
                // cannot change.
                PrideRen.AlfaControl ccCbClass = (PrideRen.AlfaControl)aView.FindControl("cbClass");
                ccCbClass.Enabled = false;
            }

			// Seeds PrimaryLanguage with the model's primary language. OnGetPrimaryLanguage may
			// later replace it with the stored template's language.
			CultureInfo ci = AlfaUtils.GetPrimaryLanguage(Cntx.ModelSource);
			Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", ci.Name);
			DisplayReportParameter(aView);
			// This report array is reused by the filter report handlers, by Initialize and by the
			// grid refill.
			dctReportArray = DCTUtility.GetDCTReportArray(Cntx);
		}
		#endregion

		#region  OnInitComplete
		/// <summary>
		/// Event triggred when view's initialization completes.
		/// </summary>
		/// <param name="aView">The view.</param>
		[AlfaMethod("EditorHandler", "OnInitComplete")]
		public void OnInitComplete(IAlfaView aView)
		{
		}
		#endregion

		#region  Get Basic View Control Data
		/// <summary>
		/// Populate the basic data on view.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBasicData(IAlfaView aView, IAlfaControl aCtrl)
		{
			// The class list holds only BudgetValue. Writing it to Class and disabling the control
			// means that once this handler has run, the Class checks in other handlers find
			// BudgetValue.
			AlfaDataSet dsClass = Cntx.CreateStringDataSet(new AlfaStrArray("BudgetValue"), false, false, false);
			Cntx.PutValue(aView.BaseReference, "Class", "BudgetValue");
			dsClass.Select("BudgetValue");
			aCtrl.DataSet = dsClass;
			aCtrl.Enabled = false;
		}
		#endregion

		#region Get Base Class Filter
		/// <summary>
		/// Gets the Filter on Project's Base Class.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBaseClassFilter(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Without a class, the control is given no data set at all.
			string className = Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(className)) {
				return;
			}
			// Narrows the report array to the export filter kind, then shapes it for display.
			AlfaDataSet dsClassFilter = DCTUtility.DCTFilterReport(Cntx, dctReportArray, DCTReportFilter.CostTypeExport);
			DCTUtility.GetUIReportDataSet(Cntx, dsClassFilter);
			aCtrl.DataSet = dsClassFilter;

			AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "ClassFilter");
			// Default selection when no report is stored: an empty filter type selects row 0,
			// "All" selects row 1, and any other type leaves nothing selected.
			if (AlfaReference.IsNullOrEmpty(selected)) {
				string filterType = Cntx.GetStrValue(aView.BaseReference, "ClassFilterType");
				if (string.IsNullOrWhiteSpace(filterType)) {
					dsClassFilter.Select(0);
				}
				else if (filterType.Equals("All")) {
					dsClassFilter.Select(1);
				}
			}
			else {
				dsClassFilter.Select(selected);
			}
		}
		#endregion

		#region Get Sample Report
		/// <summary>
		/// Gets the Filter on Sample Record.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetSampleReport(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Same flow as OnGetBaseClassFilter, but it uses the sample filter kind and the
			// SampleRecord and SampleFilterType values.
			string className = Cntx.GetStrValue(aView.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(className)) {
				return;
			}
			AlfaDataSet dsClassFilter = DCTUtility.DCTFilterReport(Cntx, dctReportArray, DCTReportFilter.CostTypeSample);
			DCTUtility.GetUIReportDataSet(Cntx, dsClassFilter);
			aCtrl.DataSet = dsClassFilter;

			AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "SampleRecord");
			if (AlfaReference.IsNullOrEmpty(selected)) {
				string filterType = Cntx.GetStrValue(aView.BaseReference, "SampleFilterType");
				if (string.IsNullOrWhiteSpace(filterType)) {
					// With no stored record and no filter type, row 0 becomes the default; "All"
					// picks row 1.
					dsClassFilter.Select(0);
				}
				else if (filterType.Equals("All")) {
					dsClassFilter.Select(1);
				}
			}
			else {
				dsClassFilter.Select(selected);
			}
		}
		#endregion

		#region Get Bucket Report
		/// <summary>
		/// Gets the Report List.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBucketReport(IAlfaView aView, IAlfaControl aCtrl)
		{
			// GetDCTReportDataSet takes the array by ref, so it may replace dctReportArray. The
			// selection follows the stored BucketProvider.
			AlfaDataSet dsReport = DCTUtility.GetDCTReportDataSet(Cntx, ref dctReportArray);
			AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "BucketProvider");
			dsReport.Select(selected);
			aCtrl.DataSet = dsReport;
		}
		#endregion

		#region Get Monetary Type
		/// <summary>
		/// Gets the Monetary Type List.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetMonetaryType(IAlfaView aView, IAlfaControl aCtrl)
		{
			// The selection matches the stored MonetaryCodeId string, not a reference.
			AlfaDataSet dsCurrency = DCTUtility.GetArchitectureMonetaryCodeDS(Cntx);
			string strRef = Cntx.GetStrValue(aView.BaseReference, "MonetaryCodeId");
			dsCurrency.Select(strRef);
			aCtrl.DataSet = dsCurrency;
		}
		#endregion

		#region Get Export Monetary Type
		/// <summary>
		/// Gets the Export Monetary Type List.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetExportMonetaryType(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Same code list as the monetary type, but selected by the separate
			// ExportMonetaryCodeId value.
			AlfaDataSet dsCurrency = DCTUtility.GetArchitectureMonetaryCodeDS(Cntx);
			string strRef = Cntx.GetStrValue(aView.BaseReference, "ExportMonetaryCodeId");
			dsCurrency.Select(strRef);
			aCtrl.DataSet = dsCurrency;
		}
		#endregion

		#region Get Currency
		/// <summary>
		/// Gets the Currency List.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The Control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetCurrency(IAlfaView aView, IAlfaControl aCtrl)
		{
			CurrencyManager cManager = new CurrencyManager(Cntx);
			AlfaDataSet dsCurrency = cManager.CreateSymbolsDataSet(null);
			AlfaRefArray selectedRefs = Cntx.GetRefArrayValue(aView.BaseReference, "Currency");
			// When currencies are already stored, the default selection is cleared and replaced
			// with them. With none stored, the set keeps the selection CreateSymbolsDataSet
			// produced.
			if (selectedRefs.Count > 0) {
				dsCurrency.ClearSelect();
				dsCurrency.Select(selectedRefs, true);
			}
			aCtrl.DataSet = dsCurrency;
		}
		#endregion
		#endregion

		#region Property Events
		#region Load class property details
		/// <summary>
		/// Fills the class property details.
		/// </summary>
		/// <param name="anObject">The class property details table.</param>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public virtual void OnGetPropertiesDetails(AlfaPresentationDataSet anObject)
		{
			// The grid is built on first demand. If Initialize fails because there is no class or
			// no bucket, the control's data set is left as it was and the stored details are not
			// applied.
			if (dsClassProperties == null) {
				if (!Initialize(anObject)) {
					return;
				}
			}
			anObject.DataSet = dsClassProperties;
			// Stored details are laid over the grid only once, so later refreshes keep the user's
			// edits.
			if (isEdit && cpFillOnEdit) {
				ReFillDCTPropertyDetails(anObject.BaseReference);
				cpFillOnEdit = false;
			}
			// Refreshes the snapshot after any overlay, so it matches the grid as shown.
			dsUClassProperties.Clear();
			dsUClassProperties.CopyFrom(dsClassProperties);
		}
		#endregion

		#region Reset DCT Calss property details
		/// <summary>
		/// Resets the DCT class property details.
		/// </summary>
		/// <param name="aView">The DCT view.</param>
		/// <param name="aCtrl">The reset button.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnResetClassProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaControl ctrl = (AlfaControl)aView.FindControl("pCostClassProperties");
			if (ctrl == null) {
				return;
			}
			AlfaPresentationDataSet parObject = (AlfaPresentationDataSet)ctrl.PresentationObject;
			// Rebuilds dsClassProperties from the current class, bucket and language, which
			// discards edits made in the grid.
			Initialize(parObject);
		}
		#endregion

		#region Exclude All DCT Class property details
		/// <summary>
		/// Excludes all DCT class property details.
		/// </summary>
		/// <param name="aView">The DCT view.</param>
		/// <param name="aCtrl">The exclude all button.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnExcludeAllClassProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Acts on the field's rows, so it has an effect only after the grid has been built.
			UpdateExcludeAll(dsClassProperties);
		}
		#endregion

		#region Include All DCT Class property details
		/// <summary>
		/// Includes all DCT class property details.
		/// </summary>
		/// <param name="aView">The DCT view.</param>
		/// <param name="aCtrl">The include all button.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnIncludeAllClassProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			// Same as exclude all, but marks every row as included.
			UpdateIncludeAll(dsClassProperties);
		}
		#endregion
		#endregion

        #region View Property events
        #region Get Primary Language
        /// <summary>
        /// Gets the Primary Language.
        /// </summary>
        /// <param name="aView">The view.</param>
        /// <param name="aCtrl">The Control.</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetPrimaryLanguage(IAlfaView aView, IAlfaControl aCtrl)
		{
			// aCtrl.Data holds the display name chosen in the control. It is empty on the first
			// load.
			string uiDisplayNameRef = aCtrl.Data;
			CultureInfo ci = AlfaUtils.GetPrimaryLanguage(Cntx.ModelSource);
			// The stored language is used when OnEnterView found a template through its database
			// lookups; otherwise the model's primary language is used.
			string defPL = isEdit && exDCT != null ? exDCT.PrimaryLanguage : ci.Name;
			string defPLDispName = isEdit && exDCT != null ? AlfaMMExtensions.GetCultureInfoUIDisplayName(Cntx, exDCT.PrimaryLanguage) : AlfaMMExtensions.GetCultureInfoUIDisplayName(ci);
			AlfaDataSet dsPL = Cntx.CreateStringDataSet(AlfaMMExtensions.GetAllCultureUIDisplayNames(Cntx), true, true);
			// For example, with a stored template language of de-DE, its display name is selected
			// and "de-DE" is written back. A user choice is instead turned from its display name
			// into a culture name before it is stored.
			if (string.IsNullOrWhiteSpace(uiDisplayNameRef)) {
				dsPL.Select(defPLDispName);
				Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", defPL);
			}
			else {
				dsPL.Select(uiDisplayNameRef);
				ci = AlfaMMExtensions.GetCultureInfo(Cntx, uiDisplayNameRef);
				Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", ci.Name);
			}
			aCtrl.DataSet = dsPL;
		}
		#endregion

		#region Class change event
		/// <summary>
		/// Classes changes..
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The class control.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnClassChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			// ResetAll drops the grid so it is rebuilt for the newly chosen class.
			ResetAll(aView);
		}
		#endregion

		#region Primary language change event
		/// <summary>
		/// Primary language changes.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The PL control.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnPrimaryLangChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			string uiDisplayNameRef = aCtrl.Data;
			// The culture name must be stored before ResetAll, because Initialize reads
			// PrimaryLanguage when it rebuilds the grid.
			string plValue = AlfaMMExtensions.GetCultureInfoName(Cntx, uiDisplayNameRef);
			Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", plValue);
			ResetAll(aView);
		}
		#endregion

		#region Get operation List
		/// <summary>
		/// Gets the operation.
		/// </summary>
		/// <param name="aView">The view.</param>
		/// <param name="aCtrl">The operation control.</param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
		{
			AlfaStrArray operations = Cntx.GetStrArrayValue(aView.BaseReference, "Operations");
			AlfaDataSet dsOperations = Cntx.CreateEnumDataSet("DCTOperations", false, false);
			// Delete is removed from the offered operations. Its row reference is first set to
			// DCTConstants.tempRef so that RemoveRow can find the row by that reference.
			AlfaDataSetRow deleteRow = dsOperations.FindRowByValue("Name", "Delete");
			if (deleteRow != null) {
				deleteRow.Reference = DCTConstants.tempRef;
				dsOperations.RemoveRow(deleteRow.Reference);
			}
			aCtrl.DataSet = dsOperations;
			// Stored operations are selected by name after the data set is attached.
			foreach (string op in operations) {
				dsOperations.Select(op);
			}
		}
		#endregion

		#region Required for Class Properties Navigation
		/// <summary>
		/// Moves the selected class property up, down or to the top.
		/// </summary>
		/// <param name="anObject">The class property details table.</param>
		/// <param name="anInfo">The action.</param>
		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecutePropertyAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Action names other than these three do nothing.
			switch (anInfo.Name) {
				case "btnPropMoveUp":
					Utility.DoPropUp(anObject.DataSet);
					break;
				case "btnPropMoveDown":
					Utility.DoPropDown(anObject.DataSet);
					break;
				case "btnPropMoveToTop":
					Utility.DoPropMoveToTop(anObject.DataSet);
					break;
			}
		}
		#endregion

		#region Before External Report Prepare
		/// <summary>
		/// Befores the preparation`
		/// </summary>
		/// <param name="anObject">An object.</param>
		/// <param name="anInfo">An info.</param>
		[AlfaMethod("EditorHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// Seeds the report parameters from the loaded template only when the edit globals hold
			// none yet.
			if (isEdit && exDCT != null && anObject.Globals["ReportParameters"] == null) {
				anObject.Globals["ReportParameters"] = exDCT.ClassFilterParams;
			}
			// The external report editor gets a temporary CntxDummy instance to work on.
			anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");
			AlfaReference selRef = Cntx.GetRefValue(anObject.View.BaseReference, "ClassFilter");
			anObject.Globals["ReportRef"] = selRef.ToString();
			// The editor receives the parameters currently stored on the instance, together with
			// the chosen filter report.
			anObject.Globals["ReportParameters"] = Cntx.GetStrValue(anObject.View.BaseReference, "ClassFilterParams");
		}
		#endregion

		#region After External Report Prepare
		/// <summary>  
		/// After external parameter queries has been prepared
		/// </summary>
		/// <param name="anObject">An object.</param>
		/// <param name="anInfo">An info.</param>
		/// <param name="bRes">The bool Result.</param>
		[AlfaMethod("EditorHandler", "OnAfterEdit")]
		public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
			// The cast requires the global to hold a string or null. The edited parameters go back
			// to ClassFilterParams, and both globals are cleared so the next edit starts from
			// instance values.
			string exPrm = (string)anObject.Globals["ReportParameters"];
			Cntx.PutValue(anObject.View.BaseReference, "ClassFilterParams", exPrm);
			anObject.Globals["ReportParameters"] = null;
			anObject.Globals["ReportRef"] = null;
		}
		#endregion

		#region External Record Provider Changes
		/// <summary>
		/// Externals the record provider change.
		/// </summary>
		/// <param name="aView">A view.</param>
		/// <param name="aCtrl">A ctrl.</param>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnExternalRecordProviderChange(IAlfaView aView, IAlfaControl aCtrl)
		{
			DisplayReportParameter(aView);
			// The stored parameters belong to the previous report, so they are dropped when the
			// provider changes.
			Cntx.ClearValue(aView.BaseReference, "ClassFilterParams");
        }
        #endregion

        #region OnGetPresentationData
        /// <summary>
        /// Load the document folder tree and attach to view when exporting asynchronously.
        /// </summary>
        /// <param name="anObject">The document root structure.</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The folder tree is loaded only for asynchronous export.
            if (!Cntx.GetBoolValue(anObject.View.BaseReference, "Async")) {
                return;
            }

            string defTanLevel = "IDOC Folder";
            // Passes the stored folder location of the loaded template, or null when none was
            // loaded, along with the tree level by ref.
            Briritor.Extensions.Core.JobSchedule.JSUtility.GetIdocDataSet(Cntx, "Cost", defTanLevel, anObject, dsIdoc, ref TreeLevel, isEdit, prevIdoc, exDCT?.IDocLocation);
        }
        #endregion

        #region OnMasterPropertyValueChanged
        /// <summary>
        /// Occurs on master property value changed.
        /// When the filter type column changes, updates the filter options of the row.
        /// </summary>
        /// <param name="anObject">The object.</param>
        /// <param name="anInfo">The actions.</param>
        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public virtual void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Only the first update entry is examined. A missing object or missing cell info ends
            // the handler quietly.
            AlfaDataSetCellInfo cellInfo = anObject?.LatestUpdateInfo?.First()?.CellInfo;
            if (anObject == null || cellInfo == null) {
                return;
            }

            // Column 7 is the reference filter type column, the same column the refill writes the
            // filter type into.
            if (cellInfo.Col == 7) {
                DCTUtility.OnChangeFilterType(Cntx, anObject, dctReportArray);
            }
        }
        #endregion

        #region OnExitView
        /// <summary>
        /// Exiting from view.
        /// Validates the settings and stores the DCT details.
        /// </summary>
        /// <param name="aView">Closing view.</param>
        /// <param name="bRes">Exit form on OK, Yea, Save btn click.</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// The base exit logic runs even on cancel. The checks and saving below run only on a
			// confirming exit.
			base.OnExitView(aView, bRes);
			if (!bRes) {
				return;
			}
			string pLang = Cntx.GetStrValue(aView.BaseReference, "PrimaryLanguage");
            Cntx.PutValue(aView.BaseReference, "PrimaryLanguage", pLang);
            AlfaStrArray operations = Cntx.GetStrArrayValue(aView.BaseReference, "Operations");
            Cntx.PutValue(aView.BaseReference, "Operations", operations);
            AlfaDataSet dsProperties = aView.GetControlDataSet("pCostClassProperties");
			// Captured before saving. It is used only to decide whether an extra table usage entry
			// is added for async export.
			string classFilter = aView.GetControlDataSet("cbClassFilter").GetSelectedValue(0);

            bool isAsync = Cntx.GetBoolValue(aView.BaseReference, "Async");
            AlfaControl ctrl = (AlfaControl)aView.FindControl("PresentationIdoc");
            AlfaPresentationDataSet ppoIdoc = (AlfaPresentationDataSet)ctrl.PresentationObject;
            // Async export with a folder tree needs a selected row with a non-empty reference.
            // Otherwise the exception stops the save, and the chosen folder is stored as
            // IDocLocation.
            if (isAsync && ppoIdoc.DataSet != null) {
                AlfaDataSetRow selectedSet = ppoIdoc.DataSet.Rows.Find(r => r.IsSelected);
                if (selectedSet == null || AlfaReference.IsNullOrEmpty(selectedSet.Reference)) {
                    throw new Exception(ExtensionsTr.Translate("Select the document folder to export asynchronously.", true));
                }
                Cntx.PutValue(aView.BaseReference, "IDocLocation", selectedSet.Reference);
            }

            AlfaReference reportRef = Cntx.GetRefValue(aView.BaseReference, "ClassFilter");
			// The export report is checked against its current parameters only when one is chosen.
			if (!AlfaReference.IsNullOrEmpty(reportRef)) {
				string extPrm = Cntx.GetStrValue(aView.BaseReference, "ClassFilterParams");
				DCTUtility.ValidateExportReport(Cntx, reportRef, extPrm);
			}


			AlfaReference provider = Cntx.GetRefValue(aView.BaseReference, "BucketProvider");
			DateTime start = Cntx.GetDateTimeValue(aView.BaseReference, "BucketStart");
			DateTime end = Cntx.GetDateTimeValue(aView.BaseReference, "BucketEnd");
			// A bucket needs either a provider report or both dates. For example, with no provider
			// and an unset end date, ProvideBucket is thrown. When a provider is set, the dates
			// are cleared so that only the provider remains.
			if (AlfaReference.IsNullOrEmpty(provider) && (start == default(DateTime) || end == default(DateTime))) {
				throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.ProvideBucket));
			}
			if (!AlfaReference.IsNullOrEmpty(provider)) {
				Cntx.ClearValue(aView.BaseReference, "BucketEnd");
				Cntx.ClearValue(aView.BaseReference, "BucketStart");
			}

			// Details are inserted only after every check above has passed.
			DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, dsProperties);

			// Async templates also record BudgetValue table usage entries for the base instance.
			if (isAsync) {
				AlfaTableUsageManager.InsertTableUsage(Cntx, aView.BaseReference, "BudgetValue", 1, false);
				AlfaTableUsageManager.InsertTableUsage(Cntx, aView.BaseReference, "BudgetValue", 2, true);
				if (!string.IsNullOrWhiteSpace(classFilter)) {
					AlfaTableUsageManager.InsertTableUsage(Cntx, aView.BaseReference, "BudgetValue", 1, false);
				}
			}
		}
		#endregion
		#endregion

		#region Helpers
		private void ResetAll(IAlfaView aView)
		{
			// Nulling the grid makes OnGetPropertiesDetails call Initialize again. cpFillOnEdit is
			// not reset, so stored details are not laid over the new grid.
			dsClassProperties = null;
			dsUClassProperties.Clear();

			// The class stereotype is cleared because it depends on the class just changed.
			Cntx.ClearValue(aView.BaseReference, "ClassStereotype");
			AlfaControl ctrl = (AlfaControl)aView.FindControl("pCostClassProperties");
			if (ctrl == null) {
				return;
			}
			AlfaPresentationDataSet parObject = (AlfaPresentationDataSet)ctrl.PresentationObject;
			OnGetPropertiesDetails(parObject);
		}

		/// <summary>
		/// Fill the property details on the view.
		/// </summary>
		/// <param name="anObject">The class property details table.</param>
		/// <returns>The fill status.</returns>
		private bool Initialize(AlfaPresentationDataSet anObject)
		{
			// Without a class, no grid can be built.
			string Class = Cntx.GetStrValue(anObject.BaseReference, "Class");
			if (string.IsNullOrWhiteSpace(Class)) {
				return false;
			}

			AlfaReference reportRef = Cntx.GetRefValue(anObject.BaseReference, "BucketProvider");
			DateTime start = Cntx.GetDateTimeValue(anObject.BaseReference, "BucketStart");
			DateTime end = Cntx.GetDateTimeValue(anObject.BaseReference, "BucketEnd");
			// Same bucket rule as OnExitView, but here the error is shown on the grid's caption
			// bar and false is returned instead of throwing.
			if (AlfaReference.IsNullOrEmpty(reportRef) && (start == default(DateTime) || end == default(DateTime))) {
				(anObject.View.FindControl("pCostClassProperties") as AlfaControl).PresentationObject.CaptionBarException = new Exception(ExtensionsTr.Tr(DCTErrorMsg.ProvideBucket));
				return false;
			}

			// Initializers run in order, so DCTReportArray captures the array before
			// GetDCTReportDataSet may replace dctReportArray by ref.
			DCTCntx dctCntx = new DCTCntx() {
				Cntx = Cntx,
				DCTReportArray = dctReportArray,
				ReportDataSet = DCTUtility.GetDCTReportDataSet(Cntx, ref dctReportArray),
				IsEdit = isEdit,
				DataCaptureTemplate = new DataCaptureTemplate() {
					Class = Cntx.GetStrValue(anObject.BaseReference, "Class"),
					PrimaryLanguage = Cntx.GetStrValue(anObject.BaseReference, "PrimaryLanguage")
				}
			};
			BudgetCntx budgetCntx = new BudgetCntx() {
				DCTStereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype")
			};
			// Budget info is derived from the template stereotype and the base instance, then
			// passed with the template context to build the rows.
			budgetCntx.BudgetInfo = DCTUtility.GetBudgetInfo(Cntx, budgetCntx, anObject.BaseReference);
			dsClassProperties = Utility.GetBudgetValueClassPropertyDataSet(dctCntx, budgetCntx);

			// Each row is tagged with its build index; for example, the third row gets 2.
			for (int it = 0; it < dsClassProperties.Count; it++) {
				dsClassProperties.Rows[it].Tag = it;
			}
			// A Tag on the data set carries a message from the builder and is shown in htmlError.
			// Otherwise that area is cleared.
			if (dsClassProperties.Tag != null) {
				ShowProcessingMessage("htmlError", $"{dsClassProperties.Tag}", anObject.View);
			}
			else {
				ShowProcessingMessage("htmlError", "", anObject.View);
			}
			return true;
		}

		private void ReFillDCTPropertyDetails(AlfaReference BaseReference)
		{
			// Uses the same lookup order as OnEnterView: first the direct template, then the
			// active one.
			DataCaptureTemplate dct = DBQuery.GetDCT(Cntx, BaseReference);
			if (dct == null) {
				dct = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
			}
			if (dct == null) {
				return;
			}

			List<AlfaProperty> properties = Utility.GetBriritorProperties(Cntx, dct.Class);
			// Every row first gets Count+1 as its order, so rows missing from the template sort
			// last. For example, with 12 rows those get 13, while stored rows take their saved
			// order.
			dsClassProperties.SetColumnValue("ColumnOrder", dsClassProperties.Count + 1);
			// Details are applied in their saved column order.
			dct.DataCaptureTemplateDetails = dct.DataCaptureTemplateDetails.OrderBy(s => s.ColumnOrder).ToList();
			foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in dct.DataCaptureTemplateDetails) {
				AlfaDataSetRow dsCPRow = dsClassProperties.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
				// A detail whose name has no matching grid row is skipped.
				if (dsCPRow == null) {
					continue;
				}

				// Ties the row to its stored detail through the detail's reference.
				dsCPRow.Reference = dataCaptureTemplateDetail.Reference;
				dsCPRow.Values[1].Set(dataCaptureTemplateDetail.Caption);     //Fill Caption
				dsCPRow.Values[2].Set(dataCaptureTemplateDetail.Mandatory);        //Fill Mandatory
				dsCPRow.Values[4].Set(true);        //Fill IsIncluded
				dsCPRow.Values[10].Set(dataCaptureTemplateDetail.EditHint);     //Fill Edit hint
				dsCPRow.Values[13].Set(dataCaptureTemplateDetail.ColumnOrder);     //Fill Order
				// Scalar property types need no filter columns restored.
				switch (dataCaptureTemplateDetail.PropertyType) {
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
						//Nothing to fill
						break;
					// Reference rows are restored only when the class still has the property named
					// by the detail.
					case SupportedPropertyType.Reference:
						AlfaProperty ap = properties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Property));
						if (ap == null) {
							break;
						}

						AlfaDataSetCellInfo cellInfo = dsCPRow.GetCellInfo(7);
						// A stereotype filter fills column 9's range from the property's allowed
						// stereotypes and empties column 8. The stored stereotypes are shown one
						// per line.
						if (dataCaptureTemplateDetail.ReferenceClassFilterType == "Stereotype") {
							dsCPRow.Values[7].Set("Stereotype");
							cellInfo.Range.Select("Stereotype");
							AlfaStrArray allowedTypes = Utility.GetAllRefPropertyStereotypes(Cntx, ap);
							dsCPRow.GetCellInfo(9).Range = allowedTypes.GetStringDataSet();
							dsCPRow.GetCellInfo(8).Range = AlfaDataSetExtensions.GetStringDataSet();
							if (!dataCaptureTemplateDetail.ReferenceClassStereotype.IsNullOrEmpty()) {
								string str = dataCaptureTemplateDetail.ReferenceClassStereotype.BuildString("\r\n");
								dsCPRow.Values[9].Set(str);               //Fill Reference Class Stereotypes
							}
						}
						else if (dataCaptureTemplateDetail.ReferenceClassFilterType == "Report") {
							// A report filter fills column 8's range with the report list and
							// empties column 9, then restores the chosen report if one is set.
							dsCPRow.Values[7].Set("Report");
							cellInfo.Range.Select("Report");
							dsCPRow.GetCellInfo(8).Range = DCTUtility.GetDCTReportDataSet(Cntx, ref dctReportArray);
							dsCPRow.GetCellInfo(9).Range = AlfaDataSetExtensions.GetStringDataSet();
							if (!AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter)) {
								dsCPRow.Values[8].Set(dataCaptureTemplateDetail.ReferenceClassFilter);               //Fill Reference Class Filter
							}
						}
						else {
							dsCPRow.Values[7].Set(dataCaptureTemplateDetail.ReferenceClassFilterType);     //Fill Reference Class Filter Type
						}
						dsCPRow.Values[12].Set(dataCaptureTemplateDetail.ReplaceOnLoad);
						dsCPRow.Values[11].Set(dataCaptureTemplateDetail.AllowAdhocCreation);
						if (string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.PropertyDetails)) {
							break;
						}

						// Property details are stored comma-separated and shown one per line; for
						// example, "A,B" becomes "A\r\nB".
						string transfromedPropDetails = dataCaptureTemplateDetail.PropertyDetails.Split(',').BuildString("\r\n");
						dsCPRow.Values[6].Set(transfromedPropDetails); //Fill Property Details
						break;
					case SupportedPropertyType.ReferenceArray:
						// Reference arrays restore the filter, replace and ad hoc values directly,
						// without setting up the cell ranges.
						dsCPRow.Values[8].Set(dataCaptureTemplateDetail.ReferenceClassFilter);     //Fill Reference Class Filter
						dsCPRow.Values[12].Set(dataCaptureTemplateDetail.ReplaceOnLoad);
						dsCPRow.Values[11].Set(dataCaptureTemplateDetail.AllowAdhocCreation);
						break;
				}
			}
			// Sorting applies the restored order, with non-template rows after the stored ones.
			dsClassProperties.SortByColumn("ColumnOrder");
		}
        #endregion
    }
	#endregion
}
