/*
 * Edits which columns a data workbench's portfolio chart uses for its X, Y and P values.
 * OnEnterView must run first: it finds the workbench, indexes the workbench's available columns
 * and loads the current perspective's stored report XML into report. The three OnGetControlData
 * handlers each fill a combo box with the usable columns and preselect the column stored for that
 * axis. OnButtonClick reads the combo selections back into report, requires X and Y, writes the
 * XML back to the perspective, refreshes the usage cache and rescans the owning presentation
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class DataWorkbenchCustomPortfolioReportDesignerWeb_SubViewHandler: CustomPortfolioReportDesignerWeb
    {
        #region Field 
        AlfaDataWorkbench workbench;
        DataWorkbenchPortfolioReportDef currentPerspective;
        public AlfaDataWorkbench DataWorkbench 
        { 
            get { return workbench; } 
        }
        /// <summary>
        /// Maps ClassName + ClassAlias + Name to the workbench's own column objects. It is filled
        /// in InitForDataWorbench, and a later column with the same key overwrites an earlier one.
        /// </summary>
        Hashtable availableColummsHash = new Hashtable();
        #endregion Field

        public DataWorkbenchCustomPortfolioReportDesignerWeb_SubViewHandler()
		{
		}

        #region API
        /// <summary>
        /// Resolves a column to the workbench's instance with the same key, so GetValidCols reads
        /// ShowName, Type and MeasurmentUnitDisplay from that instance; if no match exists, the
        /// argument itself is returned.
        /// </summary>
        public AlfaQueryProperty GetQueryProperty(AlfaQueryProperty aProp)
        {
            string hashKey = aProp.ClassName + aProp.ClassAlias + aProp.Name;
            AlfaQueryProperty result = (AlfaQueryProperty)availableColummsHash[hashKey];
            if (result == null) return aProp;
            return result;
        }
        #endregion API
		
        #region Private methods
        /// <summary>
        /// Sets only ms from the context and does not call the base implementation; OnEnterView
        /// sets ms again before initialising.
        /// </summary>
        protected override void InitBase(IAlfaView aView)
        {
            ms = Cntx.ModelSource;
        }
        void InitForDataWorbench(IAlfaView aView)
        {

            aView.Caption = Tr.Translate(QuanoLix.EnumCommonExtensions.GetDescription(AlfaUIControlTexts.PortfolioReportSettings));
            
            // The "DataWorkbenchObject" global is only a default: when a presentation object sits
            // under the subview key, the OwnerTag of its view definition replaces it, and the
            // as-cast yields null if that tag is not a workbench.
            this.workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];
            AlfaPresentationObject presObject = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
            if (presObject != null)
            {
                this.workbench = (presObject.View.ViewDef as AlfaPresentationDef).OwnerTag as AlfaDataWorkbench;
            }

            // Every available column is indexed here so that GetQueryProperty can later swap the
            // chart's candidate columns for these instances.
            AlfaQueryPropArray qps = this.workbench.AllAvailableColumns(true);
            for (int i = 0; i < qps.Count; i++)
            {
                AlfaQueryProperty prop = qps[i];
                string hashKey = prop.ClassName + prop.ClassAlias + prop.Name;
                availableColummsHash[hashKey] = prop;
            }
            
            // The as-cast leaves currentPerspective null when the perspective is not a portfolio
            // report definition; ReadXml then throws, and OnEnterView shows that in the view's
            // error state.
            currentPerspective = this.workbench.CurrentPerspective as DataWorkbenchPortfolioReportDef;
            // report starts as a fresh object bound to this workbench and takes its X, Y and P
            // columns from the perspective's stored XML; OnButtonClick later writes it back.
            report = new DataWorkbenchCustomPortfolioReportDef(workbench);
            report.ReadXml(currentPerspective.ReportDef);
            AlfaControl icon = aView.FindControl("ChartIcon") as AlfaControl;
            if (icon != null)
            {
                icon.Picture = "PortfolioChart";
                // Tries a language-specific icon variant. Any exception, for example from
                // GetCultureInfo with an unsupported code, is swallowed, so the plain
                // "PortfolioChart" picture stays.
                try
                {
                    int ac = Cntx.ModelSource.DataCulture;
                    // A DataCulture of 127 is replaced by the culture manager's default or
                    // configured code; if that is also 127, no variant is tried.
                    if (ac == 127)
                    {
                        ac = Cntx.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode;
                    }

                    if (ac != 127)
                    {
                        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(ac);
                        string postfix = "";
                        // English keeps the base name, while another language appends its code, so
                        // a German culture gives "PortfolioChart_de". The variant is used only if
                        // FreeIcons contains an icon with that name.
                        if (ci.TwoLetterISOLanguageName != "en")
                        {
                            postfix = "_" + ci.TwoLetterISOLanguageName;
                        }

                        string iconName = icon.Picture + postfix;
                        if (Cntx.ModelSource.IconManager.FreeIcons.FindByName(iconName) != null)
                        {
                            icon.Picture = iconName;
                        }
                    }

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Builds the sorted choice list for the combos, or returns null when the workbench
        /// definition is invalid, in which case the callers leave the control untouched. aNames
        /// collects column names and aTranslationNames collects display texts. Every branch appends
        /// to both or to neither, so the two arrays keep the same length. bEmptyLine is passed
        /// through to CreateStringDataSet; only the P combo asks for it.
        /// </summary>
        AlfaDataSet GetValidCols(bool bEmptyLine)
        {
            if (!DataWorkbench.Def.IsValid())
                return null;
            
            AlfaStrArray aNames = new AlfaStrArray();
            AlfaStrArray aTranslationNames = new AlfaStrArray();
            foreach (AlfaQueryProperty aqp in DataWorkbench.GetPropertiesForPortfolioChart())
            {
                AlfaQueryProperty prop = GetQueryProperty(aqp);
                if (prop.IsProperty)
                {
                    AlfaProperty alfaProp = prop.GetProperty(ms);

                    // A model property is kept only if it resolves against the model source, is
                    // not a shadow, and is either not a container or has an Unknown type.
                    if (
                         (alfaProp != null)
                         && (!alfaProp.IsShadow) &&
                         (!alfaProp.IsContainer() || alfaProp.Type == AlfaValueType.Unknown)
                        )
                    {
                        aTranslationNames.Add(Tr.TranslateMM(prop.ShowName));
                        aNames.Add(prop.Name);
                    }
                }
                else if (prop.Type == "GenericAttribute")      // generic attribute 
                {
                    AlfaDataWorkbencConfigProperty gaprop = prop as AlfaDataWorkbencConfigProperty;
                    if (gaprop != null)
                    {
                        Dictionary<string, GenericAttributeDataWorkbench> gaDictionary;

                        if (workbench.GetAvailableGenericAttributes().TryGetValue(gaprop.GenericAttributeName, out gaDictionary))
                        {
                            var ga = workbench.GetFirstGenericAttributeFromStereotypeDictionary(gaDictionary);

                            // Skipping before any append keeps both arrays aligned: non-text
                            // generic attributes, or entries where no attribute was found in the
                            // dictionary, are left out entirely.
                            if (ga == null || ga.Type != AttributeType.Text)
                            {
                                continue;
                            }

                            AlfaTrValue gatrans = null;
                            if (ga.NameTranslations != null)
                                gatrans = ga.NameTranslations.FindByCulture(ms.CurrentCulture.LCID);
                            // The display text is the attribute's name translation for the current
                            // culture's LCID when that translation is defined; otherwise it is the
                            // raw attribute name.
                            if (gatrans != null && gatrans.Defined())
                                aTranslationNames.Add(gatrans.Datum);
                            else
                                aTranslationNames.Add(gaprop.GenericAttributeName);
                        }
                        else
                        {
                            aTranslationNames.Add(gaprop.GenericAttributeName);
                        }

                        // The attribute name is listed even when it is missing from the available
                        // generic attributes; in that case its name is also used as the display
                        // text.
                        aNames.Add(gaprop.GenericAttributeName);
                    }
                }
                else if (prop.Type != "RoleType")
                {
                    // Other columns, except role types, show their translated name followed by the
                    // measurement-unit text.
                    aTranslationNames.Add(Tr.TranslateMM(prop.ShowName) + prop.MeasurmentUnitDisplay);
                    aNames.Add(prop.Name);
                }
            }

            var ds = Cntx.CreateStringDataSet(aNames, aTranslationNames, false, bEmptyLine);
            ds.Sort();
            return ds;
        }

        #endregion Private methods

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetXValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ads = this.GetValidCols(false);
                if (ads == null)
                    return;
                aCtrl.DataSet = ads;

                // Selects the stored column by name so the combo opens on the current setting.
                string colName = (report as PortfolioReportDef).XValColumn;
                aCtrl.DataSet.Select(colName, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ads = this.GetValidCols(false);
                if (ads == null)
                	return;
                aCtrl.DataSet = ads;
                
                string colName = (report as PortfolioReportDef).YValColumn;
                aCtrl.DataSet.Select(colName, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
            
        }
        /// <summary>
        /// Uses an empty line, so the P combo can be cleared; OnButtonClick requires only X and Y.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ads = this.GetValidCols(true);
                if (ads == null)
                    return;
                aCtrl.DataSet = ads;

                string colName = (report as PortfolioReportDef).PValColumn;
                aCtrl.DataSet.Select(colName, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #region EditorHandler
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
			    
			  	ms = Cntx.ModelSource;
                InitForDataWorbench(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }

        }
        /// <summary>
        /// Applies the three combo selections and saves. A combo missing from the view leaves that
        /// report column unchanged. A combo present with nothing selected clears its column.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                
                var xvalCmb = aView.FindControl("cmbXValue");
                if (xvalCmb != null)
                {
                    string xColumnName = "";
                    report.XValColumn = "";
                    if (xvalCmb.DataSet?.SelectedIndexes.Count > 0)
                        xColumnName = xvalCmb.DataSet.GetFirstSelectedRow().Values[0].Datum as string;
                    report.XValColumn = xColumnName;
                }
                
                var yvalCmb = aView.FindControl("cmbYValue");
                if (yvalCmb != null)
                {
                    string yColumnName = "";
                    report.YValColumn = "";
                    if (yvalCmb.DataSet?.SelectedIndexes.Count > 0)
                        yColumnName = yvalCmb.DataSet.GetFirstSelectedRow().Values[0].Datum as string;
                    report.YValColumn = yColumnName;
                }
                
                var pvalCmb = aView.FindControl("cmbPValue");
                if (pvalCmb != null)
                {
                    string pColumnName = "";
                    report.PValColumn = "";
                    if (pvalCmb.DataSet?.SelectedIndexes.Count > 0)
                        pColumnName = pvalCmb.DataSet.GetFirstSelectedRow().Values[0].Datum as string;
                    report.PValColumn = pColumnName;
                }

                // Throwing before WriteXml keeps the perspective's stored XML unchanged when X or
                // Y is empty; the catch turns the translated message into the view's error state.
                if (string.IsNullOrEmpty(report.XValColumn) || string.IsNullOrEmpty(report.YValColumn))
                {
                    throw new  AlfaSolutionException(Tr.Translate(QuanoLix.EnumCommonExtensions.GetDescription(AlfaError.UI_DWB_PORFOLIO_MANDATORYFIELDS)));
                }
                currentPerspective.ReportDef = report.WriteXml();
                
                // Update the cached usage status, so the usage-nr in the workbench will be updated
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(
                    workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference,
                    workbench.Cnfg, false, workbench.Def.ConfigName, workbench.PersistChanges);
                
                // Rescans the presentation object that opened this subview, when there is one, so
                // it redraws with the new settings.
                AlfaPresentationObject owningPanelObject = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
                if (owningPanelObject != null)
                {
                    owningPanelObject.RescanObject();
                }
                
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion EditorHandler
    }
}
