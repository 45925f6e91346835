/*
 * Drives the editor view for a project-cost data capture template: it checks that the budget or
 * cashout classes are enabled for templates, fills the editor's controls, and builds the grid of
 * class properties the template will capture. OnEnterView decides whether an existing template is
 * being edited and loads it into exDCT. The OnGet handlers then fill each control from the view's
 * base reference, and OnGetPropertiesDetails builds dsClassProperties lazily through Initialize,
 * laying saved template details over it once on edit. Any change to class, project report, fiscal
 * year, cost type or language goes through ResetAll, which throws the grid away so it is rebuilt.
 * OnExitView validates the inputs and persists the details through DCTUtility.InsertDetails.
 */
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Globalization;
using System.Linq;
using static Briritor.Extensions.Helpers.AlfaMMExtensions;

namespace Briritor.Extensions.Core.DCT
{
    [AlfaClass("EditorHandler")]
    public partial class DCTProjectCost_EditorHandler : DCTArtifactEditorHandler
    {
        #region Overrides

        /// <summary>
        /// Runs when the view opens. The BudgetValue class must be among the classes supported for
        /// data capture, and its template properties must be enabled, before the base handler runs;
        /// otherwise the view fails to open with an exception.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            if (!Utility.GetDataCaptureSupportedClasses(Cntx).Contains(BudgetValue.Name))
            {
                throw new Exception(string.Format(DCTErrorMsg.EnableDCT, BudgetValue.Name));
            }
            // Only the BusinessCase property set is checked on entry. The cashout property set is
            // checked later, when the user switches the cost type to CashoutPlanning.
            ValidateDCTEnable(ProjectCostDefType.BusinessCase);

            base.OnEnterView(aView);

            var clsName = Cntx.GetStrValue(aView.BaseReference, Props.Name);
            // Despite its name, instanceNew is true when the instance is not new, that is, when it
            // already exists. Edit mode is also assumed when a name is already filled in.
            bool instanceNew = !Cntx.IsInstanceNew(aView.BaseReference);
            isEdit = instanceNew || (!string.IsNullOrWhiteSpace(clsName));

            if (isEdit)
            {
                // Looks up the saved template first. If none is found, it falls back to the active
                // template read through GetActiveTrDCT. Either way the result is kept in exDCT for
                // OnGetPrimaryLanguage, OnGetData and OnBeforeEdit.
                exDCT = DBQuery.GetDCT(Cntx, aView.BaseReference);
                if (exDCT != null && instanceNew)
                {
                    var clas = Cntx.FindClassByName(exDCT.Class);
                    // This check runs only for an already existing instance. It only warns: the
                    // message is logged and set on the view as a warning, and the view stays open.
                    if (!clas.EnableForDataCaptureTemplates)
                    {
                        var msg = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), clas.Name);
                        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + msg.GetExceptionMessage(AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
                        aView.ErrorState.Set(new Exception(msg), AppError.Warning);
                    }
                }
                if (exDCT == null)
                {
                    exDCT = DBQuery.GetActiveTrDCT(Cntx, aView.BaseReference);
                }
                if (exDCT != null)
                {
                    ErrorMsg msg = DataValidation.ValidateDCTEnable(Cntx, exDCT);
                    if (msg != null && msg.HasError)
                    {
                        ShowProcessingMessage("htmlError", msg.Msg, aView);
                    }
                }
                // The template's class cannot be changed once the template exists.
                aView.FindControl(DCTControlNames.cbClass).Enabled = false;
            }

            // Seeds PrimaryLanguage with the model's primary culture name. OnGetPrimaryLanguage
            // may replace it later with the saved or selected language.
            CultureInfo info = AlfaUtils.GetPrimaryLanguage(Cntx.ModelSource);
            Cntx.PutValue(aView.BaseReference, Props.PrimaryLanguage, info.Name);

