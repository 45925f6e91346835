/*
 * Design-script migration steps that patch stored report definitions. Most steps walk the model
 * source's report manager, edit each matching report's view definition (controls, method bindings,
 * buttons, presentation objects), register the edited report through ChangeObject or its Changed
 * flag, and then write the changes with one SaveIntoDatabase call. Some steps run SQL updates or
 * deletes straight against the report tables instead, several of them inside a context
 * transaction. Two instance fields link two steps: RenameObsoletePONamesInOriginalModel fills
 * nameDict and sets the flag that RenameTreeMapReportPO checks first. The rename step therefore
 * returns at once unless the filler ran earlier on the same instance.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanMigration
{
#pragma warning disable CS0618
    // Every migration step below carries the same ScriptHandler/OnExecuteDesignScript attribute
    // pair, except RenameObsoletePONamesInOriginalModel, which has none.
    [AlfaClass("ScriptHandler")] 
#pragma warning restore CS0618
    public class ReportManager_Migration : AlfaExecutable
    {
        /// <summary>
        /// Maps obsolete presentation-object names to their replacements.
        /// RenameObsoletePONamesInOriginalModel fills it and RenameTreeMapReportPO reads it. A
        /// second call to the filler on the same instance would throw, because Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        private Dictionary<string, string> nameDict = new Dictionary<string, string>();
        /// <summary>
        /// Starts false and becomes true only when at least one presentation object with an
        /// obsolete name was found and renamed.
        /// </summary>
        private bool bExistObsoletePONamesInOriginalModel;

        /// <summary>
        /// For custom NodeArcReport reports, this works on the first Presentation/Diagram control.
        /// It adds an OnOpenPresentationDiagram binding if one is missing, switches the
        /// ChangeLayout button to the OpenDiagram operation and removes the first OpenDiagram
        /// button control.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateNodeArcReport(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = Cntx.ModelSource;
            bool iChanged = false;
            foreach (AlfaReport report in ms.ReportManager.Reports)
            {
                if (report.Type == AlfaReport.Types.Custom && report.Template == "NodeArcReport" && report.ViewDef != null)
                {
                    AlfaViewDef def = report.ViewDef;
                    // Only the first diagram control is used. A report without one is skipped
                    // entirely, including the button steps, because they are nested under this
                    // check.
                    AlfaControlDef c = def.TraverseControlDefs().FirstOrDefault(
                        c => c.Type == "Presentation" && c.SubType == "Diagram"
                        );
                    if (c != null)
                    {
                        bool localChanged = false;
                        // The binding is added only when missing, so rerunning the script does not
                        // create duplicate bindings.
                        if (c.Methods.FindByType("OnOpenPresentationDiagram") == null)
                        {
                            c.Methods.Add(new AlfaMethod("OnOpenPresentationDiagram", "OnOpenPresentationDiagram"));
                            localChanged = true;
                        }

                        if (def.PresentationObjects.Count > 0)
                        {
                            // Only the first presentation object is searched for the ChangeLayout
                            // button.
                            AlfaButton b = def.PresentationObjects[0].Buttons.FindByName("ChangeLayout");
                            if (b != null)
                            {
                                b.Operation = ButtonOperation.OpenDiagram;
                                // This counts as a change even when the operation was already
                                // OpenDiagram, so a report with this button is registered on every
                                // run.
                                localChanged = true;
                            }
                        }
                        // This reuses c for the first OpenDiagram button control. If a view had
                        // two, only one is removed per run.
                        c = def.TraverseControlDefs().FirstOrDefault(
                        c => c.Type == "Button" && c.SubType == "OpenDiagram"
                        );
                        if (c != null)
                        {
                            def.RemoveControl(c);
                            localChanged = true;
                        }

                        // Only reports that were actually edited are passed to ChangeObject.
                        if (localChanged)
                        {
                            ms.ReportManager.ChangeObject(report);
                            iChanged = true;
                        }
                    }
                }
            }

            // One save after the loop writes every report registered above, and the save is
            // skipped when nothing changed.
            if (iChanged) ms.ReportManager.SaveIntoDatabase();
        }


        /// <summary>
        /// This follows the same pattern as UpdateNodeArcReport, but for custom DiagramViewReport
        /// reports and without the ChangeLayout button step.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateDiagramViewReportDefinitions_1103(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = Cntx.ModelSource;

            bool iChanged = false;
            foreach (AlfaReport report in ms.ReportManager.Reports)
            {
                if (report.Type == AlfaReport.Types.Custom && report.Template == "DiagramViewReport" && report.ViewDef != null)
                {
                    AlfaViewDef def = report.ViewDef;
                    AlfaControlDef c = def.TraverseControlDefs().FirstOrDefault(
                        c => c.Type == "Presentation" && c.SubType == "Diagram"
                        );
                   
                    if (c != null)
                    {
                        bool localChanged = false;
                        if (c.Methods.FindByType("OnOpenPresentationDiagram") == null)
                        {
                            c.Methods.Add(new AlfaMethod("OnOpenPresentationDiagram", "OnOpenPresentationDiagram"));
                            localChanged = true;
                        }

                        // c is reused here. Removal happens only when the diagram control above
                        // was found.
                        c = def.TraverseControlDefs().FirstOrDefault(
                        c => c.Type == "Button" && c.SubType == "OpenDiagram"
                        );
                        if (c != null)
                        {
                            def.RemoveControl(c);
                            localChanged = true;
                        }

                        if (localChanged)
                        {
                            ms.ReportManager.ChangeObject(report);
                            iChanged = true;
                        }
                    }
                }
            }
            if (iChanged)
                ms.ReportManager.SaveIntoDatabase();
        }

        /// <summary>
        /// For each public report with a view, this clears DisableInShowMode on every
        /// AddToClipboard button, using GetAllButtons across all presentation objects. The save
        /// runs even when nothing changed. An exception is logged, not rethrown, and any failure
        /// before the save leaves the in-memory edits unwritten.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateAddToClipboard_DoNotDisableInShowMode(AlfaMMDesignHelper aHelper)
        {
            try
            {
                foreach (AlfaReport report in Cntx.ModelSource.ReportManager.Reports)
                {
                    // The flag is reset for each report, so ChangeObject is called only for
                    // reports whose buttons were edited.
                    bool changed = false;
                    if (report.IsPublic && report.ViewDef != null)
                    {
                        foreach (AlfaPresentationDef p in report.ViewDef.PresentationObjects)
                        {
                            foreach (AlfaButton b in p.GetAllButtons())
                            {
                                if (b.Operation == ButtonOperation.AddToClipboard && b.DisableInShowMode)
                                {
                                    b.DisableInShowMode = false;
                                    changed = true;
                                }
                            }
                        }
                        if (changed)
                        {
                            Cntx.ModelSource.ReportManager.ChangeObject(report);
                        }
                    }
                }
                Cntx.ModelSource.ReportManager.SaveIntoDatabase();
            }
            catch (Exception err)
            {
                LogHelper.WriteError(LogSubjects.Model, err.Message, err);                
            }
        }

        /// <summary>
        /// Every report is set applicable and registered with ChangeObject, whatever its previous
        /// value.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetReportApplicableForAlfaBot(AlfaMMDesignHelper aHelper)
        {
            foreach(AlfaReport report in Cntx.ModelSource.ReportManager.Reports)
            {
                report.ApplicableForAlfaBot = true;
                Cntx.ModelSource.ReportManager.ChangeObject(report);
            }
            Cntx.ModelSource.ReportManager.SaveIntoDatabase();
        }
        /// <summary>
        /// Uses the standard graphic view ReportDiagramStatusLink as the source of a
        /// DeleteCurrentDiagram button. If that view is missing, it returns before touching any
        /// report.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateDiagramViewReportDefinitions(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;
            AlfaViewDef stdDef = ms.ViewManager.GetGraphicViewDef("ReportDiagramStatusLink");
            if (stdDef == null)
                return;
            AlfaControlDef c0 = stdDef.TraverseControlDefs().FirstOrDefault(
                        c => c.Type == "Presentation" && c.SubType == "Diagram");
            // The null-conditional chain gives null if the diagram control, its presentation
            // object or the button is missing. In that case reports still get the OnDeleteInstance
            // binding, but no button is added.
            AlfaButton srcBtn = stdDef.PresentationObjects.FindByName(c0?.Source)?.Buttons.FindByName("DeleteCurrentDiagram");

            bool iChanged = false;
            foreach (AlfaReport report in ms.ReportManager.Reports)
            {
                if (report.Type == AlfaReport.Types.Custom && report.Template == "DiagramViewReport" && report.ViewDef != null)
                {
                    AlfaViewDef def = report.ViewDef;
                    AlfaControlDef c = def.TraverseControlDefs().FirstOrDefault(
                        c => c.Type == "Presentation" && c.SubType == "Diagram");

                    if (c != null)
                    {
                        if (c.Methods.FindByType("OnDeleteInstance") == null)
                        {
                            c.Methods.Add(new AlfaMethod("OnDeleteInstance", "OnDeleteInstance"));
                        }

                        // The report's presentation object is found by the diagram control's
                        // Source name.
                        AlfaPresentationDef t = def.PresentationObjects.FindByName(c.Source);
                        AlfaButton dstBtn = t?.Buttons.FindByName("DeleteCurrentDiagram");

                        // The button is added only when the report has none of its own, so reruns
                        // do not duplicate it.
                        if (t != null && dstBtn == null && srcBtn != null)
                        {
                            t.Buttons.Add(srcBtn);
                        }

                        // Every custom DiagramViewReport with a diagram control is registered as
                        // changed, even when neither the binding nor the button was added.
                        ms.ReportManager.ChangeObject(report);
                        iChanged = true;
                    }
                }
            }
            if (iChanged)
                ms.ReportManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Every button control with Submit set, an empty SubType and no OnButtonClick binding gets
        /// an OnClickSubmit binding. ChangeObject runs once for each patched control, so it may run
        /// several times for one report. The save always runs.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateSubmitButtonHandling(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;

            foreach (AlfaReport report in ms.ReportManager.Reports)
            {
                if (report.ViewDef != null)
                {
                    foreach (AlfaControlDef cdef in report.ViewDef.GetAllControls())
                    {
                        if (cdef.Type == "Button" && cdef.Submit && cdef.SubType == "" && cdef.Methods.FindByType("OnButtonClick") == null)
                        {
                            cdef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
                            ms.ReportManager.ChangeObject(report);
                        }
                    }
                }
            }

            ms.ReportManager.SaveIntoDatabase();
        }

        /// <summary>
        /// First this builds a reference view for each known template name. Then it patches custom
        /// reports whose template has a reference: it binds a click handler to the submit or update
        /// button. For configurable templates it also moves handler assembly and methods from the
        /// presentation object up to the view.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateCustomReportDefinitions(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;

            AlfaStrArray customTemplates = new AlfaStrArray();
            // The template names sit in several comma-separated lists, and each list is added to
            // customTemplates.
            AlfaStrArray list1 = new AlfaStrArray("CaptureICTObjects,CaptureApplications,CaptureComponents,CapturePeripherals,CaptureDevices,CaptureServiceProducts,CaptureVendorProducts,CaptureProjects,CaptureDemands", ',');
            customTemplates.Add(list1);
            list1 = new AlfaStrArray("BranchingDiagramReport,BusinessChartReport,CircularRoadmapReport,QuestionnaireEvaluationReport,EvaluationReport,GalleryReport,GanttReport,GaugeReport,GridReport", ',');
            customTemplates.Add(list1);
            list1 = new AlfaStrArray("LaneReport,MapChartReport,MatrixMapReport_Ex,PortfolioReport,DataTableReport,DynamicLaneReport,ITMAP_TableReport,KanbanReport,NodeArcReport,NodeArcReportWithBundling", ',');
            customTemplates.Add(list1);
            list1 = new AlfaStrArray("RefApiObjectReport,Relationships_TableReport,SAPContractsReport,EditableClassViewReport", ',');
            customTemplates.Add(list1);
            list1 = new AlfaStrArray("", ',');
            customTemplates.Add(list1);
            // This list is used twice. It is added to the templates to build, and it later selects
            // the reports that get the assembly move.
            AlfaStrArray oConfigurableReports = new AlfaStrArray("MatrixMapReport,TreeMapReport,CircularRoadmapReport", ',');
            customTemplates.Add(oConfigurableReports);

            Dictionary<string, AlfaViewDef> templates = new Dictionary<string, AlfaViewDef>();
            foreach (string template in customTemplates)
            {
                // A temporary report exists only so CreateReportViewFromTemplate can produce the
                // standard view for this template name.
                AlfaReport report = new AlfaReport();
                report.Template = template;
                // Any failure is swallowed, and that template simply gets no reference view, so
                // its reports are skipped. If a name appeared twice, the second templates.Add
                // would throw here and the first view would be kept.
                try
                {
                    ms.ReportManager.CreateReportViewFromTemplate(report);
                    if (report.ViewDef != null)
                    {
                        templates.Add(template, report.ViewDef);
                    }
                }
                catch
                {

                }
            }
            foreach (AlfaReport template in ms.ReportManager.Reports)
            {
                if (template.Type == AlfaReport.Types.Custom && template.Template != "" && template.ViewDef != null)
                {
                    if (templates.TryGetValue(template.Template, out AlfaViewDef sdef))
                    {
                        AlfaViewDef def = template.ViewDef;
                        // SubmitButton is preferred, and UpdateButton is the fallback.
                        AlfaControlDef submitCDef = def.FindControl("SubmitButton");
                        if (submitCDef == null)
                        {
                            submitCDef = def.FindControl("UpdateButton");
                        }
                        if (submitCDef != null && submitCDef.Type == "Button" && submitCDef.Methods.FindByType("OnButtonClick") == null)
                        {
                            submitCDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
                            ms.ReportManager.ChangeObject(template);
                        }

                        // Only views without an AssemblyClass are touched. Once a non-empty
                        // standard value has been copied in, later runs skip this block.
                        if (oConfigurableReports.Contains(template.Template) &&
                            String.IsNullOrEmpty(def.AssemblyClass))
                        {
                            // The control name is the template name with every "Report" removed.
                            // For example, MatrixMapReport becomes MatrixMap, and
                            // CircularRoadmapReport becomes CircularRoadmap.
                            String controlName = template.Template.Replace("Report", "");
                            AlfaControlDef stdc = sdef.FindControl(controlName);
                            AlfaControlDef c = def.FindControl(controlName);
                            if (stdc != null && c != null)
                            {
                                AlfaPresentationDef po = def.PresentationObjects.FindByName(c.Source);
                                if (po != null)
                                {
                                    // The view takes the standard assembly and view methods, and
                                    // the control takes the standard control methods. AddRange
                                    // appends, so any existing methods stay.
                                    def.AssemblyClass = sdef.AssemblyClass;
                                    def.AssemblyName = sdef.AssemblyName;
                                    def.Methods.AddRange(sdef.Methods);
                                    c.Methods.AddRange(stdc.Methods);

                                    // The presentation object's own assembly and methods are
                                    // cleared so the handlers now live only on the view.
                                    po.AssemblyClass = "";
                                    po.AssemblyName = "";
                                    po.Methods.Clear();

                                    ms.ReportManager.ChangeObject(template);
                                }
                            }
                        }
                    }
                }
            }

            // The save runs whether or not any report changed.
            ms.ReportManager.SaveIntoDatabase();
        }
        /// <summary>
        /// Set Visible to reports where the UI behaviour was not specified
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateReportUIBehaviour(AlfaMMDesignHelper aHelper)
        {
            // bok becomes true only after the SQL succeeds. The finally block passes it to
            // EndTransaction, so a throw ends the transaction with false and the exception still
            // propagates.
            bool bok = false;
            AlfaNativeSql sql = null;

            Cntx.StartTransaction();
            try
            {
                // Only rows whose value is NULL are set. Rows that already hold any value keep it.
                sql = new AlfaNativeSql("UPDATE ALFA_REPORT SET ALFAUIBEHAVIOUR = 'Visible' WHERE ALFAUIBEHAVIOUR" + " IS NULL " + "");
                Cntx.ModelSource.ExecuteCommandSql(sql);
                bok = true;
            }
            finally
            {
                Cntx.EndTransaction(bok);
            }
        }

        /// <summary>
        /// Set Visible to report folders where the UI behaviour was not specified
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateReportFolderUIBehaviour(AlfaMMDesignHelper aHelper)
        {

            // Returns early unless the ALFA_REPORTFOLDER class defines the ALFAUIBEHAVIOUR global
            // property, so the UPDATE runs only when that property exists.
            if (!Cntx.FindClassByName("ALFA_REPORTFOLDER").GlobalProperties.Contains("ALFAUIBEHAVIOUR"))
            {
                return;
            }

            bool bok = false;
            AlfaNativeSql sql = null;

            Cntx.StartTransaction();
            try
            {
                sql = new AlfaNativeSql("UPDATE ALFA_REPORTFOLDER SET ALFAUIBEHAVIOUR = 'Visible' WHERE ALFAUIBEHAVIOUR" + " IS NULL " + "");
                Cntx.ModelSource.ExecuteCommandSql(sql);
                bok = true;
            }
            finally
            {
                Cntx.EndTransaction(bok);
            }
        }

        /// <summary>
        /// Reloads reports from the database, then makes the first presentation object configurable
        /// for every report that has one. Each edited report is marked through its Changed flag
        /// rather than ChangeObject.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void EnablePOConfigeButtons(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource MdlSrc = aHelper.MS;
            MdlSrc.ReportManager.ReadFromDatabase();
            for (int iRep = 0; iRep < MdlSrc.ReportManager.Reports.Count; iRep++)
            {
                AlfaReport oRep = MdlSrc.ReportManager.Reports[iRep];
                
                if(oRep.ViewDef != null && oRep.ViewDef.PresentationObjects.Count > 0)
                {
                    oRep.ViewDef.PresentationObjects[0].IsConfigurable = true;
                    oRep.Changed = true;
                }
            }
            MdlSrc.ReportManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Re-reads the raw CONTENT and VIEW XML from the report tables through datasets. It
        /// deserializes tech info into the loaded folders and reports and rebuilds report views
        /// from the VIEW XML. The reload runs before the VIEW-property check, so it happens even
        /// when the step then returns.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateReports_TO_80(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource MdlSrc = aHelper.MS;
            MdlSrc.ReportManager.ReadFromDatabase();
            if (!MdlSrc.Context.HasProperty("ALFA_REPORT", "VIEW"))
            {
                return;
            }
            AlfaSql oSql = new AlfaSql("ALFA_REPORTFOLDER", "CONTENT");
            AlfaDataSet oDataSet = MdlSrc.GetDataSet(oSql);
            for (int iFolder = 0; iFolder < oDataSet.Count; iFolder++)
            {
                // Dataset rows are matched to loaded folders by Reference. Rows without a matching
                // folder are skipped.
                AlfaReportFolder? oFolder = MdlSrc.ReportManager.ReportFolders.Find(oDataSet[iFolder].Reference);
                if (oFolder != null)
                {
                    String sXml = oDataSet.GetString(iFolder, "CONTENT");
                    // The folder is marked changed only when ReadXml reports success.
                    if (XmlSerializableUtils.ReadXml(oFolder.TechInfo, "IxviDexInfo", sXml))
                    {
                        oFolder.Changed = true;
                    }
                }
            }
            oSql = new AlfaSql("ALFA_REPORT", "CONTENT,VIEW");
            oDataSet = MdlSrc.GetDataSet(oSql);
            for (int iDataRow = 0; iDataRow < oDataSet.Count; iDataRow++)
            {
                AlfaReport? oRep = MdlSrc.ReportManager.Reports.Find(oDataSet[iDataRow].Reference);
                if (oRep != null)
                {
                        String sContent = oDataSet.GetString(iDataRow, "CONTENT");
                        String sView;
                        AlfaViewDef newView;
                        // View handling runs only when the CONTENT XML was read into the tech
                        // info.
                        if (XmlSerializableUtils.ReadXml(oRep.TechInfo, "IxviDexInfo", sContent))
                        {
                            // Reports without a persistent view first drop their view, and custom
                            // reports also clear their View string. If the VIEW XML parses below,
                            // the new view replaces it.
                            if (!oRep.HasPersistentView)
                            {
                                oRep.ViewDef = null;

                                if (oRep.Type == AlfaReport.Types.Custom)
                                {
                                    oRep.View = "";
                                }
                            }

                            sView = oDataSet.GetString(iDataRow, "VIEW");
                            newView = new AlfaViewDef();
                            // If the VIEW XML does not parse, this step does not mark the report
                            // changed, even though its view may have been cleared above.
                            if (XmlSerializableUtils.ReadXml(newView, "AlfaView", sView))
                            {
                                oRep.ViewDef = newView;
                                // The new view is linked back to its report, enabled for bookmarks
                                // and typed as a graphic view, and its submit button is set as the
                                // default.
                                newView.OwnerTag = oRep;
                                newView.CanCreateBookmark = true;
                                newView.Type = AlfaViewDef.Types.GraphicView;
                                oRep.SetSubmitButtonAsDefault(newView);
                                oRep.Changed = true;
                            }
                        }
                }
            }

            MdlSrc.ReportManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Loads a separate AlfaReportManager instance from the database and stores each report's
        /// computed usage type as its UserActivityType.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetReportsUsageType_TO80(AlfaMMDesignHelper aHelper)
        {
            AlfaReportManager oReportManager = new AlfaReportManager(aHelper.MS);
            oReportManager.ReadFromDatabase();
            for (Int32 i = 0; i < oReportManager.Reports.Count; i++)
            {
                AlfaReport oReport = oReportManager.Reports[i];
                FunctionUsageType oType = oReport.GetUsageType();
                oReport.UserActivityType = oType;
                oReport.Changed = true;
            }
            bool bok = false;
            aHelper.MS.Context.StartTransaction();
            try
            {
                // Every report was marked changed above, so the save writes all of them inside one
                // transaction; a failure leaves bok false.
                oReportManager.SaveIntoDatabase();
                bok = true;
            }
            finally
            {
                aHelper.MS.Context.EndTransaction(bok);
            }
        }

        /// <summary>
        /// Deletes every ALFA_REPORTUSAGE row whose OWNER is NULL. It uses a direct command, with
        /// no transaction opened in this method.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveReportUsageWithEmptyOwner(AlfaMMDesignHelper aHelper)
        {
            AlfaDeleteSql oDelSql = new AlfaDeleteSql("ALFA_REPORTUSAGE");
            oDelSql.Where = "OWNER IS NULL";
            Cntx.ModelSource.ExecuteCommandSqlDirect(oDelSql);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateReportRecords(AlfaMMDesignHelper aHelper)
        {
        }

        /// <summary>
        /// If the ALFA_REPORT metaclass has the ENABLECHARTVIEWS field, set correct value to the CHARTVIEWMODE
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ConvertChartViewOption(AlfaMMDesignHelper aHelper)
        {
            // Exceptions from either part are logged and not rethrown.
            try
            {
                // If CHARTVIEWMODE is missing, it is added from resources and the metamodel is
                // saved first, so the updates below have a property to write.
                if (!Cntx.HasProperty("ALFA_REPORT", "CHARTVIEWMODE"))
                {
                    aHelper.AddOverrideClassPropertiesFromResource("ALFA_REPORT", "CHARTVIEWMODE");
                    aHelper.SaveMetaModel();   
                }

                if (Cntx.HasProperty("ALFA_REPORT", "ENABLECHARTVIEWS"))
                {

                    AlfaModelSource MdlSrc = Cntx.ModelSource;
                    // ENABLECHARTVIEWS 0 maps to None and 1 maps to Standard. Rows with any other
                    // value or NULL keep their CHARTVIEWMODE.
                    String sNativeSql = "UPDATE ALFA_REPORT SET CHARTVIEWMODE = 'None' WHERE ENABLECHARTVIEWS=0";
                    MdlSrc.ExecuteNativeSqlDirect(sNativeSql);

                    sNativeSql = "UPDATE ALFA_REPORT SET CHARTVIEWMODE = 'Standard' WHERE ENABLECHARTVIEWS=1";
                    MdlSrc.ExecuteNativeSqlDirect(sNativeSql);
                }

            }
            catch (Exception err)
            {
                LogHelper.WriteError(LogSubjects.Model, err.Message, err);                
            }
        }
        
        /// <summary>
        /// Adds two fixed old-to-new name pairs, renames matching presentation objects in the view
        /// manager and sets the flag when any were found. The renames stay in memory, because
        /// nothing is saved here.
        /// </summary>
        public void RenameObsoletePONamesInOriginalModel(AlfaMMDesignHelper aHelper)
        {
            nameDict.Add("TreeMapReport (Layer Diagram)", "TreeMapReport_LayerDiagram");
            nameDict.Add("TreeMapReport (Tree)", "TreeMapReport_Tree");
            foreach(string sKey in nameDict.Keys)
            {
                AlfaPresentationDef? oPO = aHelper.MS.ViewManager.Presentations.FindByName(sKey);
                if(oPO != null)
                {
                    oPO.Name = nameDict[sKey];
                    bExistObsoletePONamesInOriginalModel = true;
                }
            }
        }

        /// <summary>
        /// Returns unless obsolete names were found earlier on this instance. For custom reports
        /// with an empty or TreeMapReport template, Presentation controls pointing at an old name
        /// are repointed. For example, Source "TreeMapReport (Tree)" becomes "TreeMapReport_Tree".
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RenameTreeMapReportPO(AlfaMMDesignHelper aHelper)
        {
            if (!bExistObsoletePONamesInOriginalModel)
                return;
            AlfaModelSource ms = aHelper.MS;
            bool iChanged = false;         
            foreach (AlfaReport report in ms.ReportManager.Reports)
            {
                if (report.Type == AlfaReport.Types.Custom)
                {
                    if (report.Template == "" || report.Template == "TreeMapReport")
                    {
                        if (report.ViewDef != null)
                        {
                            AlfaControlDefArray _cdefs = report.ViewDef.GetControlsByType("Presentation");
                            if (_cdefs.Count > 0)
                            {
                                foreach (AlfaControlDef c in _cdefs)
                                {
                                    // Controls whose Source is not an old name are left as they
                                    // are. ChangeObject runs once for each renamed control.
                                    if (nameDict.TryGetValue(c.Source, out string p))
                                    {
                                        c.Source = p;
                                        ms.ReportManager.ChangeObject(report);
                                        iChanged = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The save runs only if at least one control was repointed.
            if (iChanged)
                ms.ReportManager.SaveIntoDatabase();
        }
    }
}
