/*
 * Serves a report view that shows a pivot grid. CreateView builds the report's view definition
 * from an embedded XML resource, and GetTranslatableStrings and ScanForQueries read the pivot
 * definition held in the view's HtmlView presentation control to expose its query. At run time
 * OnEnterView creates the PivotTableManager kept in ptm and loads the design, user-saved and
 * context layouts into it. The data, action, selector, instance, edit and bookmark handlers all
 * work through that field, so OnEnterView must run before them. OnGetData turns the current
 * definition into the grid's HTML.
 */
using System;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CustomPivotTable : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Replaced with a new manager on every OnEnterView, so layout state from an earlier entry
        /// does not carry over. Handlers that use it depend on that call having happened first.
        /// </summary>
        private PivotTableManager ptm;

        public CustomPivotTable()
        {
        }

        /// <summary>
        /// Walks the view's control tree and returns the first control whose Type is "Presentation"
        /// and SubType is "HtmlView". It returns null for a null view or when no control matches,
        /// and both query-reading methods then stop early.
        /// </summary>
        private static AlfaControlDef? GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }

            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "HtmlView");
        }

        /// <summary>
        /// Returns an empty array when there is no HtmlView control or its XmlDef is empty.
        /// Otherwise the trimmed query goes to the translation scanner. Only errors from scanning
        /// are logged at debug level; the array is still returned.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            var ret = new AlfaStrArray();
            var controlDef = GetGraphicControlDef(aReport.ViewDef);
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
            {
                return ret;
            }

            var tableDef = new CustomPivotTableDef();
            // ReadXml runs outside the try, so an exception while reading the definition reaches
            // the caller.
            tableDef.ReadXml(controlDef.XmlDef);
            try
            {
                AlfaTranslationScanner.ScanReportQuery(tableDef.QueryString.Trim(), ret, Cntx.ModelSource);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }

            return ret;
        }

        /// <summary>
        /// Adds the pivot query under the control's name; unlike the translation scan, the query
        /// string is not trimmed here. It does nothing when the owner is not an AlfaReport or there
        /// is no usable control XML.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            var report = aQueryInfoObj.Owner as AlfaReport;
            if (report == null)
            {
                return;
            }

            var controlDef = GetGraphicControlDef(report.ViewDef);
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
            {
                return;
            }

            var tableDef = new CustomPivotTableDef();
            tableDef.ReadXml(controlDef.XmlDef);
            try
            {
                aQueryInfoObj.AddQuery(tableDef.QueryString, controlDef.Name);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Leaves the report unchanged when the resource reads as an empty string. Otherwise the
        /// report's view is rebuilt from the resource plus the fixed settings below.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            var aView = new AlfaViewDef();
            var strXmlView = SolutionCommonUtil.ReadResourceAsString("ITPlan.CustomReportHandlers.Resources.CustomPivotTable_View.xml");
            if (strXmlView == "")
            {
                return;
            }

            XmlTextReader tr = null;
            System.IO.StringReader sr = null;
            try
            {
                sr = new System.IO.StringReader(strXmlView);
                tr = new XmlTextReader(sr);

                // Every AlfaView element the reader meets is read into the same aView, so a later
                // one reads over an earlier one.
                while (tr.Read())
                {
                    if (tr.NodeType == XmlNodeType.Element && tr.Name == "AlfaView")
                    {
                        aView.ReadXml(tr);
                    }
                }
            }
            finally
            {
                // Runs even when parsing throws, so both readers are closed on every path.
                if (sr != null) sr.Close();
                if (tr != null) tr.Close();
            }

            // These assignments come after the XML is read, so they override any value the
            // resource gave for the same properties.
            aView.CanCreateBookmark = true;
            aView.OwnerTag = aReport;
            aView.Name = "Report_View";
            aView.Caption = Tr.TranslateMM(aReport.Caption);
            aView.SaveContext = true;
            aView.Type = AlfaViewDef.Types.GraphicView;
            aView.DesignType = AlfaViewDef.DesignTypes.Undefined;
            aView.Accessibility = AlfaAccessibility.ReadWrite;
            aView.Height = 600;

            var tableDef = new CustomPivotTableDef();
            // A fresh, default definition is passed, so the help index reflects default pivot
            // settings rather than any stored design.
            aView.HelpIndex = PivotTableManager.GetHelpIndexName(tableDef);

            aReport.ViewDef = aView;
            // The definition object and its serialized XML are stored together so both forms on
            // the report match.
            aReport.View = aView.WriteXml();
        }  

        /// <summary>
        /// Entry steps run in this order: design definition from the report's Tag, caption, current
        /// definition, help topic, user-saved definitions, then the context taken from the view and
        /// applied to Globals. Any exception goes to the view's error state and can leave ptm
        /// partly set up.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                wj = (AlfaReport)aView.ViewDef.OwnerTag;
                ptm = new PivotTableManager(Cntx);

                // Populate the Pivot Table Manager
                if (wj != null)
                {
                    ptm.ReportId = wj.InstanceId;
                    // Only a Tag of type CustomPivotTableDef becomes the design definition; any
                    // other Tag leaves DesignDef as the new manager set it.
                    if (wj.Tag != null && wj.Tag is CustomPivotTableDef tableDef)
                    {
                        ptm.DesignDef = tableDef;
                    }

                    // Falls back from Caption to Name to an empty string; for example a null
                    // caption and the name "Sales" give "Sales".
                    ptm.SuggestedCaption = wj.Caption ?? wj.Name ?? string.Empty;
                    ptm.SetCurrentPivotTableDef(wj);

                    // Set up and initialize the 'Help' topic for the current PivotTableDef
                    ptm.SetViewHelpIndex((AlfaView)aView, ptm.CurrentTableDef);
                }

                // Work out which, if any, of the existing user saved Pivot Tables should populate the Pivot Grid
                ptm.CheckUserPivotTableDefs();

                var context = ptm.GetDevExpressReportContext(aView);
                ptm.SetDevExpressPivotTableDefFromContext(aView.Globals, context);
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Leaves HtmlText untouched when bExecute is false.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetData(AlfaPresentationHtml anObject)
        {
            try
            {
                if (!bExecute)
                {
                    return;
                }

                // Starts from the definition in the control's XML when a control is present, or
                // from a default definition otherwise. At design time it is replaced by
                // ptm.DesignDef.
                var tableDef = new CustomPivotTableDef();
                if (anObject != null && anObject.Control != null)
                {
                    tableDef.ReadXml(anObject.Control.XmlDef);
                }

                if (ptm.IsDesignTime())
                {
                    tableDef = ptm.DesignDef;
                }

                // CurrentTableDef is set before the buttons are initialized and the HTML is
                // generated, so both see the definition chosen above.
                ptm.CurrentTableDef = tableDef;
                ptm.InitializePresentationObjectButtons(anObject);
                if (ptm.IsDesignTime())
                {
                    // At design time the view is fixed at 1000 by 600; the height matches the one
                    // CreateView sets.
                    anObject.View.Height = 600;
                    anObject.View.Width = 1000;
                }

                this.CheckButtonsJavascript(anObject);
                var html = ptm.GeneratePivotHtml(anObject, tableDef);
                anObject.HtmlText = html;
                // After the HTML is produced, the layout and the report are placed in Globals for
                // code that reads them later.
                ptm.SetCurrentPivotViewLayout(anObject.Globals);
                anObject.Globals["AlfaReport"] = wj;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        
        /// <summary>
        /// The export content is whatever the client-side script returned in JavaScriptResult.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExport")]
        public virtual void OnExport(AlfaPresentationHtml anObject, AlfaActionInfo anInfo)
        {
            try
            {
                anInfo.ExportString = anInfo.JavaScriptResult;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        /// <summary>
        /// Empty override, so the base class's navigation handling is not run for this view.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public override void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// Action names other than the two below are ignored.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationHtml anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "SavePivotTable":
                        // Layout changes from the grid are pulled in first; without that the save
                        // would write the layout as it stood before the user's edits.
                        ptm.GetDevExpressLayoutUpdates(anObject);
                        ptm.SaveDevExpressPivotTableLayout(ptm.CurrUserDefRef, "", ptm.CurrentLayoutData.ToSerializedString());
                        anInfo.NextOperation = ButtonOperation.Navigate;
                        // After saving, the handler navigates and shows a message, and it turns
                        // off both rescans.
                        anInfo.Message = SolTr.Translate("The Pivot Grid settings have been saved.");
                        anInfo.RescanAfterExecution = false;
                        anInfo.RescanGUIAfterExecution = false;
                        break;
                    case "ClearPivotTable":
                        ptm.ClearDevExpressStoredLayouts(anObject);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        
        /// <summary>
        /// "LoadPivotTable" and "RemovePivotTable" show the same list of the user's stored layouts,
        /// limited to the "DevExpressPivotTableSettings" class. Loading allows a single choice and
        /// removal allows several. "DevExpressSelector" hands drill-down to the manager.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                var iName = anInfo.Name;
                switch (iName)
                {
                    case ("LoadPivotTable"):
                        AlfaDataSet ds = ptm.GetDevExpressUserStoredLayouts();
                        anInfo.SelectorInfo.DataSet = ds;
                        anInfo.SelectorInfo.MultiSelect = false;
                        anInfo.SelectorInfo.Caption = "Select Settings to Load";
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        anInfo.SelectorInfo.SelectableClasses.Add("DevExpressPivotTableSettings");
                        break;
                    case ("RemovePivotTable"):
                        var datas = ptm.GetDevExpressUserStoredLayouts();
                        anInfo.SelectorInfo.DataSet = datas;
                        anInfo.SelectorInfo.MultiSelect = true;
                        anInfo.SelectorInfo.Caption = "Select Settings to Remove";
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        anInfo.SelectorInfo.SelectableClasses.Add("DevExpressPivotTableSettings");
                        break;
                    case ("DevExpressSelector"):
                        ptm.HandleDevExpressPivotDrillDownAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Only the first control is used. If it has no presentation object, the bookmark's
        /// ContextArgs stays as it was.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnCreateBookmark")]
        public void OnCreateBookmark(AlfaView aView, AppBookMark bm)
        {
            var anObj = aView.Controls[0].PresentationObject;
            if (anObj != null)
            {
                bm.ContextArgs = ptm.GetDevExpressPivotTableContext(anObj);
            }
        }

        /// <summary>
        /// Completes the selector of the same name from OnGetSelector. Loading applies the chosen
        /// reference and then updates the last-access record.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "LoadPivotTable":
                        ptm.SetCurrentPivotGridLayout(anInfo.Reference);
                        ptm.UpdateCurrentLastAccess();
                        break;
                    case "RemovePivotTable":
                        // CurrUserDef is taken from the script result before removal, and RefBlock
                        // carries the possibly several entries picked in the multi-select list.
                        ptm.CurrUserDef = anInfo.JavaScriptResult;
                        ptm.RemoveUserPivotTableDefs(anInfo.RefBlock);
                        break;
                    case "DevExpressSelector":
                        ptm.HandleDevExpressPivotDrillDownNavigation(anObject, anInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// All three names do the same work. The latest grid layout is pulled in, ptm is put in
        /// Globals["PTM"] for the edit step, and a temporary settings instance becomes the object
        /// to edit.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case ("SaveAsPivotTable"):
                        ptm.GetDevExpressLayoutUpdates(anObject);
                        anObject.Globals["PTM"] = ptm;
                        anInfo.Instance = ptm.CreateTmpSettingsInstance();
                        break;
                    case ("ShowChartCustomizer"):
                    case ("ShowTableCustomizer"):
                        ptm.GetDevExpressLayoutUpdates(anObject);
                        anObject.Globals["PTM"] = ptm;
                        anInfo.Instance = ptm.CreateTmpSettingsInstance();
                        break;
                }
            }

            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        
        /// <summary>
        /// Empty override; nothing happens after an edit, whatever bRes is.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
        }
   
        /// <summary>
        /// Except in the embedded-server case, clears the JavaScript of every menu item under the
        /// root button; with no items the loop does nothing.
        /// </summary>
        private void CheckButtonsJavascript(AlfaPresentationHtml anObject)
        {
            if (ptm.IsWinExpandWithEmbeddedServer())
            {
                return;
            }

            var btns = anObject.RootButton.MenuItems;
            for (var i = 0; i < btns.Count; i++)
            {
                btns[i].JavaScript = string.Empty;
            }
        }
    }
}
