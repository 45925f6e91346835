/*
 * Builds a report view that draws a sunray diagram and supplies it with data. CreateView creates a
 * view definition with a collapsible parameter panel, an Update submit button and a
 * business-graphics presentation control, then stores that definition on the report as XML. At
 * display time OnGetData picks the artifact reference and parses the graphics control's XML into
 * _reportDef once per handler instance. CreateDiagram then runs the sector, shell, item,
 * start-point, end-point and connection queries in that order and turns their rows into diagram
 * elements through the nested factories. The factories share the handler's legend, group
 * dictionary and dedup set, so a legend group created for a sector is reused for later shells and
 * items. GetTranslatableStrings and ScanForQueries parse the same XML again to expose its queries
 * to translation scanning and query listing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Report view handler that supports translation scanning through ITranslatableReportTemplate
    /// and query listing through IQueryOwner. The instance keeps the parsed report definition and
    /// the legend state across calls to OnGetData.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class SunrayDiagramReportHandler : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        #region = = = = = = = = = = = = =  PUBLIC METHODS = = = = = = = = = = = = = = 
        /// <summary>
        /// Finds the business graphics control definition of the view
        /// </summary>
        /// <param name="aViewDef"></param>
        /// <returns></returns>
        public static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            // A null view yields null, so callers only have to test one result.
            if (aViewDef == null)
            {
                return null;
            }
            // Returns the first control in traversal order whose Type is "Presentation" and whose
            // SubType is "BusinessGraphics". Any later matching control is ignored, and null is
            // returned when none match.
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" &&
                                                                                  c.SubType == "BusinessGraphics");
        }

        /// <summary>
        /// GetTranslatableStrings
        /// </summary>
        /// <param name="aReport"></param>
        /// <returns></returns>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            // The list stays empty and is returned as is when the report has no view, no graphics
            // control, or a graphics control without XML.
            AlfaStrArray strings = new AlfaStrArray();
            if (aReport.ViewDef == null)
            {
                return strings;
            }
            AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
            if (graphicControlDef == null || string.IsNullOrEmpty(graphicControlDef.XmlDef))
            {
                return strings;
            }
            // A fresh definition is parsed on every call. Nothing is cached here, unlike the
            // _reportDef used for rendering.
            SunrayDiagramReportDef graphicDef = new SunrayDiagramReportDef();
            graphicDef.ReadXml(graphicControlDef.XmlDef);

            string query;
            //SectorsQuery
            query = graphicDef.SectorsQuery?.Query;
            if (query.HasContent())
            {
                // Each scan has its own try block, so one unparsable query is only logged at debug
                // level and the other queries still contribute strings to the same list.
                try
                {
                    AlfaTranslationScanner.ScanReportQuery(query, strings, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
            }
            query = graphicDef.ShellsQuery?.Query;
            if (query.HasContent())
            {
                try
                {
                    AlfaTranslationScanner.ScanReportQuery(query, strings, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
            }
            query = graphicDef.ItemsQuery?.Query;
            if (query.HasContent())
            {
                try
                {
                    AlfaTranslationScanner.ScanReportQuery(query, strings, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
            }
            query = graphicDef.StartPointQuery?.Query;
            if (query.HasContent())
            {
                try
                {
                    AlfaTranslationScanner.ScanReportQuery(query, strings, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
            }
            query = graphicDef.EndPointQuery?.Query;
            if (query.HasContent())
            {
                try
                {
                    AlfaTranslationScanner.ScanReportQuery(query, strings, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }
            }
            // The strings from all scanned queries are collected in one list, in the order the
            // queries are scanned.
            return strings;
        }

        /// <summary>
        /// ScanForQueries
        /// </summary>
        /// <param name="aQueryInfoObj"></param>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            // Only report owners are handled. For any other owner the info object is left
            // untouched.
            if (!(aQueryInfoObj.Owner is AlfaReport owner))
            {
                return;
            }
            AlfaControlDef graphicControlDef = GetGraphicControlDef(owner.ViewDef);
            if (graphicControlDef == null || string.IsNullOrEmpty(graphicControlDef.XmlDef))
            {
                return;
            }
            // The XML is parsed here on each call as well, independently of the instance's
            // _reportDef.
            SunrayDiagramReportDef graphicDef = new SunrayDiagramReportDef();
            graphicDef.ReadXml(graphicControlDef.XmlDef);
            // A single try block covers all six AddQuery calls, so an exception in one call also
            // skips every call after it.
            try
            {
                // The display labels are passed through SolTr.Translate before they are attached
                // to each query.
                aQueryInfoObj.AddQuery(graphicDef.SectorsQuery, SolTr.Translate("Sectors Query"));
                aQueryInfoObj.AddQuery(graphicDef.ShellsQuery, SolTr.Translate("Shells Query"));
                aQueryInfoObj.AddQuery(graphicDef.ItemsQuery, SolTr.Translate("Items Query"));
                aQueryInfoObj.AddQuery(graphicDef.StartPointQuery, SolTr.Translate("Start Point Query"));
                aQueryInfoObj.AddQuery(graphicDef.EndPointQuery, SolTr.Translate("End Point Query"));
                aQueryInfoObj.AddQuery(graphicDef.ConnectionsQuery, SolTr.Translate("Connections Query"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
        }

        /// <summary>
        /// create new view
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="aReport"></param>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            // AssemblyName and AssemblyClass name this handler's own assembly and type. OwnerTag
            // points back to the report that receives the view.
            AlfaViewDef viewDef = new AlfaViewDef
            {
                CanCreateBookmark = true,
                OwnerTag = aReport,
                Name = "Report_View",
                Caption = aReport.Caption.TranslateMM(),
                SaveContext = true,
                Type = QuanoLix.AlfaViewDef.Types.GraphicView,
                DesignType = QuanoLix.AlfaViewDef.DesignTypes.Undefined,
                Accessibility = AlfaAccessibility.Public,
                ObjectViewMode = QuanoLix.ObjectViewMode.Design,
                AssemblyName = typeof(SunrayDiagramReportHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(SunrayDiagramReportHandler).FullName
            };

            // nameof ties this entry to the handler member OnEnterView, so renaming that member
            // renames the entry too.
            viewDef.Methods.Add(new AlfaMethod(nameof(OnEnterView), nameof(OnEnterView)));

            // The top panel is 87 units high and can be collapsed. The submit button is placed
            // inside it.
            var parametersPanel = new AlfaControlDef
            {
                Name = "ParametersPanel",
                Collapsable = true,
                Type = "Panel",
                Dock = "Top",
                Height = 87,
                TabIndex= 0
            };

            viewDef.Controls.Add(parametersPanel);

            // Submit is set on this button and RefreshOnSubmit on the graphics control below,
            // which pairs pressing Update with redrawing the diagram.
            var submitButton = new AlfaControlDef
            {
                Name = "SubmitButton",
                Type = "Button",
                DefaultButton = true,
                Height = 20,
                Width = 100,
                Caption = "Update",
                Submit = true,
                Left = 300,
                Top = 20,
                TabIndex = 0
            };
            // The second argument is the handler method name. In the same way,
            // "OnGetPresentationData" at the graphics control matches the name in OnGetData's
            // AlfaMethod attribute.
            submitButton.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            parametersPanel.Controls.Add(submitButton);

            // This name is used both as the control's Source and as the presentation definition's
            // Name, so the two must stay identical.
            const string presentationName = "PO1";
            // The control fills the space left below the panel. GetGraphicControlDef later finds
            // it by this Type and SubType pair, not by its name.
            var businessGraphicsControlDef = new AlfaControlDef
            {
                Name = "SunrayDiagram",
                Type = "Presentation",
                SubType = "BusinessGraphics",
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = presentationName,
                TabIndex = 1
            };
            // Routes the control's data request to OnGetData and its action requests to
            // OnExecuteAction.
            businessGraphicsControlDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
            businessGraphicsControlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            viewDef.Controls.Add(businessGraphicsControlDef);

            // Only the toolbar, caption bar, export button and navigate button are enabled. The
            // assembly fields are left empty.
            var presentationDef = new AlfaPresentationDef
            {
                Name = presentationName,
                AssemblyName = string.Empty,
                AssemblyClass = string.Empty,
                HasActionButton = false,
                HasDeleteButton = false,
                HasDetachButton = false,
                HasEditButton = false,
                HasShowButton = false,
                HasExportButton = true,
                HasNavigateButton = true,
                HasToolBar = true,
                HasCaptionBar = true,
                HasZoomButton = false
            };
            viewDef.PresentationObjects.Add(presentationDef);

            // "Artifact" items may only be navigated. Delete, detach, edit and show are all
            // switched off.
            var presentationItemDef = new AlfaPresentationItemDef("Artifact")
            {
                CanDelete = false,
                CanDetach = false,
                CanEdit = false,
                CanShow = false,
                CanNavigate = true
            };
            presentationDef.Items.Add(presentationItemDef);

            // A publication control is added next to the graphics control only when the report
            // defines at least one publication.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(viewDef, businessGraphicsControlDef);
            }

            // The definition object and its XML form are stored together. Serializing last makes
            // the XML include the publication control inserted above.
            aReport.ViewDef = viewDef;
            aReport.View = viewDef.WriteXml();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Set by Init. Once true, _reportDef is reused for every later OnGetData call on this
        /// instance, even if the control's XML changes.
        /// </summary>
        private bool _initialized = false;
        private SunrayDiagramReportDef _reportDef;
        /// <summary>
        /// These three legend fields are recreated on each CreateDiagram call when ShowLegend is
        /// on. The factories read them from here.
        /// </summary>
        private AlfaPOLegend _legend;
        private IDictionary<string, AlfaPOLegendGroup> _legendGroups;
        /// <summary>
        /// Holds (group, text) pairs, so a legend rectangle is added only once per pair. It is used
        /// by the sector, shell and termination-point factories.
        /// </summary>
        private ISet<Tuple<string, string>> _legendItems;

        /// <summary>
        /// Always creates a definition, even when the XML is empty, so _reportDef is never null
        /// once _initialized is set.
        /// </summary>
        private void Init(AlfaPresentationBusinessGraphics anObject)
        {
            _reportDef = new SunrayDiagramReportDef();
            var xmlDef = anObject?.Control?.XmlDef;
            if (xmlDef.HasContent())
            {
                _reportDef.ReadXml(xmlDef);
            }
            _initialized = true;
        }

        /// <summary>
        /// OnGetData
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // When bExecute is false, the method returns before GraphicObject is cleared, so
                // the current graphic stays as it is.
                if (!bExecute)
                {
                    return;
                }
                // Cleared before the build, so if CreateDiagram throws, no earlier diagram stays
                // visible next to the error.
                anObject.GraphicObject = null;
                var artifactReference = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                var masterArtifactRef = anObject.MasterReference;
                // A non-empty master reference overrides the artifact taken from the view's base
                // artifact selector context.
                if (!masterArtifactRef.IsEmpty)
                {
                    artifactReference = masterArtifactRef;
                }
                if (!_initialized)
                {
                    Init(anObject);
                }
                CreateDiagram(anObject, artifactReference, anObject.ContextReference);
            }
            catch (Exception ex)
            {
                // Failures are recorded on the presentation object's ErrorState instead of being
                // rethrown to the caller.
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// The order matters. The legend fields must exist before any factory's InitCommon copies
        /// them, and the items must be built before the connection step maps connectors onto them
        /// by reference.
        /// </summary>
        private void CreateDiagram(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            var diagram = new SunrayDiagramGraphics();

            // A width or height of zero or less keeps the diagram's own default size.
            if (_reportDef.Width > 0)
            {
                diagram.Width = _reportDef.Width;
            }

            if (_reportDef.Height > 0)
            {
                diagram.Height = _reportDef.Height;
            }

            // New legend objects are created per call, so every render starts with an empty legend
            // and empty dedup sets.
            if (_reportDef.ShowLegend)
            {
                _legend = anObject.CreateLegend();
                _legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
                _legendItems = new HashSet<Tuple<string, string>>();
            }

            // Each query result replaces the target list through FillItems. An empty result leaves
            // that list empty.
            var ds = GetDataSet(anObject, _reportDef.SectorsQuery, anArtefactRef, aContextRef);
            FillItems(ds, diagram.Sectors, new SunrayDiagramSectorFactory());

            ds = GetDataSet(anObject, _reportDef.ShellsQuery, anArtefactRef, aContextRef);
            FillItems(ds, diagram.Shells, new SunrayDiagramShellFactory());

            ds = GetDataSet(anObject, _reportDef.ItemsQuery, anArtefactRef, aContextRef);
            FillItems(ds, diagram.Items, new SunrayDiagramItemFactory());

            // Each termination point is built from the first row of its query result only, and is
            // null when that query returns no rows.
            ds = GetDataSet(anObject, _reportDef.StartPointQuery, anArtefactRef, aContextRef);
            diagram.StartPoint = GetTerminationPoint(ds);

            ds = GetDataSet(anObject, _reportDef.EndPointQuery, anArtefactRef, aContextRef);
            diagram.EndPoint = GetTerminationPoint(ds);

            // The connection query is run only when its text has content, and its rows are used
            // only when the result is not empty.
            if (_reportDef.ConnectionsQuery.Query.HasContent())
            {
                ds = GetDataSet(anObject, _reportDef.ConnectionsQuery, anArtefactRef, aContextRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    // Items are indexed by Reference, keeping the first item for each reference.
                    // For example, two items with reference R collapse to the first one, and
                    // connectors that point to R attach to it.
                    var dItems = diagram.Items.Cast<AlfaPortfolioItem>().GroupBy(item => item.Reference).ToDictionary(g => g.Key, g => g.First());
                    var connectorsCtx = PortfolioReportConnectionsAddOn.CreateContext(ds, _reportDef.ConnectorsDef, dItems);
                    // A null context means no trend lines are produced, and diagram.TrendLines is
                    // left unassigned.
                    if (connectorsCtx != null)
                    {
                        // Each row becomes at most one trend line. Rows for which CreateTrendLine
                        // returns null are dropped.
                        var trendLines = ds.Rows.Enumerate().Select(connectorsCtx.CreateTrendLine).Where(c => c != null).ToArray();
                        diagram.TrendLines = trendLines;
                        // Only lines with both a legend group and legend text are added, and only
                        // when a legend exists. There is no pair check here, so each qualifying
                        // line adds its own arc image.
                        foreach (var trendLine in trendLines.Where(t => _legend != null && t.LegendGroup.HasContent() && t.LegendText.HasContent()))
                        {
                            var legendGroupName = trendLine.LegendGroup;
                            var legendText = trendLine.LegendText;

                            // Reuses a group that may already have been created for sectors,
                            // shells or items during this same call.
                            if (!_legendGroups.TryGetValue(legendGroupName, out var legendGroup))
                            {
                                legendGroup = _legend.CreateGroup(legendGroupName);
                                _legendGroups.Add(legendGroupName, legendGroup);
                            }

                            legendGroup.CreateArcImage(trendLine, legendText, Color.Empty, legendGroup.BackgroundColor, Color.Empty);
                        }
                    }
                }
            }
            // The diagram is assigned only after every part is built.
            anObject.GraphicObject = diagram;
        }

        /// <summary>
        /// Uses only Rows[0]. For example, a start-point query that returns three rows yields a
        /// point from the first row only.
        /// </summary>
        private SunrayDiagramGraphics.TerminationPoint GetTerminationPoint(AlfaDataSet aDs)
        {
            if (AlfaDataSet.IsNullOrEmpty(aDs))
            {
                return null;
            }
            var factory = new SunrayDiagramTerminationPointFactory();
            // Init must run before CreateItem, because it resolves the column indexes that
            // CreateItem reads.
            factory.Init(aDs, this);
            return factory.CreateItem(aDs.Rows[0]);
        }

        /// <summary>
        /// Clears the target list first, so repeated renders do not pile up elements. Each row then
        /// produces one element, in row order.
        /// </summary>
        private void FillItems<T>(AlfaDataSet aDs, List<T> aCollection, ISunrayDiagramElementFactory<T> aFactory) where T : SunrayDiagramGraphics.SunrayDiagramElement
        {
            aCollection.Clear();
            if (AlfaDataSet.IsNullOrEmpty(aDs))
            {
                return;
            }
            aFactory.Init(aDs, this);
            aCollection.AddRange(aDs.Rows.Enumerate().Select(aFactory.CreateItem));
        }

        /// <summary>
        /// Contract for the factories: Init resolves the column positions for one dataset, then
        /// CreateItem is called once per row of that dataset. The out modifier makes the interface
        /// covariant in T.
        /// </summary>
        private interface ISunrayDiagramElementFactory<out T> where T : SunrayDiagramGraphics.SunrayDiagramElement
        {
            void Init(AlfaDataSet aDs, SunrayDiagramReportHandler aReport);
            T CreateItem(AlfaDataSetRow aRow);
        }

        /// <summary>
        /// Shared base for the factories. It turns configured column names into indexes once per
        /// dataset and fills the properties common to all element types from each row.
        /// </summary>
        private abstract class SunrayDiagramElementFactory
        {
            protected AlfaPOLegend _legend;
            protected IDictionary<string, AlfaPOLegendGroup> _legendGroups;
            protected ISet<Tuple<string, string>> _legendItems;

            /// <summary>
            /// When ShowLegend is on, the legend objects are shared references to the handler's
            /// fields, not copies. Groups and keys added by one factory are therefore seen by the
            /// next one.
            /// </summary>
            protected void InitCommon(AlfaDataSet aDs, SunrayDiagramReportHandler aReport)
            {
                AlfaStrArray columns = aDs.Columns;
                var reportDef = aReport._reportDef;
                if (reportDef.ShowLegend)
                {
                    _legend = aReport._legend;
                    _legendGroups = aReport._legendGroups;
                    _legendItems = aReport._legendItems;
                }
                else
                {
                    _legend = null;
                }
                // An index is looked up only for columns named in the definition. Unnamed columns
                // keep -1, which makes FillDataItem use the default value.
                if (reportDef.LabelColName.HasContent())
                {
                    LabelColIndex = columns.IndexOf(reportDef.LabelColName);
                }
                if (reportDef.TooltipColName.HasContent())
                {
                    TooltipColIndex = columns.IndexOf(reportDef.TooltipColName);
                }
                if (reportDef.ViewColName.HasContent())
                {
                    ViewColIndex = columns.IndexOf(reportDef.ViewColName);
                }
                if (reportDef.BackgroundColorColName.HasContent())
                {
                    BackgroundColorColIndex = columns.IndexOf(reportDef.BackgroundColorColName);
                }
                if (reportDef.ForegroundColorColName.HasContent())
                {
                    ForegroundColorColIndex = columns.IndexOf(reportDef.ForegroundColorColName);
                }
                if (reportDef.BorderColorColName.HasContent())
                {
                    BorderColorColIndex = columns.IndexOf(reportDef.BorderColorColName);
                }
                if (reportDef.ValueColName.HasContent())
                {
                    ValueColIndex = columns.IndexOf(reportDef.ValueColName);
                }
                // The legend group and legend text columns are read only when ShowLegend is on.
                // Otherwise every element gets empty legend strings and no legend entry.
                if (reportDef.ShowLegend)
                {
                    if (reportDef.LegendGroupColName.HasContent())
                    {
                        LegendGroupColIndex = columns.IndexOf(reportDef.LegendGroupColName);
                    }
                    if (reportDef.LegendTextColName.HasContent())
                    {
                        LegendTextColIndex = columns.IndexOf(reportDef.LegendTextColName);
                    }
                }
                if (reportDef.BoundaryWeight.HasContent())
                {
                    BoundaryWeightIndex = columns.IndexOf(reportDef.BoundaryWeight);
                }

                if (reportDef.BoundaryLineStyle.HasContent())
                {
                    BoundaryLineStyleIndex = columns.IndexOf(reportDef.BoundaryLineStyle);
                }

                if (reportDef.LabelDef.LabelTextColumn.HasContent())
                {
                    ItemLabelTextIndex = columns.IndexOf(reportDef.LabelDef.LabelTextColumn);
                }
            }

            /// <summary>
            /// Each property starts from a default: empty strings, Color.Empty, double.MinValue for
            /// the value and the border width, and DashStyle.Solid. The default is overwritten only
            /// when the column index is zero or more. For example, with no value column configured,
            /// Value stays double.MinValue.
            /// </summary>
            protected void FillDataItem(AlfaDataSetRow aRow, SunrayDiagramGraphics.SunrayDiagramElement anItem)
            {
                var label = string.Empty;
                var toolTip = string.Empty;
                var view = string.Empty;
                var backGroundColor = Color.Empty;
                var foreGroundColor = Color.Empty;
                var borderColor = Color.Empty;
                var value = double.MinValue;
                string legendGroup = string.Empty;
                string legendText = string.Empty;
                var borderLineWidth = double.MinValue;
                var borderLineStyle = DashStyle.Solid;
                var itemElementTransparency = string.Empty;
                string itemLabelText = string.Empty;

                if (LabelColIndex >= 0)
                {
                    label = aRow.GetString(LabelColIndex);
                }
                if (TooltipColIndex >= 0)
                {
                    toolTip = aRow.GetString(TooltipColIndex);
                }
                if (ViewColIndex >= 0)
                {
                    view = aRow.GetString(ViewColIndex);
                }
                if (BackgroundColorColIndex >= 0)
                {
                    backGroundColor = aRow.GetColorValueSafe(BackgroundColorColIndex);
                }
                if (ForegroundColorColIndex >= 0)
                {
                    foreGroundColor = aRow.GetColorValueSafe(ForegroundColorColIndex);
                }
                if (BorderColorColIndex >= 0)
                {
                    borderColor = aRow.GetColorValueSafe(BorderColorColIndex);
                }
                if (ValueColIndex >= 0)
                {
                    value = aRow.GetValueAsDoubleSafe(ValueColIndex);
                }
                if (LegendGroupColIndex >= 0)
                {
                    legendGroup = aRow.GetString(LegendGroupColIndex);
                }
                if (LegendTextColIndex >= 0)
                {
                    legendText = aRow.GetString(LegendTextColIndex);
                }

                if (BoundaryWeightIndex >= 0)
                {
                    borderLineWidth = aRow.GetValueAsDoubleSafe(BoundaryWeightIndex);
                }

                if (BoundaryLineStyleIndex >= 0)
                {
                    // A cell that does not read as a DashStyle falls back to Solid.
                    borderLineStyle = aRow.GetEnum(BoundaryLineStyleIndex, DashStyle.Solid);
                }

                if (ItemElementTransparencyIndex >= 0)
                {
                    itemElementTransparency = aRow.GetString(ItemElementTransparencyIndex);
                }

                if (ItemLabelTextIndex >= 0)
                {
                    itemLabelText = aRow.GetString(ItemLabelTextIndex);
                }

                // Every property is written on each call, so a reused element would not keep stale
                // values. Reference always comes from the row itself.
                anItem.Text = label;
                anItem.ToolTip = toolTip;
                anItem.View = view;
                anItem.BackgroundColor = backGroundColor;
                anItem.ForegroundColor = foreGroundColor;
                anItem.BorderColor = borderColor;
                anItem.Value = value;
                anItem.LegendGroup = legendGroup;
                anItem.LegendText = legendText;
                anItem.Reference = aRow.Reference;
                anItem.BorderWeight = borderLineWidth;
                anItem.BorderLineStyle = borderLineStyle;
                // The transparency string is converted by the PrideRen helper. Here the string is
                // empty unless ItemElementTransparencyIndex is zero or more.
                anItem.Transparency = PrideRen.AlfaSvgBusinessGraphicItem.ToTransparency(itemElementTransparency);
                anItem.LabelText = itemLabelText;
            }

            /// <summary>
            /// Adds at most one legend rectangle per (group, text) pair. The first element with
            /// that pair sets the colors. For example, a red and then a blue shell in group
            /// "Status" with text "Open" produce one red entry.
            /// </summary>
            protected void CreateTextLegendItem(SunrayDiagramGraphics.SunrayDiagramElement anItem)
            {
                if (_legend == null || anItem.LegendGroup.IsEmptyOrNull() || anItem.LegendText.IsEmptyOrNull())
                {
                    return;
                }

                if (!_legendGroups.TryGetValue(anItem.LegendGroup, out var legendGroup))
                {
                    legendGroup = _legend.CreateGroup(anItem.LegendGroup);
                    _legendGroups.Add(anItem.LegendGroup, legendGroup);
                }

                var legendKey = Tuple.Create(anItem.LegendGroup, anItem.LegendText);
                if (!_legendItems.Contains(legendKey))
                {
                    // An element without a background color gets a white swatch. A border is drawn
                    // only when the element has a border color.
                    var rectItem = legendGroup.CreateRectangle(anItem.LegendText, anItem.BackgroundColor != Color.Empty ? anItem.BackgroundColor : Color.White);
                    if (anItem.BorderColor != Color.Empty)
                    {
                        rectItem.DrawBorder = true;
                        rectItem.BorderColor = anItem.BorderColor;
                    }
                    _legendItems.Add(legendKey);
                }
            }

            /// <summary>
            /// Each index defaults to -1 until InitCommon sets it.
            /// </summary>
            private int LabelColIndex = -1;
            private int TooltipColIndex = -1;
            private int ViewColIndex = -1;
            private int BackgroundColorColIndex = -1;
            private int ForegroundColorColIndex = -1;
            private int BorderColorColIndex = -1;
            private int ValueColIndex = -1;
            private int LegendGroupColIndex = -1;
            private int LegendTextColIndex = -1;

            /// <summary>
            /// These indexes are protected so the item factory can read the border columns
            /// directly.
            /// </summary>
            protected int BoundaryWeightIndex = -1;
            protected int BoundaryLineStyleIndex = -1;
            protected int ItemElementTransparencyIndex = -1;
            private int ItemLabelTextIndex = -1;
        }

        /// <summary>
        /// Sectors also carry a sector id and an outside-boundary color, and may contain nested
        /// sub-sectors.
        /// </summary>
        private class SunrayDiagramSectorFactory : SunrayDiagramElementFactory, ISunrayDiagramElementFactory<SunrayDiagramGraphics.SunrayDiagramSector>
        {
            private int SectorIdColIndex = -1;
            private int SectorOutsideBoundaryColorIndex = -1;

            public void Init(AlfaDataSet aDs, SunrayDiagramReportHandler aReport)
            {
                InitCommon(aDs, aReport);
                var reportDef = aReport._reportDef;
                if (reportDef.SectorIdColName.HasContent())
                {
                    SectorIdColIndex = aDs.Columns.IndexOf(reportDef.SectorIdColName);
                }
                if (reportDef.SectorOutsideBoundaryColor.HasContent())
                {
                    SectorOutsideBoundaryColorIndex = aDs.Columns.IndexOf(reportDef.SectorOutsideBoundaryColor);
                }
            }

            public SunrayDiagramGraphics.SunrayDiagramSector CreateItem(AlfaDataSetRow aRow)
            {
                var sector = new SunrayDiagramGraphics.SunrayDiagramSector();
                FillDataItem(aRow, sector);
                // Without a configured column, SectorId is empty and SectorOutsideBoundaryColor is
                // Color.Empty.
                sector.SectorId = SectorIdColIndex >= 0 ? aRow.GetString(SectorIdColIndex) : string.Empty;
                sector.SectorOutsideBoundaryColor = SectorOutsideBoundaryColorIndex >= 0 ? aRow.GetColorValueSafe(SectorOutsideBoundaryColorIndex) : Color.Empty;
                CreateTextLegendItem(sector);
                // Child rows are turned into sub-sectors by recursion, using the same column
                // indexes. Nesting depth therefore follows the row tree, and each child can add
                // its own legend entry.
                if (aRow.Rows != null)
                {
                    sector.SubSectors.AddRange(aRow.Rows.Enumerate().Select(CreateItem));
                }
                return sector;
            }
        }

        /// <summary>
        /// Termination points use only the common fields plus a legend rectangle.
        /// </summary>
        private class SunrayDiagramTerminationPointFactory : SunrayDiagramElementFactory, ISunrayDiagramElementFactory<SunrayDiagramGraphics.TerminationPoint>
        {
            public void Init(AlfaDataSet aDs, SunrayDiagramReportHandler aReport)
            {
                InitCommon(aDs, aReport);
            }

            public SunrayDiagramGraphics.TerminationPoint CreateItem(AlfaDataSetRow aRow)
            {
                var terminationPoint = new SunrayDiagramGraphics.TerminationPoint();
                FillDataItem(aRow, terminationPoint);
                CreateTextLegendItem(terminationPoint);
                return terminationPoint;
            }
        }

        /// <summary>
        /// Shells use only the common fields plus a legend rectangle.
        /// </summary>
        private class SunrayDiagramShellFactory : SunrayDiagramElementFactory, ISunrayDiagramElementFactory<SunrayDiagramGraphics.SunrayDiagramShell>
        {
            public void Init(AlfaDataSet aDs, SunrayDiagramReportHandler aReport)
            {
                InitCommon(aDs, aReport);
            }

            public SunrayDiagramGraphics.SunrayDiagramShell CreateItem(AlfaDataSetRow aRow)
            {
                var shell = new SunrayDiagramGraphics.SunrayDiagramShell();
                FillDataItem(aRow, shell);
                CreateTextLegendItem(shell);
                return shell;
            }
        }

        /// <summary>
        /// Items add sector placement, angle, radial distance, shape, icon and label data. Icon
        /// lookups are cached per factory, and item legend entries are deduplicated by group, text,
        /// shape and icon name.
        /// </summary>
        private class SunrayDiagramItemFactory : SunrayDiagramElementFactory, ISunrayDiagramElementFactory<SunrayDiagramGraphics.SunrayDiagramItem>
        {
            private int ItemSectorRefColIndex = -1;
            private int ItemAngleColIndex = -1;
            private int ItemRadialDistanceColIndex = -1;
            private int ItemShapeColIndex = -1;
            private int ItemIconColIndex = -1;
            protected int ItemTransparencyIndex = -1;
            private int ItemLabelBackgroundColorIndex = -1;
            private int ItemLabelTextColumnIndex = -1;
            private int ItemLabelForeColorColumnIndex = -1;
            private int ItemLabelBackgroundColorColumIndex = -1;
            private int ItemLabelBorderColorColumnIndex = -1;
            private int ItemLabelConnectionColorColumnIndex = -1;
            private int ItemLabelHeightColumnIndex = -1;
            private string tempLabelHeight;
            /// <summary>
            /// Created only when a legend exists. CreateItemLegend returns before touching it when
            /// _legend is null.
            /// </summary>
            private ISet<Tuple<string, string, AlfaMilestoneShape, string>> _itemsLegendSet;

            /// <summary>
            /// Maps icon names to their lookup result, so each distinct name is resolved through
            /// the model source only once per factory.
            /// </summary>
            IDictionary<string, DSIconInfo> _iconsHash = new Dictionary<string, DSIconInfo>();
            private AlfaModelSource _ms;
            private readonly PortfolioReportItemLabelingHelper _itemLabelingHelper = new PortfolioReportItemLabelingHelper();

            public void Init(AlfaDataSet aDs, SunrayDiagramReportHandler aReport)
            {
                InitCommon(aDs, aReport);
                var reportDef = aReport._reportDef;
                // Keeps the context's model source for the icon lookups in CreateItem.
                _ms = aReport.Cntx.ModelSource;
                var columns = aDs.Columns;
                if (reportDef.ItemSectorRefColName.HasContent())
                {
                    ItemSectorRefColIndex = columns.IndexOf(reportDef.ItemSectorRefColName);
                }
                if (reportDef.ItemAngleColName.HasContent())
                {
                    ItemAngleColIndex = columns.IndexOf(reportDef.ItemAngleColName);
                }
                if (reportDef.ItemRadialDistanceColName.HasContent())
                {
                    ItemRadialDistanceColIndex = columns.IndexOf(reportDef.ItemRadialDistanceColName);
                }
                if (reportDef.ItemShapeColName.HasContent())
                {
                    ItemShapeColIndex = columns.IndexOf(reportDef.ItemShapeColName);
                }
                if (reportDef.ItemIconColName.HasContent())
                {
                    ItemIconColIndex = columns.IndexOf(reportDef.ItemIconColName);
                }
                if (reportDef.ItemTransperency.HasContent())
                {
                    ItemTransparencyIndex = columns.IndexOf(reportDef.ItemTransperency);
                }
                if (reportDef.ItemLabelBackgroundColor.HasContent())
                {
                    ItemLabelBackgroundColorIndex = columns.IndexOf(reportDef.ItemLabelBackgroundColor);
                }

                if (reportDef.LabelDef.LabelTextColumn.HasContent())
                {
                    ItemLabelTextColumnIndex = columns.IndexOf(reportDef.LabelDef.LabelTextColumn);
                }

                if (reportDef.LabelDef.LabelForeColorColumn.HasContent())
                {
                    ItemLabelForeColorColumnIndex = columns.IndexOf(reportDef.LabelDef.LabelForeColorColumn);
                }

                if (reportDef.LabelDef.LabelBackgroundColorColumn.HasContent())
                {
                    ItemLabelBackgroundColorColumIndex = columns.IndexOf(reportDef.LabelDef.LabelBackgroundColorColumn);
                }

                if (reportDef.LabelDef.LabelBorderColorColumn.HasContent())
                {
                    ItemLabelBorderColorColumnIndex = columns.IndexOf(reportDef.LabelDef.LabelBorderColorColumn);
                }

                if (reportDef.LabelDef.LabelConnectionColorColumn.HasContent())
                {
                    ItemLabelConnectionColorColumnIndex = columns.IndexOf(reportDef.LabelDef.LabelConnectionColorColumn);
                }

                if (reportDef.LabelDef.LabelHeight.HasContent())
                {
                    ItemLabelHeightColumnIndex = columns.IndexOf(reportDef.LabelDef.LabelHeight);
                    tempLabelHeight = reportDef.LabelDef.LabelHeight;
                }

                if (_legend != null)
                {
                    _itemsLegendSet = new HashSet<Tuple<string, string, AlfaMilestoneShape, string>>();
                }

                // The labeling helper gets the same dataset and the report's LabelDef, and
                // resolves its own columns.
                _itemLabelingHelper.Init(aDs, reportDef.LabelDef);
            }

            public SunrayDiagramGraphics.SunrayDiagramItem CreateItem(AlfaDataSetRow aRow)
            {
                var item = new SunrayDiagramGraphics.SunrayDiagramItem();
                FillDataItem(aRow, item);
                item.SectorRef = ItemSectorRefColIndex >= 0 ? aRow.GetString(ItemSectorRefColIndex) : string.Empty;
                // An unconfigured angle or radial distance becomes double.MinValue, the same
                // marker FillDataItem uses for missing numbers.
                item.Angle = ItemAngleColIndex >= 0 ? aRow.GetValueAsDoubleSafe(ItemAngleColIndex) : double.MinValue;
                item.RadialDistance = ItemRadialDistanceColIndex >= 0 ? aRow.GetValueAsDoubleSafe(ItemRadialDistanceColIndex) : double.MinValue;
                // Replaces the transparency set by FillDataItem with one read from the item
                // transparency column.
                item.Transparency = PrideRen.AlfaSvgBusinessGraphicItem.ToTransparency(ItemTransparencyIndex >= 0 ? aRow.GetString(ItemTransparencyIndex) : string.Empty);

                // Runs after FillDataItem, so any field the helper sets wins over the common
                // value.
                _itemLabelingHelper.Fill(aRow, item);

                item.BorderWeight = BoundaryWeightIndex >= 0
                    ? aRow.GetValueAsDoubleSafe(BoundaryWeightIndex)
                    : double.MinValue;
                item.BorderLineStyle = BoundaryLineStyleIndex >= 0
                    ? aRow.GetEnum(BoundaryLineStyleIndex, DashStyle.Solid)
                    : DashStyle.Solid;

                // When a shape column is configured but the cell does not parse, Shape keeps the
                // item's own default. Enum.TryParse without ignoreCase is case-sensitive, so
                // "Icon" parses but "icon" does not. Without a shape column, Rectangle is used.
                if (ItemShapeColIndex >= 0)
                {
                    if (Enum.TryParse<AlfaMilestoneShape>(aRow.GetString(ItemShapeColIndex, false),out var shape))
                    {
                        item.Shape = shape;
                    }
                }
                else
                {
                    item.Shape = AlfaMilestoneShape.Rectangle;
                }

                // An icon name is read only for items whose shape is Icon and only when an icon
                // column is configured. Every other item has an empty name and gets no icon.
                var tempIconName = item.Shape == AlfaMilestoneShape.Icon && ItemIconColIndex >= 0 ? aRow.GetString(ItemIconColIndex, false): string.Empty;
                if (tempIconName.HasContent())
                {
                    if (!_iconsHash.TryGetValue(tempIconName,out var diIconInfo))
                    {
                        diIconInfo = _ms.GetIconInfoByIconName(tempIconName, AlfaIconType.Unknown);
                        _iconsHash.Add(tempIconName, diIconInfo);
                    }
                    item.ItemIcon = diIconInfo;
                }
                // The legend entry is built last, because it depends on the final Shape, ItemIcon
                // and colors.
                CreateItemLegend(item);
                return item;
            }

            /// <summary>
            /// Item legend entries use _itemsLegendSet instead of the shared (group, text) set. An
            /// item and a shell with the same group and text therefore each get an entry, and items
            /// of different shapes with the same text each get their own entry.
            /// </summary>
            private void CreateItemLegend(SunrayDiagramGraphics.SunrayDiagramItem anItem)
            {
                if (_legend == null || anItem.LegendGroup.IsEmptyOrNull() || anItem.LegendText.IsEmptyOrNull())
                {
                    return;
                }

                if (!_legendGroups.TryGetValue(anItem.LegendGroup, out var legendGroup))
                {
                    legendGroup = _legend.CreateGroup(anItem.LegendGroup);
                    _legendGroups.Add(anItem.LegendGroup, legendGroup);
                }

                // Icon-shaped items without resolved icon info add no entry. For the others the
                // key includes the icon name, so one text with two different icons yields two
                // entries.
                if (anItem.Shape == AlfaMilestoneShape.Icon)
                {
                    if (anItem.ItemIcon == null)
                    {
                        return;
                    }

                    var iconName = anItem.ItemIcon.picName;

                    var legendKey = Tuple.Create(anItem.LegendGroup, anItem.LegendText,anItem.Shape,iconName);
                    if (_itemsLegendSet.Contains(legendKey))
                    {
                        return;
                    }
                    var iconLegendItem = legendGroup.CreateIcon(iconName, AlfaIconType.SVG, anItem.LegendText);
                    iconLegendItem.BorderColor = anItem.BorderColor;
                    _itemsLegendSet.Add(legendKey);
                    return;
                }

                // Non-icon shapes use an empty icon name in the key and are drawn as a 16×16 shape
                // swatch in the item's background and border colors.
                var legendKeyShape = Tuple.Create(anItem.LegendGroup, anItem.LegendText, anItem.Shape, string.Empty);
                if (_itemsLegendSet.Contains(legendKeyShape))
                {
                    return;
                }
                var rectItem = legendGroup.CreateRectangle(anItem.LegendText, anItem.BackgroundColor);
                rectItem.Type = AlfaPOLegendItemType.Shape;
                rectItem.RectangleSize = new Size(16, 16);
                rectItem.Shape = anItem.Shape;
                rectItem.BorderColor = anItem.BorderColor;
                _itemsLegendSet.Add(legendKeyShape);
            }
        }
        #endregion
    }
}
