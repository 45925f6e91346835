/*
 * Serves a diagram-based lane report: on each data request it reads the report definition from the
 * XML of the view's diagram control, builds and lays out a lane report, and renders it into a new
 * diagram. CreateView loads a view template from an embedded resource and binds it to a report so
 * presentation calls reach this class. Translation scanning and query scanning each parse their
 * own copy of the definition, separate from the cached one used for rendering. The
 * "ShowConnectedItems" action stores the selection and zoom, which the next render uses to
 * highlight connected items.
 */
using System;
using System.Xml;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CustomDynamicLaneReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Set by Init; once true, the definition is not reread for this handler instance, so later
        /// edits to the control XML are not picked up.
        /// </summary>
        private bool initialized = false;
        private DynamicLaneReportDef reportDef = new DynamicLaneReportDef();
        private AlfaReference selectedObject = AlfaReference.Empty;
        /// <summary>
        /// Set by ShowConnectedItems; a non-null AlfaItemActiveArea with a non-empty reference
        /// makes the next render highlight items connected to it.
        /// </summary>
        private IAlfaItemActiveArea selectedArea = null;
        /// <summary>
        /// Zoom percentage at selection time, reapplied before the view size is measured for the
        /// connected-item pass.
        /// </summary>
        private int selectedZoom = 100;

        public CustomDynamicLaneReport() :
            base()
        {
        }

        /// <summary>
        /// Returns the first control in the view tree with type "Presentation" and subtype
        /// "Diagram", or null when there is no view or no such control; callers treat null as
        /// having no definition.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
                return null;

            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "Diagram");
        }

        /// <summary>
        /// Each indicator rule's name is added, then strings scanned from its query, then strings
        /// from every search query. The two loops have separate catches, so a failing rule still
        /// lets queries be scanned, and strings added before a failure are kept.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray ret = new AlfaStrArray();
            AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
            if (graphicControlDef == null || QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(graphicControlDef.XmlDef))
                return ret;
            DynamicLaneReportDef tmpReportDef = new DynamicLaneReportDef();
            // ReadXml sits outside the try, so a parse failure reaches the caller instead of being
            // logged.
            tmpReportDef.ReadXml(graphicControlDef.XmlDef);

            try
            {
                try
                {
                    for (int i = 0; i < tmpReportDef.IndicatorRules.Count; ++i)
                    {
                        ReportIndicatorRule rule = (ReportIndicatorRule)tmpReportDef.IndicatorRules[i];
                        ret.Add(rule.Name);
                        AlfaTranslationScanner.ScanReportQuery(rule.Query, ret, Cntx.ModelSource);
                    }
                }
                catch (Exception) { }

                try
                {
                    for (int i = 0; i < tmpReportDef.Queries.Count; ++i)
                        AlfaTranslationScanner.ScanReportQuery(((AlfaSearchEntry)tmpReportDef.Queries[i]).Query, ret, Cntx.ModelSource);
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
            return ret;
        }

        /// <summary>
        /// Entries in either list that do not implement IReportQuery are skipped by OfType; each
        /// query is registered under a translated caption naming its kind.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
            if (report == null)
                return;

            AlfaControlDef graphicControlDef = GetGraphicControlDef(report.ViewDef);
            if (graphicControlDef == null || QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(graphicControlDef.XmlDef))
                return;

            DynamicLaneReportDef tmpReportDef = new DynamicLaneReportDef();
            tmpReportDef.ReadXml(graphicControlDef.XmlDef);

            try
            {
                foreach (IReportQuery search in tmpReportDef.Queries.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(search, SolTr.Translate("Query"));
                foreach (IReportQuery rule in tmpReportDef.IndicatorRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(rule, SolTr.Translate("Indicator Rule Query"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
        /// Replaces the report's view with one built from the embedded template, storing both the
        /// object and its serialized XML so the two stay consistent.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef result = new AlfaViewDef();
            string xml = SolutionCommonUtil.ReadResourceAsString("ITPlan.CustomReportHandlers.Resources.CustomLaneReport_View.xml");
            // An empty resource leaves the report unchanged.
            if (xml == "")
                return;

            XmlTextReader reader = null;
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                reader = new XmlTextReader(stringReader);
                // Every AlfaView element found is read into the same view definition.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.Name == "AlfaView")
                    {
                        result.ReadXml(reader);
                    }
                }
            }
            finally
            {
                if (stringReader != null)
                    stringReader.Close();
                if (reader != null)
                    reader.Close();
            }

            // Names this class by its full name so the framework routes view-handler methods here.
            result.AssemblyClass = "ITPlanSolution.CustomDynamicLaneReport";
            result.CanCreateBookmark = true;
            result.OwnerTag = aReport;
            result.Name = "Report_View";
            result.Caption = AlfaCore.Tr.TranslateMM(aReport.Caption);
            result.SaveContext = true;
            result.Type = AlfaViewDef.Types.GraphicView;
            result.DesignType = AlfaViewDef.DesignTypes.GraphicView;
            result.Accessibility = AlfaAccessibility.Read;

            aReport.ViewDef = result;
            aReport.View = result.WriteXml();
        }

        /// <summary>
        /// Starts from a fresh definition, which keeps its defaults when there is no control to
        /// read from.
        /// </summary>
        private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new DynamicLaneReportDef();
            if (anObject != null && anObject.Control != null)
                reportDef.ReadXml(anObject.Control.XmlDef);

            initialized = true;
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetReportData(AlfaPresentationDiagram anObject)
        {
            try
            {
                if (!bExecute)
                    return;

                DiagramViewManager.CreateSaveSilverlightButton(anObject);
                // The base object is the context value stored under BASEARTIFACTSELECTOR unless
                // the presentation's master reference is non-empty, which takes precedence.
                AlfaReference baseRefImpl = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference baseRef = anObject.MasterReference;
                if (!baseRef.IsEmpty)
                    baseRefImpl = baseRef;

                if (!initialized)
                    Init(anObject, baseRefImpl);

                AlfaReport currentReport = (AlfaReport)((AlfaPresentationDef)anObject.View.ViewDef).OwnerTag;
                // A report restricted to a class needs a base object; without one the diagram is
                // cleared and nothing is rendered.
                if (currentReport != null && !string.IsNullOrEmpty(currentReport.ApplyToClass) && baseRefImpl.IsEmpty)
                {
                    anObject.Diagram = null;
                    return;
                }
                // The report must be created, laid out, then rendered, in that order, before the
                // diagram can be drawn.
                DynamicLaneReport rep = new DynamicLaneReport(Cntx, reportDef, currentReport);
                rep.CreateReport(anObject, baseRefImpl, anObject.ContextReference);
                rep.LayoutReport();

                AlfaDiagram diag = anObject.CreateDiagram();
                diag.State.DesignRenderType = AlfaDiagramDesignRenderType.ClearType;
                diag.State.SetInitialState();
                diag.State.UsePenWidthForTexts = false;
                diag.BaseReference = baseRefImpl;
                rep.RenderToDiagram(diag);

                // The diagram is assigned and the stored zoom applied first, so the virtual size
                // passed to EnableConnectedItems matches the zoom in effect when the selection was
                // made.
                if (selectedArea != null && !selectedArea.Reference.IsEmpty && selectedArea is AlfaItemActiveArea)
                {
                    anObject.Diagram = diag;
                    anObject.Converter.ZoomScaling = selectedZoom;
                    System.Drawing.Size viewSize = anObject.Converter.GetVirtualSize();
                    rep.EnableConnectedItems(diag, (AlfaItemActiveArea)selectedArea, viewSize);
                }

                if (diag != null)
                {
                    // Marks the diagram dirty and rescans it with SuppressRescan set.
                    diag.Dirty = true;
                    diag.SuppressRescan = true;
                    diag.Rescan();
                }
                anObject.Diagram = diag;
                // The legend is added only after the diagram is attached to the presentation.
                if (reportDef.ShowLegend)
                    rep.CreateLegend(anObject);
            }
            catch (Exception ex)
            {
                // Failures are recorded on the presentation's error state instead of propagating.
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Action names other than these two are ignored.
                switch (anInfo.Name)
                {
                    case "ShowConnectedItems":
                        // An empty selection leaves the selected object empty.
                        var selection = anObject.GetSelection();
                        selectedObject = selection.Count > 0 ? selection[0] : AlfaReference.Empty;
                        // When the presentation has no selected area, one is built from the first
                        // selected reference; with nothing selected, selectedArea stays null and
                        // the next render highlights nothing.
                        selectedArea = anObject.SelectedArea;
                        selectedZoom = anObject.Converter.ZoomScaling;
                        if (selectedArea == null)
                        {
                            var items = anObject.GetSelection();
                            if (items.Count > 0)
                            {
                                selectedArea = new AlfaItemActiveArea();
                                selectedArea.Reference = items[0];
                            }
                        }
                        break;
                    case "GenerateSLXML":
                        // Delegates export of the diagram to the shared diagram view manager.
                        DiagramViewManager.SaveSilverlightXML(anObject);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
