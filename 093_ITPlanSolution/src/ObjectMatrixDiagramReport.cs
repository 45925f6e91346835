/*
 * Builds a report view that shows a matrix or diagram and drives its rendering from a
 * MatrixDiagramReportDef parsed from the presentation control's XmlDef. CreateView assembles the
 * view definition: a collapsible parameters panel with an Update submit button, and a presentation
 * control named MatrixMap bound to presentation object PO1. It stores the result on the report.
 * GetTranslatableStrings and ScanForQueries find that control again, parse its XML and collect
 * rule names and queries from it. At run time OnGetData parses reportDef on its first call, then
 * builds, lays out and renders a fresh report on every call. OnExecuteAction hands actions to the
 * view helper along with that same reportDef.
 */
using System;
using System.Drawing;
using System.Data;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using ZendeLin;
using ObdaLix;
using ITPlan.ReportHandlers.ObjectMatrix;

namespace ITPlanSolution
{
    [AlfaClass("ViewtHandler")]
    public class ObjectMatrixDiagramReport : CustomReport_ViewHandler, AlfaCore.ITranslatableReportTemplate, QuanoLix.IQueryOwner
    {
        /// <summary>
        /// Each AlfaMethod pairs an event name with a handler name; the handler named
        /// "OnGetPresentationData" matches the attribute on OnGetData below. AssemblyName and
        /// AssemblyClass point the view at this class, so the framework looks the handlers up here.
        /// </summary>
        static public void CreateView(AlfaModelSource ms, AlfaCore.AlfaReport aReport)
        {
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.CanCreateBookmark = true;
            viewDef.OwnerTag = aReport;
            viewDef.Name = "Report_View";
            viewDef.Caption = Tr.TranslateMM(aReport.Caption);
            viewDef.SaveContext = true;

            viewDef.Type = QuanoLix.AlfaViewDef.Types.GraphicView;
            viewDef.DesignType = QuanoLix.AlfaViewDef.DesignTypes.ReportView;
            viewDef.Accessibility = AlfaAccessibility.NotAccessible;

            viewDef.AssemblyName = "ITPlan";
            viewDef.AssemblyClass = "ITPlanSolution.ObjectMatrixDiagramReport";
            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            AlfaControlDef parentPanelDef = new AlfaControlDef();
            parentPanelDef.Name = "ParametersPanel";
            parentPanelDef.Collapsable = true;
            parentPanelDef.Type = "Panel";
            parentPanelDef.Dock = "Top";
            // The panel is docked to the top with a fixed height of 87. The button below sits at
            // Top 20 with Height 20, so it fits inside the panel.
            parentPanelDef.Height = 87;
            parentPanelDef.TabIndex = 0;
            viewDef.Controls.Add(parentPanelDef);

            AlfaControlDef openButtonDef = new AlfaControlDef();
            openButtonDef.Name = "SubmitButton";
            openButtonDef.Type = "Button";
            openButtonDef.DefaultButton = true;
            openButtonDef.Height = 20;
            openButtonDef.Width = 100;
            openButtonDef.Caption = "Update";
            openButtonDef.Submit = true;
            openButtonDef.Left = 300;
            openButtonDef.Top = 20;
            openButtonDef.TabIndex = 0;
            // The button's click event is bound to the handler named OnButtonClick. Because Submit
            // is set, pressing it submits the view.
            openButtonDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));

            parentPanelDef.Controls.Add(openButtonDef);

            AlfaControlDef controlDef = new AlfaControlDef();
            controlDef.Name = "MatrixMap";
            controlDef.Type = "Presentation";
            controlDef.SubType = "Diagram";
            controlDef.Dock = "Fill";
            // RefreshOnSubmit makes the Update button re-request data for this control. Source
            // must equal the presentation object's Name, "PO1", set below.
            controlDef.RefreshOnSubmit = true;
            controlDef.Source = "PO1";
            controlDef.TabIndex = 1;
            controlDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
            controlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            viewDef.Controls.Add(controlDef);

            AlfaPresentationDef poDef = new AlfaPresentationDef();
            viewDef.PresentationObjects.Add(poDef);
            poDef.Name = "PO1";
            poDef.AssemblyName = "";
            poDef.AssemblyClass = "";
            poDef.HasActionButton = false;
            poDef.HasDeleteButton = false;
            poDef.HasDetachButton = false;
            poDef.HasEditButton = false;
            poDef.HasShowButton = false;
            poDef.HasExportButton = true;
            poDef.HasNavigateButton = true;
            poDef.HasToolBar = true;
            poDef.HasCaptionBar = true;
            poDef.HasZoomButton = false;