            string type = Cntx.GetStrValue(aView.BaseReference, Props.ProjectCostType);
            DisplayReportParameter(aView);
            DisplayProjectCostTypeCntrl(type, aView);
            // The report array loaded here is what the report drop-downs, Initialize and the
            // filter-type change handler read.
            this.dctReportArray = DCTUtility.GetDCTReportArray(Cntx);
        }

        /// <summary>
        /// Persists the editor's state when the view closes. When bRes is false, only the base
        /// handler runs: nothing is validated and nothing is saved.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
            if (!bRes)
            {
                return;
            }

            var primLang = Cntx.GetStrValue(aView.BaseReference, Props.PrimaryLanguage);
            Cntx.PutValue(aView.BaseReference, Props.PrimaryLanguage, primLang);

            var operations = Cntx.GetStrArrayValue(aView.BaseReference, Props.Operations);
            Cntx.PutValue(aView.BaseReference, Props.Operations, operations);

            // The property grid's dataset is read here, before any validation throws, and is
            // handed to InsertDetails as the source of the template's detail rows.
            AlfaDataSet propDS = aView.GetControlDataSet("pCostClassProperties");

            string filterClsName = aView.GetControlDataSet(DCTControlNames.cbClassFilter).GetSelectedValue(0);

            var async = Cntx.GetBoolValue(aView.BaseReference, Props.Async);
            var idocPresentationObj = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl(DCTControlNames.PresentationIdoc)).PresentationObject;
            // For asynchronous export, a selected row with a non-empty reference in the IDoc tree
            // is required. That row's reference becomes the template's IDocLocation.
            if (async && idocPresentationObj.DataSet != null)
            {
                AlfaDataSetRow selectedRow = idocPresentationObj.DataSet.Rows.Find(r => r.IsSelected);
                if (selectedRow == null || AlfaReference.IsNullOrEmpty(selectedRow.Reference))
                {
                    throw new Exception(ExtensionsTr.Translate("Select the document folder to export asynchronously.", true));
                }
                Cntx.PutValue(aView.BaseReference, Props.IDocLocation, selectedRow.Reference);
            }

            // A project report is required for every cost type. Saving is rejected without one.
            AlfaReference projReport = Cntx.GetRefValue(aView.BaseReference, Props.ProjectReport);
            if (AlfaReference.IsNullOrEmpty(projReport))
            {
                throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.ProvideProject));
            }

            AlfaReference classRef = Cntx.GetRefValue(aView.BaseReference, Props.ClassFilter);
            // The filter report and its parameter string are validated only when a class filter
            // report has been chosen.
            if (!AlfaReference.IsNullOrEmpty(classRef))
            {
                string parameters = Cntx.GetStrValue(aView.BaseReference, Props.ClassFilterParams);
                DCTUtility.ValidateProjectCostExportReport(Cntx, classRef, parameters);
            }

            // isEdit and exDCT come from OnEnterView, so InsertDetails can update the existing
            // template instead of creating a new one.
            DCTUtility.InsertDetails(Cntx, isEdit, exDCT, aView.BaseReference, propDS);

            // Table usage entries for BudgetValue are recorded only for asynchronous templates.
            // One more entry is added when a class filter name is selected in cbClassFilter.
            if (async)
            {
                AlfaTableUsageManager.InsertTableUsage(Cntx, aView.BaseReference, BudgetValue.Name, 1, false);
                AlfaTableUsageManager.InsertTableUsage(Cntx, aView.BaseReference, BudgetValue.Name, 2, true);
                if (!string.IsNullOrWhiteSpace(filterClsName))
                {
                    AlfaTableUsageManager.InsertTableUsage(Cntx, aView.BaseReference, BudgetValue.Name, 1, false);
                }
            }
        }

        #endregion

        #region OnGet functions

        /// <summary>
        /// Fills the class drop-down, which offers only BudgetValue and CashoutValue. When no class
        /// is stored yet, BudgetValue is both stored and selected. The control is always disabled,
        /// so the class changes only through OnProjectCostDefTypeChange.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBasicData(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaStrArray costDCTClasses = new AlfaStrArray() { BudgetValue.Name, CashoutValue.Name };
            var ds1 = Cntx.CreateStringDataSet(costDCTClasses);
            string clsName = Cntx.GetStrValue(aView.BaseReference, Props.Class);
            if (string.IsNullOrWhiteSpace(clsName))
            {
                Cntx.PutValue(aView.BaseReference, Props.Class, BudgetValue.Name);
                ds1.Select(BudgetValue.Name, true);
            }
            else
            {
                ds1.Select(clsName, true);
            }

            aCtrl.DataSet = ds1;
            aCtrl.Enabled = false;
        }

        /// <summary>
        /// Fills the filter-report drop-down with the ProjectExport reports. A stored filter
        /// reference is selected directly. With no reference, an empty filter type selects row 0
        /// and the type "All" selects row 1. Any other filter type leaves the selection untouched.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBaseClassFilter(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = DCTUtility.DCTFilterReport(Cntx, this.dctReportArray, DCTReportFilter.ProjectExport);
            DCTUtility.GetUIReportDataSet(Cntx, ds);
            aCtrl.DataSet = ds;
            AlfaReference classRef = Cntx.GetRefValue(aView.BaseReference, Props.ClassFilter);
            if (AlfaReference.IsNullOrEmpty(classRef))
            {
                string filterType = Cntx.GetStrValue(aView.BaseReference, Props.ClassFilterType);
                if (string.IsNullOrWhiteSpace(filterType))
                {
                    var index = 0;
                    ds.Select(index, true);
                }
                else if (filterType.Equals("All"))
                {
                    var index = 1;
                    ds.Select(index, true);
                }
            }
            else
            {
                ds.Select(classRef, true);
            }
        }

        /// <summary>
        /// Does the same for the sample-record drop-down, using the ProjectSamle report filter
        /// together with the SampleRecord and SampleFilterType properties.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSampleReport(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = DCTUtility.DCTFilterReport(Cntx, this.dctReportArray, DCTReportFilter.ProjectSamle);
            DCTUtility.GetUIReportDataSet(Cntx, ds);
            aCtrl.DataSet = ds;
            AlfaReference classRef = Cntx.GetRefValue(aView.BaseReference, Props.SampleRecord);
            if (AlfaReference.IsNullOrEmpty(classRef))
            {
                string filterType = Cntx.GetStrValue(aView.BaseReference, Props.SampleFilterType);
                if (string.IsNullOrWhiteSpace(filterType))
                {
                    var index = 0; ds.Select(index, true);
                }
                else if (filterType.Equals("All"))
                {
                    var index = 1; ds.Select(index, true);
                }
            }
            else
            {
                ds.Select(classRef, true);
            }
        }

        /// <summary>
        /// Builds the monetary-type list from the type info of BudgetValue's MonetaryType property.
        /// Each value shows its class caption, or its translated name when that caption is empty.
        /// Captions are added in the same order as the values, so index i of the captions labels
        /// value i.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetMonetaryType(IAlfaView aView, IAlfaControl aCtrl)
        {
            var budgetClass = Cntx.ModelSource.FindClassByName(BudgetValue.Name).GetProperty(BudgetValue.MonetaryType);
            AlfaStrArray captions = new AlfaStrArray();
            if (budgetClass.TypeInfo != null)
            {
                for (var i = 0; i < budgetClass.TypeInfo.Count; i++)
                {
                    string val = budgetClass.TypeInfo[i];
                    string cap = Cntx.GetClassCaption(val);
                    var res = String.IsNullOrEmpty(cap) ? AlfaCore.Tr.TranslateMM(val) : cap;
                    captions.Add(res);
                }
            }
            var ds = Cntx.CreateStringDataSet(budgetClass.TypeInfo, captions, false, false);
            var type = Cntx.GetStrValue(aView.BaseReference, Props.MonetaryType);
            ds.Select(type, true);
            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// The monetary-code and export-monetary-code drop-downs share one architecture code
        /// dataset. Each selects its own stored id.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetMonetaryCodeId(IAlfaView aView, IAlfaControl aCtrl)
        {
            var ds = DCTUtility.GetArchitectureMonetaryCodeDS(Cntx);
            var id = Cntx.GetStrValue(aView.BaseReference, Props.MonetaryCodeId);
            ds.Select(id, true);
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetExportMonetaryType(IAlfaView aView, IAlfaControl aCtrl)
        {
            var ds = DCTUtility.GetArchitectureMonetaryCodeDS(Cntx);
            var id = Cntx.GetStrValue(aView.BaseReference, Props.ExportMonetaryCodeId);
            ds.Select(id, true);
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetProjectCostType(IAlfaView aView, IAlfaControl aCtrl)
        {
            var ds = ProjectCostDefType.GetDataSet();
            var type = Cntx.GetStrValue(aView.BaseReference, Props.ProjectCostType);
            ds.Select(type, true);
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetCurrency(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Lists currency symbols and keeps the default selection unless currencies are stored.
            // When they are, the selection is cleared first, so only the stored references end up
            // selected.
            CurrencyManager manager = new CurrencyManager(Cntx);
            AlfaDataSet symbolDataSet = manager.CreateSymbolsDataSet(AlfaReference.Empty);
            var val = Cntx.GetRefArrayValue(aView.BaseReference, Props.Currency);
            if (val.Count > 0)
            {
                symbolDataSet.ClearSelect();
                symbolDataSet.Select(val, true);
            }
            aCtrl.DataSet = symbolDataSet;
        }

        /// <summary>
        /// Supplies the property grid. dsClassProperties is built only when it is null, so a
        /// ResetAll forces a rebuild. If Initialize reports missing input, the grid is left without
        /// data.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetPropertiesDetails(AlfaPresentationDataSet anObject)
        {
            if (dsClassProperties == null)
            {
                if (!Initialize(anObject))
                {
                    return;
                }
            }
            anObject.DataSet = dsClassProperties;

            // cpFillOnEdit makes the saved details apply only the first time in edit mode. After a
            // ResetAll or a reset click, the grid is rebuilt without the saved details.
            if (isEdit && cpFillOnEdit)
            {
                ReFillDCTPropertyDetails(anObject.BaseReference);
                cpFillOnEdit = false;
            }

            // Preserve original for future reset.
            dsUClassProperties.Clear();
            dsUClassProperties.CopyFrom(dsClassProperties);
        }

        /// <summary>
        /// Fills the language list with display names, but always stores the culture name. For
        /// example, choosing a display name stores the name returned by GetCultureInfo for it. With
        /// no current value, the saved template's language is used on edit, and the model's primary
        /// culture otherwise.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetPrimaryLanguage(IAlfaView aView, IAlfaControl aCtrl)
        {
            string value = aCtrl.Data;

            var cultureInfo = AlfaUtils.GetPrimaryLanguage(Cntx.ModelSource);
            string initValue = isEdit ? exDCT.PrimaryLanguage : cultureInfo.Name;
            string initDisplayValue = isEdit ? Cntx.GetCultureInfoUIDisplayName(exDCT.PrimaryLanguage) : cultureInfo.GetCultureInfoUIDisplayName();

            AlfaDataSet ds = Cntx.CreateStringDataSet(Cntx.GetAllCultureUIDisplayNames(), true, true);

            if (String.IsNullOrWhiteSpace(value))
            {
                ds.Select(initDisplayValue, true);
                Cntx.PutValue(aView.BaseReference, Props.PrimaryLanguage, initValue);
            }
            else
            {
                ds.Select(value, true);
                cultureInfo = Cntx.GetCultureInfo(value);
                Cntx.PutValue(aView.BaseReference, Props.PrimaryLanguage, cultureInfo.Name);
            }
            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// Lists the DCTOperations enum without its "Delete" entry. That row is given
        /// DCTConstants.tempRef as its reference and is then removed by that reference. Stored
        /// operations are then reselected one by one.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOperations(IAlfaView aView, IAlfaControl aCtrl)
        {
            var ops = Cntx.GetStrArrayValue(aView.BaseReference, Props.Operations);
            var ds = Cntx.CreateEnumDataSet("DCTOperations", false, false);

            AlfaDataSetRow defaultRow = ds.FindRowByValue("Name", "Delete");
            if (defaultRow != null) { defaultRow.Reference = DCTConstants.tempRef; ds.RemoveRow(defaultRow.Reference); }
            aCtrl.DataSet = ds;
            foreach (String val in ops)
            {
                ds.Select(val, true);
            }
        }

        /// <summary>
        /// Fills the IDoc folder tree only for asynchronous templates. TreeLevel is passed by
        /// reference, so the helper can change the level kept in this handler between calls. The
        /// saved IDoc location is passed on edit, and null otherwise.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            var async = Cntx.GetBoolValue(anObject.View.BaseReference, Props.Async);
            if (!async) { return; }
            var exportType = "IDOC Folder";
            JSUtility.GetIdocDataSet(Cntx, "Cost", exportType, anObject, dsIdoc, ref TreeLevel, isEdit, prevIdoc, exDCT?.IDocLocation);
        }

        /// <summary>
        /// Lists Project-filtered reports and selects the stored project report.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetProjectsReport(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = DCTUtility.DCTFilterReport(Cntx, this.dctReportArray, DCTReportFilter.Project);
            AlfaReference projRep = Cntx.GetRefValue(aView.BaseReference, Props.ProjectReport);
            ds.Select(projRep, true);
            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// The fiscal-year list is filled only for CashoutPlanning with a project report set.
        /// Otherwise the control gets no dataset. The years come from the budget buckets, and the
        /// stored integer year is selected by its string form.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetFiscalYear(IAlfaView aView, IAlfaControl aCtrl)
        {
            var type = Cntx.GetStrValue(aView.BaseReference, Props.ProjectCostType);
            if (string.IsNullOrWhiteSpace(type) || !type.Equals(ProjectCostDefType.CashoutPlanning))
            {
                return;
            }
            AlfaReference projRep = Cntx.GetRefValue(aView.BaseReference, Props.ProjectReport);
            if (AlfaReference.IsNullOrEmpty(projRep))
            {
                return;
            }
            var BudgetCntx = GetBudgetCntx(aView);
            Budget BudgetInfo = DCTUtility.GetBudgetInfo(Cntx, BudgetCntx, aView.BaseReference);
            var ds = BudgetInfo.Buckets.GetStringDataSet(false, true);
            var val = Cntx.GetIntValue(aView.BaseReference, Props.FiscalYear);
            aCtrl.DataSet = ds;
            aCtrl.DataSet.Select(val.ToString(), true);
        }

        #endregion

        #region OnButton functions

        /// <summary>
        /// Rebuilds the grid from the class and budget data only. Edits made in the grid are
        /// discarded and saved template details are not reapplied.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnResetClassProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl control = (AlfaControl)aView.FindControl("pCostClassProperties");
            if (control == null)
            {
                return;
            }
            AlfaPresentationDataSet presCntrl = (AlfaPresentationDataSet)control.PresentationObject;
            Initialize(presCntrl);
        }

        /// <summary>
        /// Both buttons change dsClassProperties in place. If the grid has not been built yet, that
        /// dataset is still null.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExcludeAllClassProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateExcludeAll(dsClassProperties);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIncludeAllClassProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            UpdateIncludeAll(dsClassProperties);
        }

        /// <summary>
        /// Every selection that affects which properties exist or how they are described funnels
        /// into ResetAll, so the grid never mixes rows from two configurations.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnClassChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            ResetAll(aView);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnProjectReportChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            ResetAll(aView);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnFiscalYearChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            ResetAll(aView);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCostTypeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            ResetAll(aView);
        }

        /// <summary>
        /// The control shows a display name, which is turned back into a culture name before it is
        /// stored and the grid is rebuilt.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnPrimaryLangChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            string displayValue = aCtrl.Data;
            string value = Cntx.GetCultureInfoName(displayValue);
            Cntx.PutValue(aView.BaseReference, Props.PrimaryLanguage, value);
            ResetAll(aView);
        }

        #endregion

        #region IPropertyMasterDetail

        /// <summary>
        /// Reorders rows of the property grid for the three move actions. Any other action name
        /// does nothing.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecutePropertyAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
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

        #region For Reference

        /// <summary>
        /// Prepares editing of the class filter report parameters. The report reference is handed
        /// over as a string in the presentation globals, along with the current parameters. A
        /// temporary "CntxDummy" instance is made the edit target.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (isEdit && anObject.Globals[Pres.ReportParameters] == null)
            {
                anObject.Globals[Pres.ReportParameters] = exDCT.ClassFilterParams;
            }
            anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");
            AlfaReference clsFilterRef = Cntx.GetRefValue(anObject.View.BaseReference, Props.ClassFilter);
            anObject.Globals[Pres.ReportRef] = clsFilterRef.ToString();
            anObject.Globals[Pres.ReportParameters] = Cntx.GetStrValue(anObject.View.BaseReference, Props.ClassFilterParams);
        }

        /// <summary>
        /// Copies the edited parameter string back onto the template property whatever bRes is. The
        /// two globals are then cleared, so the next edit starts empty.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            string refParams = (string)anObject.Globals[Pres.ReportParameters];
            Cntx.PutValue(anObject.View.BaseReference, Props.ClassFilterParams, refParams);
            anObject.Globals[Pres.ReportParameters] = null;
            anObject.Globals[Pres.ReportRef] = null;
        }

        #endregion For Reference

        #region OnChange functions

        /// <summary>
        /// Changing the filter report invalidates its parameters, so they are cleared after the
        /// parameter display is refreshed.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnExternalRecordProviderChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            DisplayReportParameter(aView);
            Cntx.ClearValue(aView.BaseReference, Props.ClassFilterParams);
        }

        /// <summary>
        /// Reacts only to edits in column 7 of the grid, the reference filter-type column that
        /// ReFillDCTPropertyDetails also writes. DCTUtility.OnChangeFilterType then refreshes the
        /// row for the new filter type.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public virtual void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            AlfaDataSetCellInfo cellInfo = anObject?.LatestUpdateInfo?.First().CellInfo;
            if (anObject == null || cellInfo == null)
                return;

            if (cellInfo.Col == 7)
            {
                DCTUtility.OnChangeFilterType(Cntx, anObject, this.dctReportArray);
            }
        }

        /// <summary>
        /// Keeps the class in step with the cost type: CashoutPlanning uses CashoutValue and every
        /// other type uses BudgetValue. Problems with cashout support are shown as warnings rather
        /// than thrown, so the switch still happens.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnProjectCostDefTypeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            var type = aCtrl.Data;
            if (type.Equals(ProjectCostDefType.CashoutPlanning))
            {
                if (!Utility.GetDataCaptureSupportedClasses(Cntx).Contains(CashoutValue.Name))
                {
                    string msg = string.Format(DCTErrorMsg.EnableDCT, CashoutValue.Name);
                    aView.ErrorState.Set(new Exception(msg), AppError.Warning);
                }
                try
                {
                    ValidateDCTEnable(ProjectCostDefType.CashoutPlanning);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Warning);
                }
                Cntx.PutValue(aView.BaseReference, Props.Class, CashoutValue.Name);
            }
            else
            {
                Cntx.PutValue(aView.BaseReference, Props.Class, BudgetValue.Name);
            }

            // Toggles the controls for the new cost type. The grid itself is rebuilt through
            // OnCostTypeChange, not here.
            DisplayProjectCostTypeCntrl(type, aView);
        }

        #endregion OnChange functions

        #endregion IPropertyMasterDetail

        #region Functions

        /// <summary>
        /// Discards the built grid and its copy, clears the processing message and the class
        /// stereotype, and then rebuilds straight away when the property grid control exists.
        /// </summary>
        private void ResetAll(IAlfaView aView)
        {
            dsClassProperties = null;
            dsUClassProperties.Clear();
            ShowProcessingMessage("htmlError", "", aView);
            Cntx.ClearValue(aView.BaseReference, Props.ClassStereotype);
            AlfaControl control = (AlfaControl)aView.FindControl("pCostClassProperties");
            if (control == null)
            {
                return;
            }
            AlfaPresentationDataSet presCntrl = (AlfaPresentationDataSet)control.PresentationObject;
            OnGetPropertiesDetails(presCntrl);
        }

        /// <summary>
        /// Builds dsClassProperties from the view's current settings and returns whether it did. It
        /// returns false without building when the class is empty, when no project report is set
        /// (shown on the grid's caption bar), when CashoutPlanning has a fiscal year below 1, or
        /// when the budget info reports an error.
        /// </summary>
        private bool Initialize(AlfaPresentationDataSet anObject)
        {
            string cls = Cntx.GetStrValue(anObject.BaseReference, Props.Class);
            if (string.IsNullOrWhiteSpace(cls))
            {
                return false;
            }

            AlfaReference projRep = Cntx.GetRefValue(anObject.BaseReference, Props.ProjectReport);
            if (AlfaReference.IsNullOrEmpty(projRep))
            {
                AlfaPresentationDataSet presCls = (AlfaPresentationDataSet)((AlfaControl)anObject.View.FindControl("pCostClassProperties")).PresentationObject;
                presCls.CaptionBarException = new Exception(ExtensionsTr.Tr(DCTErrorMsg.ProvideProject));
                return false;
            }
            BudgetCntx BudgetCntx = GetBudgetCntx(anObject.View);
            DCTCntx DCTCntx = new DCTCntx();
            DCTCntx.Cntx = Cntx;
            DCTCntx.DCTReportArray = this.dctReportArray;
            // GetDCTReportDataSet takes the report array by reference, so the helper can replace
            // this handler's dctReportArray. It runs after DCTReportArray has been assigned, so
            // the context holds the array from before this call.
            DCTCntx.ReportDataSet = DCTUtility.GetDCTReportDataSet(Cntx, ref this.dctReportArray);
            DCTCntx.IsEdit = isEdit;
            DCTCntx.DataCaptureTemplate = new DataCaptureTemplate()
            {
                Class = Cntx.GetStrValue(anObject.BaseReference, Props.Class),
                PrimaryLanguage = Cntx.GetStrValue(anObject.BaseReference, Props.PrimaryLanguage),
            };

            // The monetary type depends on the cost type. BusinessCase uses the user's choice,
            // while CostAccrual and CashoutPlanning use fixed cost-type enums. Any other cost type
            // leaves it unset.
            switch (BudgetCntx.ProjectCostDefType)
            {
                case ProjectCostDefType.BusinessCase:
                    BudgetCntx.MonetaryType = Cntx.GetStrValue(anObject.BaseReference, Props.MonetaryType);
                    break;
                case ProjectCostDefType.CostAccrual:
                    BudgetCntx.MonetaryType = BudgetValue.Enums.CostType;
                    break;
                case ProjectCostDefType.CashoutPlanning:
                    BudgetCntx.MonetaryType = CashoutValue.Enums.CostType;
                    if (BudgetCntx.FiscalYear < 1)
                    {
                        return false;
                    }
                    break;
            }

            BudgetCntx.BudgetInfo = DCTUtility.GetBudgetInfo(Cntx, BudgetCntx, anObject.BaseReference);
            if (BudgetCntx.BudgetInfo.HasError)
            {
                AlfaPresentationDataSet presCls = (AlfaPresentationDataSet)((AlfaControl)anObject.View.FindControl("pCostClassProperties")).PresentationObject;
                presCls.CaptionBarException = new Exception(BudgetCntx.BudgetInfo.Msg);
                // The message area is cleared first, so the budget error is shown as a warning in
                // place of any earlier message.
                this.ShowProcessingMessage("htmlError", "", anObject.View);
                this.ShowProcessingMessage("htmlError", BudgetCntx.BudgetInfo.Msg, anObject.View, MessageType.Warning);
                return false;
            }

            dsClassProperties = Utility.GetBudgetValueClassPropertyDataSet(DCTCntx, BudgetCntx);

            // Each row's Tag holds its original position. For example, the third row built gets
            // Tag 2.
            for (int i = 0; i < dsClassProperties.Count; i++)
            {
                dsClassProperties.Rows[i].Tag = i;
            }

            // A non-null Tag on the dataset carries a message from the property builder, which is
            // shown in the error area. Otherwise the area is cleared.
            if (dsClassProperties.Tag != null)
            {
                ShowProcessingMessage("htmlError", dsClassProperties.Tag.ToString(), anObject.View);
            }
            else
            {
                ShowProcessingMessage("htmlError", "", anObject.View);
            }
            return true;
        }

        /// <summary>
        /// Lays a saved template's details over the freshly built grid, matching rows by property
        /// name. Saved properties that are not in the grid are skipped.
        /// </summary>
        private void ReFillDCTPropertyDetails(AlfaReference BaseReference)
        {
            DataCaptureTemplate dct = DBQuery.GetDCT(Cntx, BaseReference);
            if (dct == null)
            {
                dct = DBQuery.GetActiveTrDCT(Cntx, BaseReference);
            }
            if (dct == null)
            {
                return;
            }

            List<AlfaProperty> classDetails = Utility.GetBriritorProperties(Cntx, dct.Class);
            // Every row first gets the order Count + 1, and saved rows then overwrite it with
            // their own order before the sort. For example, with 5 rows every row gets 6, saved
            // rows ordered 1 and 2 take those values, and after the sort they lead with the
            // unsaved rows after them.
            dsClassProperties.SetColumnValue("ColumnOrder", dsClassProperties.Count + 1);

            dct.DataCaptureTemplateDetails = dct.DataCaptureTemplateDetails.OrderBy(s => s.ColumnOrder).ToList();
            foreach (DataCaptureTemplateDetails dataCaptureTemplateDetail in dct.DataCaptureTemplateDetails)
            {
                AlfaDataSetRow row = dsClassProperties.FindRowByValue("Name", dataCaptureTemplateDetail.Name);
                if (row == null)
                    continue;

                // The saved detail's reference replaces the row reference, which ties the row to
                // its stored detail.
                row.Reference = dataCaptureTemplateDetail.Reference;
                row.Values[1].Set(dataCaptureTemplateDetail.Caption);
                row.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                row.Values[4].Set(true);
                row.Values[10].Set(dataCaptureTemplateDetail.EditHint);
                row.Values[13].Set(dataCaptureTemplateDetail.ColumnOrder);

                // Only reference and reference-array properties need more columns restored. Scalar
                // types and unknown types continue to the next detail here.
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
                    default:
                        {
                            continue;
                        }
                    case SupportedPropertyType.Reference:
                        {
                            var clsProp = classDetails.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Property));
                            if (clsProp == null) { continue; }

                            //User reference fill
                            AlfaDataSetCellInfo cell = row.GetCellInfo(7);

                            // For a stereotype filter, column 9 gets the property's possible
                            // stereotypes as its range and column 8 gets an empty range. Saved
                            // stereotypes are stored as one "\r\n"-joined string.
                            if (dataCaptureTemplateDetail.ReferenceClassFilterType == ClassFilterType.Stereotype)
                            {
                                row.Values[7].Set(ClassFilterType.Stereotype);
                                cell.Range.Select(ClassFilterType.Stereotype, true);

                                AlfaStrArray strs = Utility.GetAllRefPropertyStereotypes(Cntx, clsProp);
                                AlfaDataSetCellInfo typeInfo = row.GetCellInfo(9);
                                AlfaDataSet strDs = strs.GetStringDataSet(true);
                                typeInfo.Range = strDs;

                                AlfaDataSetCellInfo rep = row.GetCellInfo(8);
                                AlfaDataSet dataSet = AlfaDataSetExtensions.GetStringDataSet();
                                rep.Range = dataSet;
                                if (!dataCaptureTemplateDetail.ReferenceClassStereotype.IsNullOrEmpty())
                                {
                                    string vals = dataCaptureTemplateDetail.ReferenceClassStereotype.BuildString("\r\n");
                                    row.Values[9].Set(vals);
                                }
                            }
                            else if (dataCaptureTemplateDetail.ReferenceClassFilterType == ClassFilterType.Report)
                            {
                                row.Values[7].Set(ClassFilterType.Report);
                                cell?.Range.Select(ClassFilterType.Report, true);

                                var dctReportDS = DCTUtility.GetDCTReportDataSet(Cntx, ref this.dctReportArray);
                                AlfaDataSetCellInfo typeInfo = row.GetCellInfo(8);
                                if (typeInfo != null)
                                {
                                    typeInfo.Range = dctReportDS;
                                }

                                AlfaDataSetCellInfo rep = row.GetCellInfo(9);
                                AlfaDataSet dataSet = AlfaDataSetExtensions.GetStringDataSet();
                                if (rep != null) { rep.Range = dataSet; }
                                if (!AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
                                {
                                    row.Values[8].Set(dataCaptureTemplateDetail.ReferenceClassFilter);
                                }
                            }
                            else
                            {
                                row.Values[7].Set(dataCaptureTemplateDetail.ReferenceClassFilterType);
                            }
                            row.Values[12].Set(dataCaptureTemplateDetail.ReplaceOnLoad);
                            row.Values[11].Set(dataCaptureTemplateDetail.AllowAdhocCreation);
                            // Saved property details are stored comma-separated and shown one per
                            // line. For example, "A,B" becomes "A\r\nB".
                            if (string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.PropertyDetails))
                                continue;

                            string props = dataCaptureTemplateDetail.PropertyDetails.
                                Split(new[] { ',' }, StringSplitOptions.None).BuildString("\r\n");
                            row.Values[6].Set(props);
                            continue;
                        }
                    // Reference arrays break out of the switch and reach the block after it, which
                    // restores the filter reference, ReplaceOnLoad and AllowAdhocCreation without
                    // the filter-type handling above.
                    case SupportedPropertyType.ReferenceArray:
                        {
                            break;
                        }
                }

                // For reference array properties
                row.Values[8].Set(dataCaptureTemplateDetail.ReferenceClassFilter);
                row.Values[12].Set(dataCaptureTemplateDetail.ReplaceOnLoad);
                row.Values[11].Set(dataCaptureTemplateDetail.AllowAdhocCreation);
            }
            // The sort by ColumnOrder applies the order set above.
            dsClassProperties.SortByColumn("ColumnOrder");
        }

        /// <summary>
        /// Shows or hides the monetary-code, export-code, cost-type and fiscal-year controls for
        /// each cost type. Only CashoutPlanning shows the fiscal year. An empty or unknown type
        /// leaves visibility as it was.
        /// </summary>
        private void DisplayProjectCostTypeCntrl(string type, IAlfaView aView)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return;
            }
            AlfaControl monetaryCodeIdExportCntrl = (AlfaControl)aView.FindControl(DCTControlNames.cbExportMonetaryCodeId);
            AlfaControl monetaryCodeIdCntrl = (AlfaControl)aView.FindControl(DCTControlNames.cbMonetaryCodeId);
            AlfaControl costTypeConrl = (AlfaControl)aView.FindControl(DCTControlNames.cbCostType);
            AlfaControl fiscalYearCntrl = (AlfaControl)aView.FindControl(DCTControlNames.cbFiscalYear);
            switch (type)
            {
                case ProjectCostDefType.BusinessCase:
                    {
                        monetaryCodeIdExportCntrl.Visible = false;
                        monetaryCodeIdCntrl.Visible = false;
                        costTypeConrl.Visible = true;
                        fiscalYearCntrl.Visible = false;
                        break;
                    }
                case ProjectCostDefType.CostAccrual:
                    {
                        monetaryCodeIdExportCntrl.Visible = true;
                        monetaryCodeIdCntrl.Visible = true;
                        costTypeConrl.Visible = false;
                        fiscalYearCntrl.Visible = false;
                        break;
                    }
                case ProjectCostDefType.CashoutPlanning:
                    {
                        monetaryCodeIdExportCntrl.Visible = true;
                        monetaryCodeIdCntrl.Visible = true;
                        costTypeConrl.Visible = false;
                        fiscalYearCntrl.Visible = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Takes a snapshot of the project report, stereotype, cost type and fiscal year from the
        /// view. A missing fiscal year comes through as whatever GetIntValue returns for it, which
        /// Initialize compares against 1.
        /// </summary>
        private BudgetCntx GetBudgetCntx(IAlfaView aView)
        {
            BudgetCntx BudgetCntx = new BudgetCntx();
            AlfaReference projRep = Cntx.GetRefValue(aView.BaseReference, Props.ProjectReport);
            BudgetCntx.ProjectReport = projRep;
            BudgetCntx.DCTStereotype = Cntx.GetStrValue(aView.BaseReference, Props.Stereotype);
            string projCstType = Cntx.GetStrValue(aView.BaseReference, Props.ProjectCostType);
            BudgetCntx.ProjectCostDefType = projCstType;
            var FY = Cntx.GetIntValue(aView.BaseReference, Props.FiscalYear);
            BudgetCntx.FiscalYear = FY;
            return BudgetCntx;
        }

        /// <summary>
        /// Throws when any template property of the chosen class is not enabled for data capture.
        /// For example, if the template properties are A and B and only A is enabled, B remains and
        /// appears in the message. Every cost type other than CashoutPlanning checks BudgetValue.
        /// </summary>
        private void ValidateDCTEnable(string projectCostDefType)
        {
            List<string> dctProps = null;
            AlfaPropertyArray classProps = null;
            var className = BudgetValue.Name;
            if (ProjectCostDefType.CashoutPlanning.Equals(projectCostDefType))
            {
                dctProps = CashoutValue.GetDCTProperties();
                classProps = Cntx.FindClassByName(CashoutValue.Name).Properties;
                className = CashoutValue.Name;
            }
            else
            {
                dctProps = BudgetValue.GetDCTProperties();
                classProps = Cntx.FindClassByName(BudgetValue.Name).Properties;
            }

            foreach (AlfaProperty prop in classProps)
            {
                if (prop.EnableForDataCaptureTemplates) { dctProps.RemoveAll(s => s == prop.Name); }
            }

            if (dctProps.Count > 0)
            {
                throw new Exception(string.Format(DCTErrorMsg.EnableDCTForClassAndProp,
                    className, string.Join(",", dctProps)));
            }
        }

        #endregion Functions

        #region Variables used

        /// <summary>
        /// Holds the grid's rows. Null means the grid must be rebuilt by Initialize on the next
        /// OnGetPropertiesDetails.
        /// </summary>
        private AlfaDataSet dsClassProperties;
        /// <summary>
        /// Set once in OnEnterView and read by the grid, language, IDoc and save logic.
        /// </summary>
        private bool isEdit;
        /// <summary>
        /// The template being edited, or null when none was found.
        /// </summary>
        private DataCaptureTemplate exDCT;
        private AlfaDataSet dsIdoc;

        // Reference to the dataset containing all class properties, including those already in the database.
        private AlfaDataSet dsUClassProperties = new AlfaDataSet();

        // To refill the data on edit mode
        private bool cpFillOnEdit = true;

        /// <summary>
        /// prevIdoc and TreeLevel hold the IDoc tree state that is passed to
        /// JSUtility.GetIdocDataSet. TreeLevel starts at 1.
        /// </summary>
        private AlfaReference prevIdoc = AlfaReference.Empty;
        private int TreeLevel = 1;
        #endregion
    }
}
