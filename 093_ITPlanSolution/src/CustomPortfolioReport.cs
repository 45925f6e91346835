/*
 * Turns the rows of one or more report queries into a portfolio chart: each row with usable X and
 * Y values becomes an item placed on two segmented axes, with an optional P value, tooltip, color,
 * shape or icon, label and legend entry. The presentation framework calls OnGetReportData, which
 * reads the portfolio definition from the control XML once through Init, runs the queries through
 * GetData and GetDataSet, builds the graphic with FillPortfolio and then attaches a legend with
 * CreateLegend. The definition and the zone arrays are instance state shared by these steps, and
 * FillPortfolio may overwrite the zones Init built with segment text found in the data. Static
 * CreateView prepares a report's view, while GetTranslatableStrings and ScanForQueries each parse
 * the definition again on their own to expose its texts and queries.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.UIThemes;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered as a view handler; the attribute on OnGetReportData is what ties this class to
    /// the presentation data request.
    /// </summary>
    [AlfaClass(AlfaClasses.ViewHandler)]
    public class CustomPortfolioReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Set at the end of Init; OnGetReportData calls Init only while this is false, so the
        /// definition and zones are read once per handler instance.
        /// </summary>
        protected bool initialized;

        /// <summary>
        /// Portfolio definition parsed from the control XML; Init replaces it with a fresh instance
        /// before reading, so an object without a control keeps every default of the definition.
        /// </summary>
        protected PortfolioReportDef reportDef = new PortfolioReportDef();

        /// <summary>
        /// Zone labels for the X, Y and P axes. In quadrant layout xZones holds the first two
        /// quadrant names and yZones the last two; FillPortfolio may replace them with segment text
        /// taken from the data.
        /// </summary>
        protected AlfaStrArray xZones = new AlfaStrArray();
        protected AlfaStrArray yZones = new AlfaStrArray();
        protected AlfaStrArray pZones = new AlfaStrArray();
        /// <summary>
        /// Dataset column names for the X, Y and P values, the image text and the tooltip; Init
        /// fills them from the definition and falls back to XVALUE, YVALUE, PVALUE, IMAGE and
        /// TOOLTIP when a name is empty.
        /// </summary>
        protected string xValColumn = "";
        protected string yValColumn = "";
        protected string pValColumn = "";
        protected string imageColumn = "";
        protected string tooltipColumn = "";
        /// <summary>
        /// Color list used when the data has no color column; themeColorsCounter advances once per
        /// colored item, and items beyond the end of the list keep their default color.
        /// </summary>
        protected List<string> themeColors;
        protected int themeColorsCounter;

        public CustomPortfolioReport() : base()
        {
        }

        /// <summary>
        /// Loads the view template from an embedded XML resource, reading each AlfaView element
        /// into one view definition, then forces bookmarking, private access, a graphic view type
        /// and the translated report caption. The report receives both the view object and its
        /// serialized XML; when the resource is empty the method returns and the report is left
        /// untouched.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef view = new AlfaViewDef();
            string resVal = SolutionCommonUtil.ReadResourceAsString("ITPlan.CustomReportHandlers.Resources.CustomPortfolioReport_View.xml");
            if (resVal == "")
                return;
            // Declared outside the try so the finally block can close the reader even when
            // creating it or reading from it throws.
            XmlTextReader reader = null;
            using (StringReader strReader = new StringReader(resVal))
            {
                try
                {
                    reader = new XmlTextReader(strReader);
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "AlfaView")
                                view.ReadXml(reader);
                        }
                    }
                }
                finally
                {
                    reader?.Close();
                }
            }

            view.CanCreateBookmark = true;
            view.OwnerTag = aReport;
            view.Name = "Report_View";
            view.Caption = Tr.TranslateMM(aReport.Caption);
            view.SaveContext = true;
            view.Type = AlfaViewDef.Types.GraphicView;
            view.DesignType = AlfaViewDef.DesignTypes.Undefined;
            view.Accessibility = AlfaAccessibility.Private;
            aReport.ViewDef = view;
            aReport.View = XmlSerializableUtils.WriteXml(view);
        }

        /// <summary>
        /// Reads the definition and derives the axis zones and column names. In quadrant layout the
        /// translated quadrant names are padded with empty strings to four, so three names give
        /// xZones [q0, q1] and yZones [q2, ""]. Otherwise each axis takes its translated segment
        /// names, or Low, Medium, High and Very High when the definition lists none.
        /// </summary>
        protected virtual void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            this.reportDef = new PortfolioReportDef();
            if (anObject != null && anObject.Control != null)
                this.reportDef.ReadXml(anObject.Control.XmlDef);

            if (this.reportDef.QuadrantLayout)
            {
                var quadrants = this.reportDef.Quadrants.Select(q => Tr.TranslateMM(q)).ToList();
                // Padding keeps the fixed indexes 0 to 3 below in range when fewer than four
                // quadrants are defined.
                while (quadrants.Count < 4)
                {
                    quadrants.Add("");
                }

                this.xZones.Add(quadrants[0]);
                this.xZones.Add(quadrants[1]);

                this.yZones.Add(quadrants[2]);
                this.yZones.Add(quadrants[3]);
            }
            else
            {
                this.xZones.Set(this.reportDef.XAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());
                if (this.xZones.Count == 0)
                {
                    // The replacement array is built by splitting one comma-joined string of the
                    // four translated default labels.
                    this.xZones = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');
                }

                this.yZones.Set(this.reportDef.YAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());
                if (this.yZones.Count == 0)
                {
                    this.yZones = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');
                }
            }

            // The P axis has no default labels, unlike X and Y.
            this.pZones.Set(this.reportDef.PAxis.SegNames.Select(s => Tr.TranslateMM(s)).ToArray());

            this.xValColumn = this.reportDef.XValColumn;
            if (this.xValColumn == "")
                this.xValColumn = "XVALUE";

            this.yValColumn = this.reportDef.YValColumn;
            if (this.yValColumn == "")
                this.yValColumn = "YVALUE";

            this.pValColumn = this.reportDef.PValColumn;
            if (this.pValColumn == "")
                this.pValColumn = "PVALUE";

            this.imageColumn = this.reportDef.ImageColumn;
            if (this.imageColumn == "")
                this.imageColumn = "IMAGE";

            this.tooltipColumn = this.reportDef.TooltipColumn;
            if (this.tooltipColumn == "")
                this.tooltipColumn = "TOOLTIP";

            this.initialized = true;
        }

        /// <summary>
        /// Returns the first BusinessGraphics presentation control in the view, or null when there
        /// is none; translation and query scanning both rely on it to find the definition XML.
        /// </summary>
        public static AlfaControlDef GetPortfolioControlDef(AlfaViewDef aViewDef)
        {
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "BusinessGraphics");
        }

        /// <summary>
        /// Entry point for drawing. Does nothing unless bExecute is set. The graphic is cleared
        /// first so that an early return or an exception leaves no stale chart, and any exception
        /// is stored in the object's ErrorState instead of being thrown on.
        /// </summary>
        [AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)]
        public virtual void OnGetReportData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                if (!bExecute)
                    return;

                anObject.GraphicObject = null;

                // The base reference comes from the view context, but a non-empty master reference
                // takes precedence, so a master-detail link decides which object the queries see.
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterRef = anObject.MasterReference;
                if (!masterRef.IsEmpty)
                {
                    baseRef = masterRef;
                }

                // Init runs after the base reference is known and before any query, because
                // GetData reads its queries from reportDef.
                if (!initialized)
                    Init(anObject, baseRef);

                // A report bound to a class through ApplyToClass needs a base object; without one
                // nothing is drawn.
                AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                if (report != null)
                {
                    if (!string.IsNullOrEmpty(report.ApplyToClass))
                    {
                        if (baseRef.IsEmpty)
                            return;
                    }
                }

                // No chart is built when the main queries yield nothing; the connection query runs
                // only when it has text, and its rows become trend lines.
                AlfaDataSet ds = GetData(anObject, baseRef, anObject.ContextReference);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                AlfaDataSet connectionsDs = null;
                if (!this.reportDef.ConnectionQuery.Query.IsEmptyOrNull())
                    connectionsDs = GetDataSet(anObject, this.reportDef.ConnectionQuery.Query, baseRef, anObject.ContextReference);

                // Selection settings are applied before filling, and the graphic is assigned to
                // the object before CreateLegend, which reads its items from there.
                AlfaPortfolioGraphics g = CreateGraphicObject(reportDef.ReportType);

                g.SelectionEnabled = true;
                g.SelectionOutlineColor = reportDef.SelectionOutlineColor;
                g.SelectionOutlineWidth = reportDef.SelectionOutlineWidth;

                FillPortfolio(g, ds, connectionsDs);

                anObject.GraphicObject = g;

                CreateLegend(anObject, ds);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Maps the report type to the graphic class: Standard gives the plain portfolio graphic,
        /// DesignedBackground the variant that carries background info, and any other value yields
        /// null.
        /// </summary>
        protected AlfaPortfolioGraphics CreateGraphicObject(PortfolioReportType aType)
        {
            switch (aType)
            {
                case PortfolioReportType.Standard:
                    return new AlfaPortfolioGraphics();
                case PortfolioReportType.DesignedBackground:
                    return new BackgroundPortfolioGraphics();
            }
            return null;
        }

        /// <summary>
        /// Makes two passes over the rows. The first collects the first non-empty caption and
        /// segment text per configured column; the second turns each row with usable X and Y into
        /// an item, styles it and widens the running axis ranges. Afterwards it fixes the axis
        /// bounds, copies captions and zones to the graphic, resolves by-reference icons in one
        /// batch and builds connection trend lines keyed by item reference.
        /// </summary>
        public virtual void FillPortfolio(AlfaPortfolioGraphics aGraphicObject, AlfaDataSet ds, AlfaDataSet connectionsDs)
        {
            // Non-null only when this instance is the DataWorkbench subclass, which changes the
            // tooltip format and P value text and hides fully transparent items.
            DataWorkbenchCustomPortfolioReport dwbcpReport = this as DataWorkbenchCustomPortfolioReport;

            var shapeSourceDef = this.reportDef.ShapeSourceDef;
            var itemLabelsDef = this.reportDef.LabelDef;

            // Icons named in a query column are cached per name; icons taken from the objects
            // themselves are fetched after the loop in one call, so items are gathered per
            // reference until then.
            var itemIconsByName = shapeSourceDef.ItemShapeType == PortfolioItemShapeType.Icon && shapeSourceDef.ItemIconSource == PortfolioItemIconSource.Query ? new Dictionary<string, DSIconInfo>() : null;
            var getItemIconByReference = shapeSourceDef.ItemShapeType == PortfolioItemShapeType.Icon && shapeSourceDef.ItemIconSource == PortfolioItemIconSource.Object;
            var itemsByItemReference = getItemIconByReference ? new Dictionary<AlfaReference, List<AlfaPortfolioItem>>() : null;

            // Holds the first item per row reference; the connection add-on uses it to join
            // connection rows to their end points.
            var itemsByReference = new Dictionary<AlfaReference, AlfaPortfolioItem>();

            // minY and maxY collect the X range, minK and maxK the Y range; starting at the
            // opposite extremes lets the first item set both bounds.
            double minK = double.MaxValue;
            double minY = double.MaxValue;
            double maxK = double.MinValue;
            double maxY = double.MinValue;

            // Icon items take no P value, so P is read only for other shape types and only when
            // its column exists.
            bool hasPValue = shapeSourceDef.ItemShapeType != PortfolioItemShapeType.Icon && ds.Columns.Contains(this.pValColumn);
            bool hasTooltip = ds.Columns.Contains(this.tooltipColumn);
            bool hasShapeName = shapeSourceDef.ItemShapeType == PortfolioItemShapeType.GeometricShape
                                && shapeSourceDef.ItemShapeSource == PortfolioItemShapeSource.Query
                                && ds.Columns.Contains(shapeSourceDef.ItemShapeNameColumn);
            bool hasIconName = shapeSourceDef.ItemShapeType == PortfolioItemShapeType.Icon
                                && shapeSourceDef.ItemIconSource == PortfolioItemIconSource.Query
                                && ds.Columns.Contains(shapeSourceDef.ItemIconNameColumn);

            // A GetColIndex result of -1 marks a column the data lacks; every optional feature
            // below is guarded by that check.
            int iColorCol = ds.GetColIndex(this.reportDef.ColorColumn);
            int iTransparencyCol = ds.GetColIndex(this.reportDef.TransparencyColumn);
            int iBoundarywidthCol = ds.GetColIndex(this.reportDef.BoundarywidthColumn);
            int iViewCol = ds.GetColIndex(this.reportDef.ViewColumn);
            int iXCaptionCol = ds.GetColIndex(this.reportDef.XCaptionColumn);
            int iYCaptionCol = ds.GetColIndex(this.reportDef.YCaptionColumn);
            int iPCaptionCol = ds.GetColIndex(this.reportDef.PCaptionColumn);
            int iPSemValCol = ds.GetColIndex(this.reportDef.PSemValColumn);
            int iXAxisSegCol = ds.GetColIndex(this.reportDef.XAxisSegColumn);
            int iYAxisSegCol = ds.GetColIndex(this.reportDef.YAxisSegColumn);
            int iPAxisSegCol = ds.GetColIndex(this.reportDef.PAxisSegColumn);
            int iPortfolioCaptionCol = ds.GetColIndex(this.reportDef.PortfolioCaptionColumn);
            int iShapeNameColumn = ds.GetColIndex(shapeSourceDef.ItemShapeNameColumn);
            int iIconNameColumn = ds.GetColIndex(shapeSourceDef.ItemIconNameColumn);
            int iLegendGroupCol = ds.GetColIndex(this.reportDef.LegendGroupColumn);
            int iLegendTextCol = ds.GetColIndex(this.reportDef.LegendTextColumn);

            // The label helper is initialized with the dataset once and then applied to each item
            // in the second pass.
            var labelHelper = new PortfolioReportItemLabelingHelper();
            labelHelper.Init(ds, reportDef.LabelDef);

            string xCaptionVal = "";
            string yCaptionVal = "";
            string pCaptionVal = "";
            string xSegVal = "";
            string ySegVal = "";
            string pSegVal = "";
            string portfolioCaptionVal = string.Empty;

            // First pass: each caption or segment variable keeps the first non-empty value found
            // in its column across all rows, so a single row can supply it for the whole chart.
            for (int i = 0; i < ds.Count; i++)
            {
                if (iXCaptionCol != -1 && xCaptionVal == "")
                    xCaptionVal = ds[i].GetString(iXCaptionCol, true);
                if (iYCaptionCol != -1 && yCaptionVal == "")
                    yCaptionVal = ds[i].GetString(iYCaptionCol, true);
                if (iPCaptionCol != -1 && pCaptionVal == "")
                    pCaptionVal = ds[i].GetString(iPCaptionCol, true);
                if (iXAxisSegCol != -1 && xSegVal == "")
                    xSegVal = ds[i].GetString(iXAxisSegCol, true);
                if (iYAxisSegCol != -1 && ySegVal == "")
                    ySegVal = ds[i].GetString(iYAxisSegCol, true);
                if (iPAxisSegCol != -1 && pSegVal == "")
                    pSegVal = ds[i].GetString(iPAxisSegCol, true);

                if (iPortfolioCaptionCol >= 0 && portfolioCaptionVal.IsEmptyOrNull())
                    portfolioCaptionVal = ds[i].GetString(iPortfolioCaptionCol, true);
            }
            // Captions missing from the data fall back to the translated captions of the
            // definition.
            if (xCaptionVal == "")
                xCaptionVal = Tr.TranslateMM(this.reportDef.XAxis.Caption);
            if (yCaptionVal == "")
                yCaptionVal = Tr.TranslateMM(this.reportDef.YAxis.Caption);
            if (pCaptionVal == "")
                pCaptionVal = Tr.TranslateMM(this.reportDef.PAxis.Caption);

            // Segment text from the data overrides the zones Init built. In quadrant layout only
            // the X segment column is used: its text is split, padded to four and divided into the
            // first two quadrants for X and the last two for Y.
            if (this.reportDef.QuadrantLayout)
            {
                if (xSegVal != "")
                {
                    var quadrants = new AlfaStrArray();
                    quadrants.SetFromText(xSegVal);
                    this.xZones.Clear();
                    this.yZones.Clear();
                    while (quadrants.Count < 4)
                    {
                        quadrants.Add("");
                    }

                    this.xZones.Add(quadrants[0]);
                    this.xZones.Add(quadrants[1]);

                    this.yZones.Add(quadrants[2]);
                    this.yZones.Add(quadrants[3]);
                }
            }
            else
            {
                if (xSegVal != "")
                {
                    this.xZones.SetFromText(xSegVal);
                }
                if (ySegVal != "")
                {
                    this.yZones.SetFromText(ySegVal);
                }
            }
            // P segment text replaces pZones in either layout.
            if (pSegVal != "")
            {
                this.pZones.SetFromText(pSegVal);
            }

            // Second pass: builds one item per row that has both an X and a Y value.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference r = ds[i].Reference;
                string graph = ds.GetString(i, this.imageColumn);
                string tooltip = "";
                if (hasTooltip)
                    tooltip = ds.GetString(i, this.tooltipColumn);

                double curX = ds.GetReal(i, this.xValColumn);
                double curY = ds.GetReal(i, this.yValColumn);
                // double.MinValue marks a missing value, both for P here and in the X and Y test
                // below.
                double curP = double.MinValue;
                if (hasPValue)
                    curP = ds.GetReal(i, this.pValColumn);

                if (curX != double.MinValue && curY != double.MinValue)
                {
                    AlfaPortfolioItem item = new AlfaPortfolioItem(curX, curY, curP, graph, r);
                    // The tooltip falls back to the image text when the tooltip column is absent
                    // or empty.
                    if (tooltip == "")
                        tooltip = graph;
                    // Appends the P value: two decimals by default, replaced by the DataWorkbench
                    // decoding when present and by the semantic value column when that exists,
                    // with the P caption prefixed. Example in this class: image "Server", caption
                    // "Cost", P 3.456 gives "Server (Cost = 3.46)"; the DataWorkbench subclass
                    // appends ", " and its text instead of parentheses.
                    if (reportDef.AddPowerToTooltip && curP != double.MinValue)
                    {
                        string pStr = curP.ToString("F2");
                        if (dwbcpReport != null)
                            pStr = dwbcpReport.GetDecodedVal(curP);
                        if (iPSemValCol != -1)
                            pStr = ds[i].GetString(iPSemValCol, true);
                        if (pCaptionVal != "")
                            pStr = pCaptionVal + " = " + pStr;
                        if (dwbcpReport == null)
                            tooltip += " (" + pStr + ")";
                        else
                            tooltip += ", " + pStr;
                    }
                    item.ToolTip = tooltip;

                    // Geometric shapes come from the query column when it exists, where an
                    // unparsable name leaves the item's shape unset, otherwise from the fixed
                    // shape when the definition is the source; icons come from the name cache or
                    // the deferred by-reference batch; any other type draws a rectangle.
                    switch (shapeSourceDef.ItemShapeType)
                    {
                        case PortfolioItemShapeType.GeometricShape:
                            {
                                item.ShapeSource = AlfaPortfolioItem.ItemShapeSource.Enumeration;

                                if (hasShapeName)
                                {
                                    if (!Enum.TryParse(ds[i].GetString(iShapeNameColumn, true), out AlfaMilestoneShape itemShape))
                                        break;

                                    item.Shape = itemShape;
                                    break;
                                }

                                if (shapeSourceDef.ItemShapeSource == PortfolioItemShapeSource.ReportDefinition)
                                {
                                    item.Shape = shapeSourceDef.FixedItemShape;
                                    break;
                                }

                                break;
                            }
                        case PortfolioItemShapeType.Icon:
                            {
                                item.ShapeSource = AlfaPortfolioItem.ItemShapeSource.Icon;

                                if (hasIconName)
                                {
                                    string iconName = ds[i].GetString(iIconNameColumn, true);
                                    if (!iconName.IsEmptyOrNull())
                                    {
                                        // Looks the icon up once per distinct name and stores it,
                                        // so repeated names reuse the first result.
                                        DSIconInfo ii = itemIconsByName.ContainsKey(iconName) ? itemIconsByName[iconName] : (itemIconsByName[iconName] = this.Cntx.ModelSource.GetIconInfoByIconName(iconName, AlfaIconType.Small));
                                        item.ItemIcon = ii;
                                    }
                                }
                                else if (getItemIconByReference)
                                {
                                    // Items are grouped by reference so the batch lookup after the
                                    // loop can assign one icon to every item of that object.
                                    var lst = itemsByItemReference.ContainsKey(r) ? itemsByItemReference[r] : (itemsByItemReference[r] = new List<AlfaPortfolioItem>());
                                    lst.Add(item);
                                }

                                break;
                            }
                        default:
                            item.Shape = AlfaMilestoneShape.Rectangle;
                            break;
                    }

                    item.LabelHeight = itemLabelsDef.LabelHeight;

                    // In the DataWorkbench subclass a row whose transparency parses to 1.0 is not
                    // added to the graphic and loses its tooltip, yet it still counts for axis
                    // ranges, icon lookup and connections below; a parse error is swallowed and
                    // the item is kept.
                    bool add = true;
                    if (dwbcpReport != null && iTransparencyCol != -1)
                    {
                        try
                        {
                            if (AlfaPortfolioItem.ToTransparency(ds[i].GetString(iTransparencyCol, true)) == 1.0)
                            {
                                item.ToolTip = "";
                                add = false;
                            }
                        }
                        catch { }
                    }

                    if (add)
                        aGraphicObject.PortfolioData.Add(item);
                    // A color column wins; otherwise theme colors are handed out in row order
                    // until the list runs out. An unparsable HTML color is ignored.
                    if (iColorCol != -1)
                    {
                        try
                        {
                            item.Color = ColorTranslator.FromHtml(ds[i].GetString(iColorCol, true));
                        }
                        catch { }
                    }
                    else if (themeColors != null && themeColors.Count > 0)
                    {
                        if (themeColorsCounter < themeColors.Count)
                        {
                            item.Color = ColorTranslator.FromHtml(UIGraphicalThemes.SetColor("", themeColors, this.themeColorsCounter++));
                        }
                    }
                    // Each optional styling column is applied in its own try so that one bad value
                    // leaves only that property at its default.
                    if (iTransparencyCol != -1)
                    {
                        try
                        {
                            item.Transparency = AlfaPortfolioItem.ToTransparency(ds[i].GetString(iTransparencyCol, true));
                        }
                        catch { }
                    }
                    if (iBoundarywidthCol != -1)
                    {
                        try
                        {
                            item.Boundarywidth = Convert.ToDouble(ds[i].GetString(iBoundarywidthCol, true));
                        }
                        catch { }
                    }
                    if (iLegendTextCol != -1)
                    {
                        try
                        {
                            item.LegendText = ds[i].GetString(iLegendTextCol, true);
                        }
                        catch { }
                    }
                    if (iLegendGroupCol != -1)
                    {
                        try
                        {
                            item.LegendGroup = ds[i].GetString(iLegendGroupCol, true);
                        }
                        catch { }
                    }

                    labelHelper.Fill(ds[i], item);

                    if (iViewCol != -1)
                        item.View = ds[i].GetString(iViewCol, true);

                    // With duplicate references the first item stays the target for connection
                    // lookups.
                    if (!itemsByReference.ContainsKey(r))
                        itemsByReference.Add(r, item);

                    minK = Math.Min(minK, curY);
                    minY = Math.Min(minY, curX);
                    maxK = Math.Max(maxK, curY);
                    maxY = Math.Max(maxY, curX);
                }
            }

            // Bounds set in the definition override the data range; double.MinValue there means
            // unset.
            if (this.reportDef.XAxis.MinValue != double.MinValue)
                minY = this.reportDef.XAxis.MinValue;
            if (this.reportDef.XAxis.MaxValue != double.MinValue)
                maxY = this.reportDef.XAxis.MaxValue;

            // A zero-width range is widened, so with every item at X = 5 the axis runs from 5 to
            // 5.1. A reversed range is swapped; with no items the bounds keep their start values
            // and the axis spans double.MinValue to double.MaxValue.
            if (maxY == minY)
                maxY = minY + 0.1;

            if (maxY > minY)
            {
                aGraphicObject.MinX = minY;
                aGraphicObject.MaxX = maxY;
            }
            else
            {
                aGraphicObject.MinX = maxY;
                aGraphicObject.MaxX = minY;
            }

            if (this.reportDef.YAxis.MinValue != double.MinValue)
                minK = this.reportDef.YAxis.MinValue;
            if (this.reportDef.YAxis.MaxValue != double.MinValue)
                maxK = this.reportDef.YAxis.MaxValue;

            // The Y axis follows the same override, widening and swapping rules using minK and
            // maxK.
            if (maxK == minK)
                maxK = minK + 0.1;
            if (maxK > minK)
            {
                aGraphicObject.MinY = minK;
                aGraphicObject.MaxY = maxK;
            }
            else
            {
                aGraphicObject.MinY = maxK;
                aGraphicObject.MaxY = minK;
            }

            aGraphicObject.Width = this.reportDef.Width;
            aGraphicObject.Height = this.reportDef.Height;
            aGraphicObject.QuadrantLayout = this.reportDef.QuadrantLayout;
            aGraphicObject.XAxisName = xCaptionVal;
            aGraphicObject.XZones = xZones;
            aGraphicObject.YAxisName = yCaptionVal;
            aGraphicObject.YZones = yZones;
            aGraphicObject.PowerAxisName = pCaptionVal;
            aGraphicObject.BubbleSizeLegendText = pZones;
            aGraphicObject.Header = Tr.TranslateMM(portfolioCaptionVal);

            // Only the background variant carries background info, copied from the definition.
            if (aGraphicObject is BackgroundPortfolioGraphics)
            {
                aGraphicObject.DefaultBackColor = reportDef.DefaultBackColor;
                (aGraphicObject as BackgroundPortfolioGraphics).BackInfo.CopyFrom(reportDef.BackInfo);
            }

            // Resolves icons for all collected references in one model call and assigns each
            // result to every item of that reference.
            if (itemsByItemReference != null && itemsByItemReference.Any())
            {
                foreach (var pair in this.Cntx.ModelSource.GetInstanceIconsInfo(itemsByItemReference.Keys, AlfaIconType.Small))
                {
                    foreach (var item in itemsByItemReference[pair.Key])
                    {
                        item.ShapeSource = AlfaPortfolioItem.ItemShapeSource.Icon;
                        item.ItemIcon = pair.Value;
                    }
                }
            }

            // Trend lines are built only when connection rows exist and the add-on returns a
            // context; rows for which it returns null are dropped.
            if (!AlfaDataSet.IsNullOrEmpty(connectionsDs))
            {
                var connectorsDef = this.reportDef.ConnectorsDef;
                var connectionsAlgorithm = PortfolioReportConnectionsAddOn.CreateContext(connectionsDs, connectorsDef, itemsByReference);
                if (connectionsAlgorithm != null)
                {
                    aGraphicObject.TrendLines = connectionsDs.Rows.Enumerate().Select(r => connectionsAlgorithm.CreateTrendLine(r)).Where(r => r != null).ToArray();
                }
            }
        }

        /// <summary>
        /// Runs each query of the definition and appends later results to the first dataset. A null
        /// result while nothing is collected yet leaves the base empty, so the first non-null
        /// result becomes the base; with no queries the result is null.
        /// </summary>
        protected AlfaDataSet GetData(AlfaPresentationObject anObject, AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            AlfaDataSet ds = null;
            for (int i = 0; i < reportDef.Queries.Count; i++)
            {
                ReportQueryDef qd = (ReportQueryDef)reportDef.Queries[i];
                AlfaDataSet d = GetDataSet(anObject, qd.Query, anArtefactRef, aContextRef);
                if (ds == null)
                {
                    ds = d;
                    continue;
                }
                ds.AddDataSet(d, true);
            }
            return ds;
        }

        /// <summary>
        /// Runs one query text. Leading whitespace is trimmed and an empty text returns null. With
        /// a presentation object the executor runs it against that object with the base and context
        /// references and adds row stereotypes when the query needs them; without one the
        /// references are substituted into the SQL first. The result then loses its LevelIDNum
        /// columns.
        /// </summary>
        protected AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string q, AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            string qry = q.TrimStart('\r', '\n', '\t', ' ');
            if (qry == "")
                return null;
            CustomReportExecutor re = new CustomReportExecutor(this.Cntx.ModelSource, AlfaDbRestrictedUserType.Undefined, GetReport(anObject));

            // The executor follows the model's wildcard search setting.
            re.AutoWildCard = this.Cntx.ModelSource.SearchManager.AutoWildCard;
            AlfaDataSet ds = null;
            if (anObject != null)
            {
                ds = re.ExecuteQuery(anObject, qry, "", anArtefactRef, aContextRef);

                if (CommonUtil.RequireRowStereotypes(qry))
                {
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
                }
            }
            else
            {
                qry = AlfaSql.GetParametrizedSql(this.Cntx.ModelSource, qry, anArtefactRef, aContextRef);
                ds = re.GetDataSetByBriritorQuery(qry);
            }
            NormalizeDataSet(ds);
            return ds;
        }

        /// <summary>
        /// Removes each column whose name contains LevelIDNum, walking from the last index down so
        /// a removal does not shift columns still to be visited.
        /// </summary>
        private void NormalizeDataSet(AlfaDataSet ds)
        {
            for (int i = ds.Columns.Count - 1; i >= 0; i--)
            {
                if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
                {
                    ds.RemoveColumn(ds.Columns[i]);
                }
            }
        }


        /// <summary>
        /// Collects texts for translation from the report's portfolio definition: non-empty axis
        /// captions, then quadrant and segment names, then strings found in the connection query
        /// and each report query. Returns an empty array when the report has no view or no
        /// portfolio definition.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray sa = new AlfaStrArray();

            AlfaViewDef view = aReport.ViewDef;
            if (view == null)
                return sa;

            AlfaControlDef def = GetPortfolioControlDef(view);
            if (String.IsNullOrEmpty(def?.XmlDef))
                return sa;

            PortfolioReportDef rd = new PortfolioReportDef();
            rd.ReadXml(def.XmlDef);

            // Axis captions
            rd.XAxis.Caption
                .ToEnumerable()
                .Concat(rd.YAxis.Caption.ToEnumerable())
                .Concat(rd.PAxis.Caption.ToEnumerable())
                .Where(c => c.HasContent())
                .ToList().ForEach(s => sa.Add(s));

            // Axis segment names
            rd.Quadrants
                .Concat(rd.XAxis.SegNames)
                .Concat(rd.YAxis.SegNames)
                .Concat(rd.PAxis.SegNames)
                .Where(c => c.HasContent())
                .ToList().ForEach(s => sa.Add(s));

            // extract from query
            try
            {
                // The connection query is scanned first; an exception stops the scan, is logged,
                // and the strings found so far are still returned.
                AlfaTranslationScanner.ScanReportQuery(rd.ConnectionQuery.Query.Trim(), sa, Cntx.ModelSource);
                for (int i = 0; i < rd.Queries.Count; i++)
                {
                    AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)rd.Queries[i]).Query.Trim(), sa, Cntx.ModelSource);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
            return sa;

        }

        /// <summary>
        /// Registers the connection query and each report query with the query info object, labeled
        /// with the definition name. Owners that are not reports, and reports without a portfolio
        /// definition, are ignored; an error stops registration and is logged.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            if (!(aQueryInfoObj.Owner is AlfaReport alfaObject))
            {
                return;
            }
            var view = alfaObject.ViewDef;
            if (view == null)
                return;

            AlfaControlDef def = GetPortfolioControlDef(view);
            if (String.IsNullOrEmpty(def?.XmlDef))
                return;

            PortfolioReportDef rd = new PortfolioReportDef();
            rd.ReadXml(def.XmlDef);

            try
            {
                aQueryInfoObj.AddQuery(rd.ConnectionQuery, string.Format(SolTr.Translate("'{0}' Connection Query"), rd.Name));

                foreach (IReportQuery query in rd.Queries.OfType<IReportQuery>())
                {
                    aQueryInfoObj.AddQuery(query, string.Format(SolTr.Translate("'{0}' Query"), rd.Name));
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
            }
        }

        /// <summary>
        /// Builds the custom legend only when the graphic has items, choosing shape or icon entries
        /// by item shape type. A legend left without groups is removed; otherwise the standard
        /// legend is switched off.
        /// </summary>
        protected void CreateLegend(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
        {
            if (this.HasLegendData(anObject))
            {
                switch (this.reportDef.ShapeSourceDef.ItemShapeType)
                {
                    case PortfolioItemShapeType.FixedShape:
                    case PortfolioItemShapeType.GeometricShape:
                        CreateLegendForShapes(anObject, ds);
                        break;

                    case PortfolioItemShapeType.Icon:
                        CreateLegendForIcons(anObject, ds);
                        break;
                }
            }

            if (anObject.Legend != null && anObject.Legend.Groups.Count == 0)
            {
                anObject.Legend = null;
                return;
            }

            // we don't want the standard legend. post process it just in case
            anObject.DisableStandardLegend();
        }

        /// <summary>
        /// Appends a text and graph pair to a legend group unless the same pair is already there,
        /// found by a linear scan.
        /// </summary>
        private void AddGroupItem(List<Tuple<string, string>> group, string text, string color)
        {
            var itemAlreadyExists = false;
            for (int i = 0; i < group.Count; i++)
            {
                var item = group[i];
                if (item.Item1 == text && item.Item2 == color)
                {
                    itemAlreadyExists = true;
                    break;
                }
            }

            if (!itemAlreadyExists)
            {
                var tup = new Tuple<string, string>(text, color);
                group.Add(tup);
            }
        }

        /// <summary>
        /// Builds legend entries from the dataset rows, one per distinct text and graph pair within
        /// each group, and only when a legend text column exists. Each graph is encoded as "color"
        /// or "color:shape", for example "#FF0000:Circle", and decoded again when the groups become
        /// legend shapes.
        /// </summary>
        private void CreateLegendForShapes(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
        {
            AlfaPOLegend legend = anObject.CreateLegend();

            Dictionary<string, List<Tuple<string, string>>> groups = new Dictionary<string, List<Tuple<string, string>>>();
            string grName = "";

            int iLegendGroupCol = ds.GetColIndex(this.reportDef.LegendGroupColumn);
            int iLegendTextCol = ds.GetColIndex(this.reportDef.LegendTextColumn);
            int iColorCol = ds.GetColIndex(this.reportDef.ColorColumn);
            int iShapeNameColumn = ds.GetColIndex(this.reportDef.ShapeSourceDef.ItemShapeNameColumn);

            ObjectColorMap colorMap = null;
            // Without a color column, colors come from the graphic's object color map, loaded once
            // for the distinct row references.
            if (iColorCol < 0)
            {
                AlfaRefArray objRefs = ds.GetRowsReferences();
                objRefs = new AlfaRefArray(new List<AlfaReference>(new List<AlfaReference>(objRefs).Distinct()));
                colorMap = ((AlfaSvgBusinessGraphic)anObject.GraphicObject).GetColorMap();
                colorMap.LoadColors(objRefs);
            }

            if (iLegendTextCol >= 0)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaDataSetRow row = ds[i];

                    // Without a group column every entry lands in the group whose name is the
                    // empty string.
                    if (iLegendGroupCol >= 0)
                        grName = row.GetString(iLegendGroupCol, true);

                    string grText = row.GetString(iLegendTextCol, true);
                    string grGraph = "";
                    if (colorMap != null)
                    {
                        grGraph = ColorTranslator.ToHtml(colorMap.GetObjectColor(row.Reference));
                    }
                    else
                    {
                        grGraph = row.GetString(iColorCol, true);
                    }
                    if (iShapeNameColumn >= 0)
                    {
                        string shapeName = row.GetString(iShapeNameColumn, true);
                        grGraph = grGraph + ":" + shapeName;
                    }

                    AddToGroups(groups, grName, grText, grGraph);
                }
            }

            foreach (string groupName in groups.Keys)
            {
                List<Tuple<string, string>> groupInfo = groups[groupName];

                AlfaPOLegendGroup group = legend.CreateGroup(groupName);

                for (int i = 0; i < groupInfo.Count; i++)
                {
                    var grInfoItem = groupInfo[i];

                    var colorAndIcon = grInfoItem.Item2.Split(':');

                    // The fixed shape from the definition is the default; when a shape part is
                    // present but does not parse, TryParse sets shape to the enum's default value.
                    AlfaMilestoneShape shape = reportDef.ShapeSourceDef.FixedItemShape;
                    if (colorAndIcon.Length > 1)
                    {
                        Enum.TryParse(colorAndIcon[1], out shape);
                    }

                    // The color part is read as an HTML color, as written by
                    // ColorTranslator.ToHtml or taken from the color column.
                    group.CreateShape(shape, grInfoItem.Item1, ColorTranslator.FromHtml(colorAndIcon[0]));
                }
            }

        }
        /// <summary>
        /// Builds icon entries from the graphic's items rather than from all rows, so rows that
        /// produced no added item contribute nothing; each item is matched to the first row with
        /// its reference, and items without an icon are skipped. The graph is encoded as
        /// "picName:picType".
        /// </summary>
        private void CreateLegendForIcons(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
        {
            if (anObject.GraphicObject != null)
            {
                AlfaPOLegend legend = anObject.CreateLegend();

                Dictionary<string, List<Tuple<string, string>>> groups = new Dictionary<string, List<Tuple<string, string>>>();

                AlfaPortfolioGraphics pg = anObject.GraphicObject as AlfaPortfolioGraphics;

                string grName = "";

                int iLegendGroupCol = ds.GetColIndex(this.reportDef.LegendGroupColumn);
                int iLegendTextCol = ds.GetColIndex(this.reportDef.LegendTextColumn);

                if (iLegendTextCol >= 0)
                {
                    for (int i = 0; i < pg.PortfolioData.Count; i++)
                    {
                        AlfaPortfolioItem item = pg.PortfolioData[i];
                        AlfaDataSetRow row = ds.FindRowsByReference(item.Reference).FirstOrDefault();
                        if (row != null)
                        {
                            if (item.ItemIcon == null)
                                continue;

                            if (iLegendGroupCol >= 0)
                                grName = row.GetString(iLegendGroupCol, true);

                            string grText = row.GetString(iLegendTextCol, true);
                            string grGraph = item.ItemIcon.picName + ":" + item.ItemIcon.picType.ToString();

                            AddToGroups(groups, grName, grText, grGraph);
                        }
                    }
                }

                foreach (string groupName in groups.Keys)
                {
                    List<Tuple<string, string>> groupInfo = groups[groupName];

                    AlfaPOLegendGroup group = legend.CreateGroup(groupName);

                    for (int i = 0; i < groupInfo.Count; i++)
                    {
                        Tuple<string, string> grInfoItem = groupInfo[i];

                        var iconNameAndType = grInfoItem.Item2.Split(':');

                        AlfaIconType iconType = AlfaIconType.Small;
                        // A type that fails to parse gives the enum's default value, not the Small
                        // preset.
                        Enum.TryParse(iconNameAndType[1], out iconType);
                        group.CreateIcon(iconNameAndType[0], iconType, grInfoItem.Item1);
                    }
                }
            }

        }

        /// <summary>
        /// Entries with empty text or graph are dropped; a group's list is created on first use.
        /// </summary>
        private void AddToGroups(Dictionary<string, List<Tuple<string, string>>> groups, string grName, string grText, string grGraph)
        {
            if (!string.IsNullOrEmpty(grText) && !string.IsNullOrEmpty(grGraph))
            {
                List<Tuple<string, string>> grInfo = null;
                if (groups.ContainsKey(grName))
                {
                    grInfo = groups[grName];
                }
                else
                {
                    grInfo = new List<Tuple<string, string>>();
                    groups.Add(grName, grInfo);
                }

                AddGroupItem(grInfo, grText, grGraph);
            }
        }

        /// <summary>
        /// True only when a graphic exists and holds at least one item; a null graphic makes the
        /// comparison false.
        /// </summary>
        protected bool HasLegendData(AlfaPresentationBusinessGraphics anObject)
        {
            return ((AlfaPortfolioGraphics)anObject.GraphicObject)?.PortfolioData.Count > 0;
        }
    }
}
