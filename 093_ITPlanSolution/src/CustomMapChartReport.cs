/*
 * Builds a map chart graphic for a business-graphics presentation from up to three report queries:
 * one for shaded map points, one for positioned markers and one for connections. OnGetReportData
 * is the entry point. It resolves the base reference, reads the report definition from the control
 * XML once per instance through Init, and hands off to CreateMapChart. CreateMapChart builds the
 * chart definition, runs each configured query through GetDataSet, and turns each usable row into
 * a point, marker or connection. The initialized and reportDef fields are the state shared across
 * refreshes. CreateView, GetTranslatableStrings and ScanForQueries instead read the definition
 * afresh from the report's view and do not use that state.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace ITPlanSolution
{
    /// <summary>
    /// Solution object used for building Map Chart (BI) reports.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CustomMapChartReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Set by Init. Nothing in this class resets it, so later refreshes on the same instance
        /// reuse reportDef without rereading the control XML.
        /// </summary>
        bool initialized = false;
        /// <summary>
        /// Starts as an unconfigured definition so GetChartDef has something to read; Init replaces
        /// it with one filled from the control XML.
        /// </summary>
        MapChartReportDef reportDef = new MapChartReportDef();
        System.Drawing.Color pValueColor = System.Drawing.Color.LightGray;
        System.Drawing.Color sValueColor = System.Drawing.Color.LightGray;

        public CustomMapChartReport()
        {
        }

        /// <summary>
        /// As part of the toolset functionality, this method creates a report presentation view
        /// when the view definition assigned to the toolset report is empty or non-existent.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef viewDef = new AlfaViewDef();
            // The view layout comes from an embedded resource; when its text is empty the method
            // returns without assigning any view to the report.
            string xmlDef = SolutionCommonUtil.ReadResourceAsString("ITPlan.CustomReportHandlers.Resources.CustomMapChartReport_View.xml");
            if (xmlDef == "")
                return;
            XmlTextReader reader = null;
            StringReader strReader = null;
            try
            {
                strReader = new StringReader(xmlDef);
                reader = new XmlTextReader(strReader);
                // Scans the whole document and hands the reader to viewDef.ReadXml at each
                // AlfaView element.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaView")
                        viewDef.ReadXml(reader);
                }
            }
            finally
            {
                // Both readers are closed in finally, so they are released even when ReadXml
                // throws.
                if (strReader != null) strReader.Close();
                if (reader != null) reader.Close();
            }
            // These assignments come after ReadXml, so they override whatever the resource XML set
            // for the same properties.
            viewDef.CanCreateBookmark = true;
            // OnGetReportData later casts OwnerTag back to AlfaReport to check ApplyToClass, so it
            // must hold the report.
            viewDef.OwnerTag = aReport;

            viewDef.Name = "Report_View";
            viewDef.Caption = Tr.TranslateMM(aReport.Caption);
            viewDef.SaveContext = true;
            viewDef.Type = AlfaViewDef.Types.GraphicView;
            viewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
            viewDef.Accessibility = AlfaAccessibility.Protected;

            // The report receives both the live definition and its XML serialization, taken from
            // the same viewDef.
            aReport.ViewDef = viewDef;
            aReport.View = XmlSerializableUtils.WriteXml(viewDef);
        }

        /// <summary>
        /// Builds a fresh definition and fills it from the presentation control's XML. With no
        /// object or no control, the definition keeps its defaults and initialized is still set.
        /// </summary>
        void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new MapChartReportDef();
            if ((anObject != null) && (anObject.Control != null))
                reportDef.ReadXml(anObject.Control.XmlDef);

            initialized = true;
        }

        /// <summary>
        /// The method to call each time the Map Chart report object is loaded/refreshed.
        /// It calls CreateMapChart.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetReportData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // bExecute is inherited. When it is false, the method returns before GraphicObject
                // is cleared, so the previous graphic stays on the object.
                if (!this.bExecute)
                    return;

                // Cleared first, so an early return or an exception below leaves no stale chart on
                // the object.
                anObject.GraphicObject = null;
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference polyRef = anObject.MasterReference;

                // A non-empty master reference takes precedence over the view's base artifact
                // selector and becomes the base reference passed to every query.
                if (!polyRef.IsEmpty)
                {
                    baseRef = polyRef;
                }

                if (!initialized)
                    Init(anObject, baseRef);

                AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                // A report with ApplyToClass set needs a base item. With none, the method returns
                // and the chart stays empty instead of running queries without it.
                if (report != null && !string.IsNullOrEmpty(report.ApplyToClass) && baseRef.IsEmpty)
                {
                    return;
                }

                CreateMapChart(anObject, baseRef, anObject.ContextReference);
            }
            catch (Exception e)
            {
                // Any failure is recorded on the object's error state instead of propagating,
                // including the missing-column exceptions thrown while building points, markers or
                // connections.
                anObject.ErrorState.Set(e);
            }
        }


        /// <summary>
        /// The main method that gets the data needed to build the Map Chart, processes it,
        /// and then invokes the relevant chart render method.
        /// </summary>
        /// <param name="anArtefactRef"> baseRef </param> 
        private void CreateMapChart(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            MapChartGraphics graphicObject = new MapChartGraphics();
            graphicObject.ChartDef = GetChartDef();

            // Width and height are copied only when non-zero, so zero in the definition keeps
            // MapChartGraphics' own size.
            if (graphicObject.ChartDef.Width != 0)
                graphicObject.Width = graphicObject.ChartDef.Width;
            if (graphicObject.ChartDef.Height != 0)
                graphicObject.Height = graphicObject.ChartDef.Height;

            // The three queries are independent. A null query definition, blank query text or an
            // empty result skips that part, and the others still run.
            if (this.reportDef.Query != null)
            {
                // --------- Main Points Query ------------
                AlfaDataSet ds = GetDataSet(anObject, this.reportDef.Query, anArtefactRef, aContextRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    // Map Name Query
                    string mapColName = this.reportDef.GetColumnName(MapChartReportDef.DefMapColumn);
                    if (ds.Columns.Contains(mapColName))
                    {
                        // The map name is taken from the first row only. An empty value keeps the
                        // MapName that GetChartDef copied from the report definition.
                        string mapName = ds.GetString(0, mapColName);
                        if (mapName != string.Empty)
                            graphicObject.ChartDef.MapName = mapName;
                    }
                    // Throws when the Value or ID column is missing; the exception reaches
                    // OnGetReportData's catch, and no graphic is assigned.
                    CreateChartPoints(graphicObject, ds);
                }
            }
            if (this.reportDef.MarkerQuery != null)
            {
                // ----------- Marker Query --------------
                AlfaDataSet ds2 = GetDataSet(anObject, this.reportDef.MarkerQuery, anArtefactRef, aContextRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds2))
                {
                    CreateChartMarkers(graphicObject, ds2);
                }
            }
            if (this.reportDef.ConQuery != null)
            {
                // ----------- Marker Connections Query --------------------
                AlfaDataSet ds3 = GetDataSet(anObject, this.reportDef.ConQuery, anArtefactRef, aContextRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds3))
                {
                    CreateChartMarkerConnections(graphicObject, ds3);
                }
            }

            // Assigned only after all configured queries are processed, so a failure anywhere
            // leaves GraphicObject null, as OnGetReportData cleared it.
            anObject.GraphicObject = graphicObject;
        }

        /// <summary>
        /// Maps a logical column key to the configured column name. It returns string.Empty when
        /// the data set lacks that column, and callers treat this as "column absent".
        /// </summary>
        private string CheckReportColumn(AlfaDataSet ds, string aDefColumnName)
        {
            string colName = this.reportDef.GetColumnName(aDefColumnName);
            if (!ds.Columns.Contains(colName))
                return string.Empty;
            return colName;
        }

        private void CreateChartPoints(MapChartGraphics aGraphicObject, AlfaDataSet ds)
        {
            // Value and ID are required and checked below; label, tooltip, color and view are
            // optional and default to empty.
            string valueColName = CheckReportColumn(ds, MapChartReportDef.DefValueColumn);
            string idColName = CheckReportColumn(ds, MapChartReportDef.DefIdColumn);
            string labelColName = CheckReportColumn(ds, MapChartReportDef.DefLabelColumn);
            string tooltipColName = CheckReportColumn(ds, MapChartReportDef.DefTooltipColumn);
            string colorColName = CheckReportColumn(ds, MapChartReportDef.DefColorColumn);
            string viewColName = CheckReportColumn(ds, MapChartReportDef.DefViewColumn);

            if (valueColName == string.Empty)
            {
                throw new AlfaSolutionException(SolTr.Translate("Entity Query doesn't contain 'Value' column"));
            }
            if (idColName == string.Empty)
            {
                throw new AlfaSolutionException(SolTr.Translate("Entity query doesn't contain 'ID' column."));
            }

            for (int i = 0; i < ds.Count; ++i)
            {
                // Rows whose value reads as double.MinValue are skipped entirely. The same
                // sentinel is checked for marker coordinates and connection thickness further
                // down.
                double value = ds.GetReal(i, valueColName);
                if (value != double.MinValue)
                {
                    string id = ds.GetString(i, idColName);
                    string label = "";
                    string tooltip = "";
                    // Color.Empty remains when there is no color column or when the text fails to
                    // parse. The parse exception is swallowed, so a bad color affects only that
                    // one point.
                    System.Drawing.Color color = System.Drawing.Color.Empty;
                    string view = "";
                    if (labelColName != string.Empty)
                        label = ds.GetString(i, labelColName);
                    if (tooltipColName != string.Empty)
                        tooltip = ds.GetString(i, tooltipColName);
                    if (colorColName != string.Empty)
                    {
                        string colorStr = ds.GetString(i, colorColName);
                        try
                        {
                            color = AlfaColorTranslator.FromHtml(colorStr);
                        }
                        catch { }
                    }
                    if (viewColName != string.Empty)
                        view = ds.GetString(i, viewColName);
                    ChartPoint point = new ChartPoint();
                    {
                        point.Value = value;
                        point.Id = id;
                        point.Label = label;
                        point.ToolTip = tooltip;
                        point.Color = color;
                        point.View = view;
                        // Each point keeps the reference of the data set row it came from.
                        point.Reference = ds[i].Reference;
                    }
                    aGraphicObject.Points.Add(point);
                }
            }
        }
        /// <summary>
        /// Only the X and Y columns are required here. ID, shape, label, tooltip and view are
        /// optional and default to empty strings.
        /// </summary>
        private void CreateChartMarkers(MapChartGraphics aGraphicObject, AlfaDataSet ds)
        {
            string xposColName = CheckReportColumn(ds, MapChartReportDef.DefXPosColumn);
            string yposColName = CheckReportColumn(ds, MapChartReportDef.DefYPosColumn);

            string idColName = CheckReportColumn(ds, MapChartReportDef.DefIdColumn);
            string labelColName = CheckReportColumn(ds, MapChartReportDef.DefLabelColumn);
            string tooltipColName = CheckReportColumn(ds, MapChartReportDef.DefTooltipColumn);
            string viewColName = CheckReportColumn(ds, MapChartReportDef.DefViewColumn);
            string shapeColName = CheckReportColumn(ds, MapChartReportDef.DefShapeColumn);

            if (xposColName == string.Empty)
            {
                throw new AlfaSolutionException(SolTr.Translate("Marker query doesn't contain 'X Position' column"));
            }
            if (yposColName == string.Empty)
            {
                throw new AlfaSolutionException(SolTr.Translate("Marker query doesn't contain 'Y Position' column"));
            }

            for (int i = 0; i < ds.Count; ++i)
            {
                double xpos = ds.GetReal(i, xposColName);
                double ypos = ds.GetReal(i, yposColName);
                // Both coordinates must be present; a row with either one at double.MinValue is
                // dropped.
                if (xpos != double.MinValue && ypos != double.MinValue)
                {
                    string id = "";
                    string shape = "";
                    string label = "";
                    string tooltip = "";
                    string view = "";
                    if (idColName != string.Empty)
                        id = ds.GetString(i, idColName);
                    if (shapeColName != string.Empty)
                        shape = ds.GetString(i, shapeColName);
                    if (labelColName != string.Empty)
                        label = ds.GetString(i, labelColName);
                    if (tooltipColName != string.Empty)
                        tooltip = ds.GetString(i, tooltipColName);
                    if (viewColName != string.Empty)
                        view = ds.GetString(i, viewColName);
                    MapChartMarker newMarker = new MapChartMarker();
                    newMarker.X = xpos;
                    newMarker.Y = ypos;
                    newMarker.Shape = shape;
                    newMarker.Id = id;
                    newMarker.Label = label;
                    newMarker.ToolTip = tooltip;
                    newMarker.View = view;
                    newMarker.Reference = ds[i].Reference;

                    aGraphicObject.Markers.Add(newMarker);
                }
            }
        }
        /// <summary>
        /// From and To columns are required, and rows where either value is empty are skipped.
        /// Label, tooltip, view, color and thickness are optional.
        /// </summary>
        private void CreateChartMarkerConnections(MapChartGraphics aGraphicObject, AlfaDataSet ds)
        {
            string fromColName = CheckReportColumn(ds, MapChartReportDef.DefFromColumn);
            string toColName = CheckReportColumn(ds, MapChartReportDef.DefToColumn);
            string labelColName = CheckReportColumn(ds, MapChartReportDef.DefLabelColumn);
            string tooltipColName = CheckReportColumn(ds, MapChartReportDef.DefTooltipColumn);
            string viewColName = CheckReportColumn(ds, MapChartReportDef.DefViewColumn);
            string colorColName = CheckReportColumn(ds, MapChartReportDef.DefColorColumn);
            string thknColName = CheckReportColumn(ds, MapChartReportDef.DefThicknessColumn);

            if (fromColName == string.Empty)
            {
                throw new AlfaSolutionException(SolTr.Translate("Marker connections query doesn't contain 'From' column."));
            }
            if (toColName == string.Empty)
            {
                throw new AlfaSolutionException(SolTr.Translate("Marker connections query doesn't contain 'To' column."));
            }

            for (int i = 0; i < ds.Count; ++i)
            {
                string fromId = ds.GetString(i, fromColName);
                string toId = ds.GetString(i, toColName);
                if (fromId != string.Empty && toId != string.Empty)
                {
                    string label = "";
                    string tooltip = "";
                    string view = "";
                    int thickness = 1;
                    System.Drawing.Color color = System.Drawing.Color.Empty;

                    if (thknColName != string.Empty)
                        thickness = ds.GetInt(i, thknColName);
                    // Thickness defaults to 1. A missing column, the int.MinValue sentinel or any
                    // non-positive value falls back to 1, so 0 or -3 becomes 1 while 4 is kept.
                    if (thickness == int.MinValue || thickness <= 0)
                        thickness = 1;
                    if (labelColName != string.Empty)
                        label = ds.GetString(i, labelColName);
                    if (tooltipColName != string.Empty)
                        tooltip = ds.GetString(i, tooltipColName);
                    if (viewColName != string.Empty)
                        view = ds.GetString(i, viewColName);
                    if (colorColName != string.Empty)
                    {
                        string colorStr = ds.GetString(i, colorColName);
                        try
                        {
                            // As with points, an unparsable color leaves Color.Empty for that
                            // connection only.
                            color = AlfaColorTranslator.FromHtml(colorStr);
                        }
                        catch { }
                    }
                    MapChartConnection newConn = new MapChartConnection();
                    newConn.From = fromId;
                    newConn.To = toId;
                    newConn.Thickness = thickness;
                    newConn.Color = color;
                    newConn.Label = label;
                    newConn.ToolTip = tooltip;
                    newConn.View = view;
                    newConn.Reference = ds[i].Reference;

                    aGraphicObject.Connections.Add(newConn);
                }
            }
        }

        /// <summary>
        /// Given a provided search entry, this method uses GeneralQueryExecutor and returns
        /// a AlfaDataSet.
        /// </summary>
        private AlfaDataSet GetDataSet(
            AlfaPresentationObject anObject,
            ReportQueryDef aSearchEntry,
            AlfaReference anArtefactRef,
            AlfaReference aContextRef)
        {
            // Leading carriage returns, line feeds, tabs and spaces are stripped. A query that is
            // blank after this returns null, which callers treat like an empty result through
            // AlfaDataSet.IsNullOrEmpty.
            string query = aSearchEntry.Query.TrimStart('\r', '\n', '\t', ' ');
            if (query == string.Empty)
                return null;

            // A new executor is created per query, restricted to the Report user type and tied to
            // this presentation's report.
            CustomReportExecutor executor = new CustomReportExecutor(this.Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
            executor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
            AlfaDataSet queriedDS = null;
            // With a presentation object, the executor runs the query against it, and row
            // stereotypes are set when CommonUtil says the query needs them. Without one,
            // parameters are substituted through AlfaSql.GetParametrizedSql and the text goes to
            // GetDataSetByBriritorQuery. CreateMapChart always passes a non-null object here.
            if (anObject != null)
            {
                queriedDS = executor.ExecuteQuery(anObject, query, "", anArtefactRef, aContextRef);
                if (CommonUtil.RequireRowStereotypes(query))
                {
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, queriedDS);
                }
            }
            else
            {
                query = AlfaSql.GetParametrizedSql(Cntx.ModelSource, query, anArtefactRef, aContextRef);
                queriedDS = executor.GetDataSetByBriritorQuery(query);
            }
            // Normalization runs on both branches, so callers never see LevelIDNum columns.
            NormalizeDataSet(queriedDS);

            return queriedDS;
        }

        /// <summary>
        ///  removes columns which contain "LevelIDNum"; primarily used to clean pathfinder query data.
        /// </summary>
        private void NormalizeDataSet(AlfaDataSet ds)
        {
            // Iterates backwards, so removing a column does not shift the indexes still to be
            // visited. Any column whose name contains "LevelIDNum" anywhere is removed, for
            // example "Parent_LevelIDNum".
            for (int i = ds.Columns.Count -1; i >= 0; i--)
            {
                if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
                {
                    ds.RemoveColumn(ds.Columns[i]);
                }
            }
        }

        /// <summary>
        /// Takes the input values found in the Report_Properties tab for this report and
        /// maps them to a "Chart Definition" class.
        /// </summary>
        /// <returns> Chart Definition class. </returns>
        private MapChartDef GetChartDef()
        {
            MapChartDef chartDef = new MapChartDef();
            // A null reportDef yields an unconfigured MapChartDef.
            if (this.reportDef == null)
                return chartDef;
            chartDef.MapName = this.reportDef.MapName;
            chartDef.Title = this.reportDef.Title;
            chartDef.ShowLabels = this.reportDef.ShowLabels;
            chartDef.ShowTooltips = this.reportDef.ShowTooltips;
            chartDef.NumberSuffix = this.reportDef.NumberSuffix;
            chartDef.IncludeValueInLabels = this.reportDef.IncludeValueInLabels;
            chartDef.Width = this.reportDef.Width;
            chartDef.Height = this.reportDef.Height;
            chartDef.ColorRange = new ChartColorRange(this.reportDef.ColorRange);

            // Improve tooltip text a little: provide default translation (not extracted) for color range captions.
            foreach (ChartColorRangeItem cri in chartDef.ColorRange.Colors.Cast<ChartColorRangeItem>().Where(cri => cri.Caption.HasContent()))
            {
                // The same captions are collected by GetTranslatableStrings, so translations
                // entered for them are applied here at display time.
                cri.Caption = Tr.TranslateMM(cri.Caption);
            }

            // Marker shapes are filled through CopyFrom into the chart definition's own collection
            // rather than by assigning the definition's collection.
            chartDef.MarkerShapes.CopyFrom(this.reportDef.MarkerShapes);
            chartDef.ElementHoverColor = this.reportDef.ElementHoverColor;

            return chartDef;
        }

        //----------------- Translations ------------------------
        //-------------------------------------------------------    
        /// <summary>
        /// Gets pertinent control definition, considered graphic in this context. 
        /// </summary>
        /// <param name="aViewDef"> View definition, must be not null. </param>
        /// <returns> Control definition, if any. In case of multiple control definitions of interest,
        ///   returns first. </returns>
        static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            // A null view definition returns null, which both callers treat as "no graphic
            // control".
            if (aViewDef == null)
                return null;

            // The first control with Type "Presentation" and SubType "BusinessGraphics" is taken,
            // so in a view with two such controls only the first contributes.
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "BusinessGraphics");
        }
        /// <summary>
        /// Gets translatable strings from report's XML definition; a concrete implementation
        /// of <see cref="ITranslatableReportTemplate.GetTranslatableStrings"/> method.
        /// </summary>
        /// <returns> Collection of translatable string resources. </returns>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray info = new AlfaStrArray();

            // Get XML definition of graphic control definition, if any. 
            string sControlDef = GetGraphicControlDef(aReport?.ViewDef)?.XmlDef;
            // The null-conditional chain makes a null report, null view definition, missing
            // graphic control or empty XML all return the empty array.
            if (sControlDef.IsEmptyOrNull())
                return info;

            // Extract strings from control XML definition
            MapChartReportDef controlDef = new MapChartReportDef();
            // A separate definition is parsed from the given report's control XML; the instance's
            // reportDef is not consulted here.
            controlDef.ReadXml(sControlDef);

            ChartColorRange colorRange = controlDef.ColorRange;
            // Only color range captions with content are collected.
            foreach (var caption in colorRange.Colors.Cast<ChartColorRangeItem>().Select(clr => clr.Caption).Where(capt => capt.HasContent()))
            {
                info.Adjoin(caption);
            }

            // Extract strings from control queries 
            try
            {
                // The three scans share one try block, so an exception in any scan skips those
                // after it. The error is only written to the debug log, and the strings gathered
                // so far are still returned.
                AlfaTranslationScanner.ScanReportQuery(controlDef.Query.Query.Trim(), info, Cntx.ModelSource);
                AlfaTranslationScanner.ScanReportQuery(controlDef.MarkerQuery.Query.Trim(), info, Cntx.ModelSource);
                AlfaTranslationScanner.ScanReportQuery(controlDef.ConQuery.Query.Trim(), info, Cntx.ModelSource);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }

            return info;
        }
        /// <summary>
        /// Scans the queries(s) found in report's definition, querying for entities of interest (<see cref="IQueryOwner"/> interface)
        /// </summary>
        /// <param name="aQueryInfoObj">Container of found queries</param> 
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            // Only AlfaReport owners are handled; any other owner returns without adding queries.
            AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
            if (report == null)
                return;

            AlfaControlDef controlDef = GetGraphicControlDef(report.ViewDef);
            // Without a graphic control or its XML there is nothing to scan, and the method
            // returns.
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
                return;

            MapChartReportDef rDef = new MapChartReportDef();
            rDef.ReadXml(controlDef.XmlDef);

            try
            {
                // Each query is registered under a translated caption built from the definition's
                // Name. A definition named "Sales" gives "'Sales' Query", "'Sales' Marker Query"
                // and "'Sales' ConQuery" before translation. An exception stops the remaining
                // additions and is only logged.
                aQueryInfoObj.AddQuery(rDef.Query, string.Format(SolTr.Translate("'{0}' Query"), rDef.Name));
                aQueryInfoObj.AddQuery(rDef.MarkerQuery, string.Format(SolTr.Translate("'{0}' Marker Query"), rDef.Name));
                aQueryInfoObj.AddQuery(rDef.ConQuery, string.Format(SolTr.Translate("'{0}' ConQuery"), rDef.Name));
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
        }
    }
}