            // Rules for items of type "Artifact": navigation is allowed, while delete, detach,
            // edit and show are all turned off.
            AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef("Artifact");

// Don't allow to edit artifacts in UI. Editing should be
// done only by adding a reference for the artifact.

            itemDef.CanDelete = false;
            itemDef.CanDetach = false;
            itemDef.CanEdit = false;
            itemDef.CanShow = false;
            itemDef.CanNavigate = true;

            poDef.Items.Add(itemDef);

            // The publication control is added only when the report has publication definitions.
            // It is added after MatrixMap exists, because that control is passed in.
            if (aReport.PublicationDefs.Count > 0)
                aReport.InsertPublicationControl(viewDef, controlDef);

            // The definition is stored both as an object and as XML. WriteXml runs last, so the
            // XML includes any publication control inserted above.
            aReport.ViewDef = viewDef;
            aReport.View = viewDef.WriteXml();
        }

        /// <summary>
        /// Returns the first control definition whose Type is "Presentation" and whose SubType is
        /// "AffinityMatrix" or "Diagram". A view built by CreateView matches on MatrixMap. It
        /// returns null for a null view or when no control matches.
        /// </summary>
        static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
                return null;

            return aViewDef.TraverseControlDefs().
                FirstOrDefault(c => c.Type == "Presentation" &&
                (c.SubType == "AffinityMatrix" || c.SubType == "Diagram"));
        }

        public AlfaStrArray GetTranslatableStrings(AlfaCore.AlfaReport aReport)
        {
            AlfaStrArray strs = new AlfaStrArray();

            AlfaControlDef controlDef = GetGraphicControlDef(aReport.ViewDef);

            // With no presentation control or no XML definition, an empty array is returned.
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
                return strs;

            MatrixDiagramReportDef camtdef = new MatrixDiagramReportDef(Cntx.ModelSource);
            camtdef.ReadXml(controlDef.XmlDef);

            // Only color rules contribute their names, and rules whose name is empty are skipped.
            var ruleNames = camtdef.ColorRules.Cast<INameable>().Select(no => no.Name).Where(n => !n.IsEmptyOrNull());

            foreach (string name in ruleNames)
                strs.Add(name);

            // Any failure while scanning cell, row or column queries ends the scan and is logged
            // below, but the strings already collected are still returned. Only these three query
            // kinds are trimmed before scanning.
            try
            {
                for (int i = 0; i < camtdef.CellQueries.Count; i++)
                    AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)camtdef.CellQueries[i]).Query.Trim(), strs, Cntx.ModelSource);

                for (int i = 0; i < camtdef.RowQueries.Count; i++)
                    AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)camtdef.RowQueries[i]).Query.Trim(), strs, Cntx.ModelSource);

                for (int i = 0; i < camtdef.ColumnQueries.Count; i++)
                    AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)camtdef.ColumnQueries[i]).Query.Trim(), strs, Cntx.ModelSource);

                // Each group of rules has its own try, so a failure in connection rules does not
                // stop the color and indicator rules from being scanned.
                try
                {
                    for (int i = 0; i < camtdef.ConnectionRules.Count; i++)
                        AlfaTranslationScanner.ScanReportQuery(((ReportConnectionRule)camtdef.ConnectionRules[i]).Query, strs, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
// Ignore
                }

                try
                {
                    for (int i = 0; i < camtdef.ColorRules.Count; i++)
                        AlfaTranslationScanner.ScanReportQuery(((ReportColorRule)camtdef.ColorRules[i]).Query, strs, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
// Ignore
                }

                try
                {
                    for (int i = 0; i < camtdef.IndicatorRules.Count; i++)
                        AlfaTranslationScanner.ScanReportQuery(((ReportIndicatorRule)camtdef.IndicatorRules[i]).Query, strs, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
// Ignore
                }

            }

            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }

            return strs;
        }

        /// <summary>
        /// Registers every query of the report's matrix definition with a translated label naming
        /// its kind. OfType skips entries that are not IReportQuery. When the owner is not an
        /// AlfaReport, or there is no presentation control, nothing is added.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            AlfaCore.AlfaReport aReport = aQueryInfoObj.Owner as AlfaCore.AlfaReport;

            if (aReport == null)
                return;

            AlfaControlDef controlDef = GetGraphicControlDef(aReport.ViewDef);

            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
                return;

            MatrixDiagramReportDef camtdef = new MatrixDiagramReportDef(Cntx.ModelSource);
            camtdef.ReadXml(controlDef.XmlDef);

            try
            {
                foreach (var query in camtdef.CellQueries.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Cell Query"));

                foreach (var query in camtdef.RowQueries.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Row Query"));

                foreach (var query in camtdef.ColumnQueries.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Column Query"));

                foreach (var query in camtdef.ConnectionRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Connection Rule Query"));

                foreach (var query in camtdef.ColorRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Color Rule Query"));

                foreach (var query in camtdef.IndicatorRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(query, SolTr.Translate("Indicator Rule Query"));
            }

            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false);
            }
        }

        /// <summary>
        /// Runs once per handler instance. After initialized is set, later OnGetData calls reuse
        /// this reportDef, so later changes to the control's XmlDef are not read again by this
        /// instance.
        /// </summary>
        void Init(PrideRen.AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new MatrixDiagramReportDef(Cntx.ModelSource);
            reportDef.ReadXml(anObject.Control.XmlDef);

            ObjectMatrixDiagramViewHelper.CreateViewMenuIfNeeded(anObject, reportDef);

            initialized = true;
        }

        [AlfaMethod("ViewtHandler", "OnGetPresentationData")]
        public void OnGetData(PrideRen.AlfaPresentationObject anObject)
        {
            try
            {
                // While bExecute is false, nothing is rendered and the presentation keeps its
                // current content.
                if (!bExecute)
                    return;

                DiagramViewManager.CreateSaveSilverlightButton(anObject);

                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaCore.AlfaReport.BASEARTIFACTSELECTOR);

                if (!initialized)
                    Init(anObject, baseRef);

                AlfaCore.AlfaReport alfaReport = (AlfaCore.AlfaReport)((QuanoLix.AlfaPresentationDef)anObject.View.ViewDef).OwnerTag;

                // A report limited to a class needs a selected base artifact; without one the
                // method returns before anything is built or rendered.
                if (alfaReport != null && !string.IsNullOrEmpty(alfaReport.ApplyToClass) && baseRef.IsEmpty)
                    return;

                EnableButtons(anObject);

                // A new report is built on each call, so each refresh is computed again.
                // CreateReport must run before LayoutReport, and both must run before any Render
                // call.
                report = new MatrixDiagramReport(Cntx, reportDef);
                report.CreateReport(baseRef, anObject.ContextReference, anObject);
                report.LayoutReport();

                if (anObject is AlfaPresentationDiagram)
                {
                    // A new diagram is created on each call and its state is set before the report
                    // renders into it. It is then marked dirty and rescanned with SuppressRescan
                    // set, and finally assigned back to the presentation.
                    AlfaDiagram diagram = ((AlfaPresentationDiagram)anObject).CreateDiagram();
                    diagram.State.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
                    diagram.State.SetInitialState();
                    diagram.State.UsePenWidthForTexts = false;
                    diagram.BaseReference = baseRef;
                    report.RenderToDiagram(diagram);
                    if (diagram != null)
                    {
                        diagram.Dirty = true;
                        diagram.SuppressRescan = true;
                        diagram.Rescan();
                    }

                    ((AlfaPresentationDiagram)anObject).Diagram = diagram;
                }
                else if (anObject is PrideRen.AlfaMatrix)
                {
                    // Other presentation types get no rendering, but they still get a legend when
                    // ShowLegend is set.
                    report.RenderToMatrix((PrideRen.AlfaMatrix)anObject);
                }

                if (reportDef.ShowLegend)
                    report.CreateLegend(anObject);
                }
            catch (Exception ex)
            {
                // Errors are shown on the presentation's caption bar instead of being thrown to
                // the caller.
                anObject.CaptionBarException = ex;
            }
        }

        [AlfaMethod("ViewtHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // There is no else branch, so "GenerateSLXML" also reaches ExecuteViewMenuAction.
                // On a presentation that is not a diagram, the cast throws and the error goes to
                // ErrorState.
                if (anInfo.Name == "GenerateSLXML")
                {
                    DiagramViewManager.SaveSilverlightXML((AlfaPresentationDiagram)anObject);
                }

                ObjectMatrixDiagramViewHelper.ExecuteViewMenuAction(anObject, anInfo, reportDef);
            }

            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Per-instance state. reportDef stays null until Init runs from OnGetData, so an action
        /// that arrives before any data request passes null to the view helper.
        /// </summary>
        MatrixDiagramReportDef reportDef = null;
        MatrixDiagramReport report = null;
        bool initialized = false;
        AlfaReference selectedObject = AlfaReference.Empty;
        AlfaRefArray selectedObjects = new AlfaRefArray();
    }
}
