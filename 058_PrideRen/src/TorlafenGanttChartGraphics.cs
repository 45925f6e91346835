/*
 * Builds the data model for a client-side Gantt chart from a Gantt diagram and an optional data
 * set, and writes icon images as PNG files so that rows and icon lines can show them. The public
 * model builder stores the diagram and snaps its begin and end to the diagram's time unit, start
 * first. It then turns each diagram row into a JSON task with bars, lines and milestones, and adds
 * one cell per data-set end column. Last, it maps connections to dependencies and assembles the
 * columns, toolbar and options. The layout dates and endColumns are instance state that each build
 * overwrites. Smaller helpers turn icon lookups into path and size strings, write icon bitmaps to
 * disk and apply saved column widths and sort orders.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using MibeNor.Model.Response.AlfaControlModels.Chart;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Linq;
using System.Drawing.Imaging;
using System.Globalization;

namespace PrideRen
{
    /// <summary>
    /// Turns a TorlafenGanttDiagram and its data set into the PlainChartModel read by the
    /// client-side Gantt chart, and writes icon images as PNG files into the small-icons folder.
    /// </summary>
    public class AlfaGanttChartGraphics : AlfaPresentationObject
    {
        /// <summary>
        /// The diagram being rendered, set by the model builder or by the GanttDiagram setter; the
        /// layout date methods return early when it is null.
        /// </summary>
        AlfaGanttDiagram diagram;
        private AlfaCore.AlfaDataSet dataSet;
        /// <summary>
        /// Model source taken from the view in the constructor; used only for the batched row icon
        /// lookup in the model builder.
        /// </summary>
        AlfaCore.AlfaModelSource _anMs;
        /// <summary>
        /// Data-set columns whose values become the titleExp cells of each task; refilled from the
        /// data set on each build that has a data set and at least one diagram row.
        /// </summary>
        private AlfaDataSetColInfoArray endColumns = new AlfaDataSetColInfoArray();
        /// <summary>
        /// Snapped start of the time axis. SetLayoutStartDate writes it, and it is read by
        /// SetLayoutEndDate for the 40-year cap and by the model's LayoutStartDate field.
        /// </summary>
        private AlfaGanttDateTime layoutStartDate = new AlfaGanttDateTime();
        /// <summary>
        /// Snapped end of the time axis, written by SetLayoutEndDate; most time-unit cases store
        /// the last tick before the next period boundary.
        /// </summary>
        private AlfaGanttDateTime layoutEndDate = new AlfaGanttDateTime();
        /// <summary>
        /// Source of the GUI scheme and the view caption; every read goes through null checks, so a
        /// null value leaves the scheme at the current one and the export file name null.
        /// </summary>
        protected AlfaPresentationObject presObject;
        IUrlHelper _urlHelper;
        /// <summary>
        /// Resolves the virtual path of the navigation arrow icon that is added to rows carrying a
        /// real reference.
        /// </summary>
        private readonly IRuntimePathManager _runtimePathManager;

        /// <summary>
        /// Keeps the view's model source for icon lookups, plus the URL helper and the path
        /// manager. No diagram or data set is set here, so GanttDiagram or the model builder must
        /// supply one before the layout code does anything.
        /// </summary>
        public AlfaGanttChartGraphics(AlfaView aView, AlfaControl aControl, IUrlHelper urlHelper, IRuntimePathManager pathManager)
            : base(aView, aControl)
        {
            _anMs = aView.ModelSource;
            this._urlHelper = urlHelper;
            this._runtimePathManager = pathManager;
        }
        /// <summary>
        /// Style of the attached diagram, or DetailedGantt when no diagram has been set yet.
        /// </summary>
        public AlfaGanttStyle GanttStyle
        {
            get
            {
                if (this.diagram != null)
                {
                    return diagram.GanttStyle;
                }
                return AlfaGanttStyle.DetailedGantt;
            }
        }

        public AlfaGanttDiagram GanttDiagram
        {
            get
            {
                return diagram;
            }
            set
            {
                diagram = value;
            }
        }

        public AlfaDataSet DataSet
        {
            get
            {
                return dataSet;
            }
            set
            {
                dataSet = value;
            }
        }
        /// <summary>
        /// Scheme of the presentation object's model source when both exist, otherwise the current
        /// scheme.
        /// </summary>
        public AlfaGuiScheme GuiScheme
        {
            get
            {
                AlfaGuiScheme gs = AlfaGuiScheme.CurrentScheme;
                if (this.presObject != null && this.presObject.ModelSource != null)
                {
                    gs = this.presObject.ModelSource.GuiScheme;
                }
                return gs;
            }
        }


        /// <summary>
        /// Moves the diagram begin back to a boundary of the diagram's time unit, so the axis
        /// starts on a whole period. It does nothing without a diagram, and it must run before
        /// SetLayoutEndDate, which reads its result.
        /// </summary>
        private void SetLayoutStartDate(DateTime aStart)
        {

            if (this.diagram == null) return;
            DateTime layoutStart = (DateTime)aStart;

            switch (diagram.TimeUnit)
            {
                case AlfaGanttTimeUnit.Year:
                    //set DateBegin to the first day of the whole year
                    this.layoutStartDate = new AlfaGanttDateTime(layoutStart.Year, 1, 1);
                    break;

                case AlfaGanttTimeUnit.Quarter:
                    // Starts from the first of the begin month. Months after July are first set to
                    // July, then the loop steps back to a quarter's first month (1, 4, 7 or 10). A
                    // begin in May gives May 1, then April 1.
                    AlfaGanttDateTime layout = new AlfaGanttDateTime(layoutStart.Year, layoutStart.Month, 1);

                    if (layout.Month > 7)
                        layout = new AlfaGanttDateTime(layoutStart.Year, 7, 1);

                    while ((layout.Month - 1) % 3 != 0)
                        layout = layout.AddMonths(-1);
                    this.layoutStartDate = layout;
                    break;

                case AlfaGanttTimeUnit.Month:

                    int i = layoutStart.Month;
                    if (i > 11)
                        i = 11;
                    this.layoutStartDate = new AlfaGanttDateTime(layoutStart.Year, i, 1);
                    break;
                case AlfaGanttTimeUnit.Week:
                    //DateBegin must be monday, for weeks
                    AlfaGanttDateTime tmpDate = new AlfaGanttDateTime(layoutStart.Year, layoutStart.Month, layoutStart.Day);
                    while (tmpDate.DayOfWeek != DayOfWeek.Monday)
                        tmpDate = tmpDate.AddDays(-1);
                    // When that Monday falls in the previous year, the start moves two more weeks
                    // back, so the axis starts less than three weeks before the begin.
                    if (tmpDate.Year != layoutStart.Year)
                    {
                        tmpDate = tmpDate.AddWeeks(-2);
                    }
                    this.layoutStartDate = tmpDate;
                    break;
                case AlfaGanttTimeUnit.Day:

                    // Keeps the begin day unless it is the last day of its month, which is when
                    // the next day falls in another month. Then the start is one day earlier, so a
                    // begin on the 31st of a 31-day month starts the axis on the 30th.
                    layout = new AlfaGanttDateTime(layoutStart.Year, layoutStart.Month, layoutStart.Day);
                    AlfaGanttDateTime CompareDate = new AlfaGanttDateTime(layout);
                    CompareDate = CompareDate.AddDays(1);
                    if (layout.Month != CompareDate.Month)
                        layout = layout.AddDays(-1);

                    this.layoutStartDate = layout;
                    break;
                default:
                    // Other units use the begin date with its time part dropped.
                    this.layoutStartDate = new AlfaGanttDateTime(layoutStart.Year, layoutStart.Month, layoutStart.Day);
                    break;
            }
        }

        /// <summary>
        /// Snaps the diagram end forward to a boundary of the time unit and stores one tick before
        /// it, so the range ends at the last moment of the final period. It relies on
        /// layoutStartDate having been set first.
        /// </summary>
        private void SetLayoutEndDate(DateTime anEnd)
        {
            if (this.diagram == null) return;
            DateTime end = (DateTime)anEnd;
            // An end before the snapped start, or more than 40 years after it by year number, is
            // replaced by the start plus 40 years, which bounds the length of the axis.
            if (this.layoutStartDate.Ticks > end.Ticks || end.Year - this.layoutStartDate.Year > 40)
            {
                end = this.layoutStartDate.DateTime.AddYears(40);
            }

            switch (diagram.TimeUnit)
            {
                case AlfaGanttTimeUnit.Year:
                    //whole year
                    AlfaGanttDateTime layout = new AlfaGanttDateTime(end.Year + 1, 1, 1);
                    this.layoutEndDate = new AlfaGanttDateTime(layout.Ticks - 1);
                    break;

                case AlfaGanttTimeUnit.Quarter:
                    // Starts from the first of the end month and raises months before June to
                    // June. It then adds one month and keeps adding months until a quarter's first
                    // month is reached. An end in August gives September 1, then October 1, so the
                    // range ends at the last tick of September 30.
                    layout = new AlfaGanttDateTime(end.Year, end.Month, 1);

                    if (layout.Month < 6)
                        layout = new AlfaGanttDateTime(layout.Year, 6, 1);
                    layout = layout.AddMonths(1);
                    while ((layout.Month - 1) % 3 != 0)
                        layout = layout.AddMonths(1);
                    this.layoutEndDate = new AlfaGanttDateTime(layout.Ticks - 1);
                    break;

                case AlfaGanttTimeUnit.Month:
                    //round up to the end of month
                    layout = new AlfaGanttDateTime(end.Year, end.Month, 1);
                    layout = layout.AddMonths(1);
                    if (layout.Month != 1)
                    {
                        while (layout.Month < 3)
                            layout = layout.AddMonths(1);
                    }
                    this.layoutEndDate = new AlfaGanttDateTime(layout.Ticks - 1);
                    break;
                case AlfaGanttTimeUnit.Week:
                    // Works from the end's date part only, so any time of day is dropped before
                    // rounding.
                    layout = new AlfaGanttDateTime(end.Year, end.Month, end.Day);
                    //first round up to the next monday
                    while (layout.DayOfWeek != DayOfWeek.Monday)
                        layout = layout.AddDays(1);
                    // Week is a value of TorlafenGanttDateTime; the date moves a week at a time
                    // until that value is at least 4. The tick taken off afterwards ends the range
                    // on the Sunday before that Monday. An end that is already a Monday is not
                    // moved by the first loop.
                    while (layout.Week < 4)
                    {
                        layout = layout.AddWeeks(1);
                    }
                    this.layoutEndDate = new AlfaGanttDateTime(layout.Ticks - 1);
                    break;
                case AlfaGanttTimeUnit.Day:
                    // The day after the end is taken, and unless that is the 1st, days before the
                    // 3rd are moved to the 3rd. An end on the 15th gives the 16th and ends at the
                    // last tick of the 15th. An end on the 1st gives the 2nd, moved to the 3rd, so
                    // it ends at the close of the 2nd.
                    layout = new AlfaGanttDateTime(end.Year, end.Month, end.Day);
                    layout = layout.AddDays(1);
                    if (layout.Day != 1)
                    {
                        while (layout.Day < 3)
                            layout = layout.AddDays(1);
                    }

                    this.layoutEndDate = new AlfaGanttDateTime(layout.Ticks - 1);
                    break;
                default:
                    // Other units end at midnight at the start of the end day, with no tick
                    // subtracted.
                    this.layoutEndDate = new AlfaGanttDateTime(end.Year, end.Month, end.Day);
                    break;
            }
        }
        /// <summary>
        /// Returns the chart model. A null diagram yields an empty gantt model with no tasks, no
        /// columns and a quarter scale. The data set may be null, and then rows carry no titleExp
        /// cells and only the fixed columns are added.
        /// </summary>
        public PlainChartModel CreateDevExpressChartModel(AlfaDataSet ds, AlfaGanttDiagram dmGantt)
        {
            PlainChartModel ganttModel = null;
            List<DependencyData> depDb = new List<DependencyData>();

            // The dependency holder is used by both return paths; connections are appended to
            // depDb later, so the empty-diagram model returns it with an empty list.
            DependenciesDataSource depDa = new DependenciesDataSource();
            depDa.DataSource = depDb;
            if (dmGantt == null)
            {
                ganttModel = new PlainChartModel
                {
                    Type = "gantt",
                    Tasks = new { DataSource = new JArray() },
                    Columns = new List<TaskColumn>(),
                    ScaleType = "quarters",
                    Dependencies = depDa
                };
                return ganttModel;
            }
            if (dmGantt != null)
            {
                // The diagram is stored before the layout methods run because both read it from
                // the field, and the start has to be computed before the end.
                this.diagram = dmGantt;
                SetLayoutStartDate(this.diagram.Begin);
                SetLayoutEndDate(this.diagram.End);
                AlfaGuiScheme gui = this.presObject?.ModelSource.GuiScheme;
                string fontFamily = this.presObject?.ModelSource.GuiScheme.AppFontFamily;
                ChartFontModel effectiveFont = new ChartFontModel
                {
                    Size = 10,
                    Family = string.IsNullOrEmpty(fontFamily) ? null : fontFamily,
                    Color = gui != null ? AlfaColorTranslator.ToHtmlHex(gui!.AppFontColor) : null
                };
                ChartFontModel captionFont = new ChartFontModel();
                captionFont.Family = effectiveFont.Family;
                captionFont.Size = effectiveFont.Size;
                captionFont.Weight = 900;
                captionFont.Color = effectiveFont.Color;
                var scaleType = string.Empty;
                // Maps the time unit name to the client scale name. Any other unit, Day included,
                // leaves the scale empty, which also keeps both zoom buttons enabled below.
                switch (dmGantt.TimeUnit.ToString().ToLower())
                {
                    case "quarter":
                        scaleType = "quarters";
                        break;
                    case "month":
                        scaleType = "months";
                        break;
                    case "week":
                        scaleType = "weeks";
                        break;
                    case "year":
                        scaleType = "years";
                        break;
                }

                List<StripData> stripLineCollection = new List<StripData>();
                // The first strip line always marks today. The escaped slashes in the format keep
                // '/' as the separator whatever the current culture's date separator is, and the
                // same format is used for every MM/dd/yyyy field below.
                StripData dt = new StripData();
                dt.Start = DateTime.Now.ToString("MM\\/dd\\/yyyy");
                dt.Title = Tr.Translate("Current Date");
                stripLineCollection.Add(dt);

                JArray ganttData = new JArray();
                // Collects the icon-line tasks of all rows; it goes into the model as its own
                // array, not inside the tasks.
                JArray enterpriceIcons = new JArray();
                List<TaskColumn> tasksCol = new List<TaskColumn>();

                List<string> colName = new List<string>();
                List<string> hintMilestone = new List<string>();

                AlfaGanttDiagramRowArray rows = dmGantt.Rows;

                // The references of all rows are collected first, so that the row icons come back
                // from one lookup keyed by reference instead of one call per row.
                AlfaRefArray refArray = new AlfaRefArray();

                for (int r = 0; r < rows.Count; r++)
                {
                    refArray.Add(rows[r].RefImage.Reference);
                }

                IDictionary<AlfaReference, DSIconInfo> iconsDetailsforGantt = this._anMs.GetInstanceIconsInfo(refArray, AlfaIconType.Small);

                for (int i = 0; i < rows.Count; i++)
                {
                    // lastItemsDateEnd gathers item begins and isStartEqual gathers item ends;
                    // together they decide the task's overall start and end.
                    List<DateTime> lastItemsDateEnd = new List<DateTime>();
                    List<DateTime> isStartEqual = new List<DateTime>();
                    AlfaGanttDiagramRow rw = rows[i];
                    JObject gantt = new JObject();
                    // The row ID is the task key. Child tasks point at it through parentId, and
                    // top-level rows use -1, which matches the model's RootValue.
                    int parentId = rw.ID;
                    gantt.Add("id", parentId);
                    gantt.Add("isReadOnlyRow", rw.IsReadOnly);

                    string _arrowIconPath = _runtimePathManager.GetGalleryIconVirtualPath("arrow-narrow-up-right", AlfaIconType.SVG);
                    // The arrow icon is only offered for rows whose reference is set and has a
                    // positive class id.
                    if (!AlfaReference.IsNullOrEmpty(rw.RefImage.Reference) && rw.RefImage.Reference.ClassId > 0)
                        gantt.Add("navicon", "/" + _arrowIconPath);
                    gantt.Add("title", rw.Caption);
                    gantt.Add("refID", rw.RefImage.Reference.ToRefString());
                    if (rw.Parent == null)
                    {
                        gantt.Add("parentId", -1);
                    }
                    else
                    {
                        gantt.Add("parentId", rw.Parent.ID);
                    }
                    for (int itm = 0; itm < rw.Items.Count; itm++)
                    {
                        // In a row with several items, milestones do not widen the task's range; a
                        // single item counts whatever its type.
                        if (rw.Items.Count > 1)
                        {
                            if (rw.Items[itm].ItemType != AlfaGanttItemType.Milestone)
                            {
                                lastItemsDateEnd.Add(rw.Items[itm].Begin);
                                isStartEqual.Add(rw.Items[itm].End);
                            }
                        }
                        else
                        {
                            lastItemsDateEnd.Add(rw.Items[itm].Begin);
                            isStartEqual.Add(rw.Items[itm].End);
                        }
                    }
                    // With no counted items every value stays default(DateTime), the comparison
                    // below is false, and start and end both print as 01/01/0001. Max and Min
                    // compare date parts only, so times of day are dropped.
                    DateTime maxEndDate = default(DateTime);
                    if (isStartEqual.Count > 0)
                    {
                        maxEndDate = isStartEqual.Max(record => record.Date);
                    }
                    DateTime minValueMax = default(DateTime);
                    DateTime minValue = default(DateTime);
                    DateTime maxValue = default(DateTime);
                    if (lastItemsDateEnd.Count > 0)
                    {
                        minValueMax = lastItemsDateEnd.Min(record => record.Date);
                        minValue = lastItemsDateEnd.Min(record => record.Date);
                        maxValue = lastItemsDateEnd.Max(record => record.Date);
                    }
                    // Normally the task spans the earliest begin to the latest end, so items from
                    // day 1 to day 10 and from day 5 to day 30 give day 1 to day 30. Only when the
                    // latest end comes before the earliest begin does the row use begins alone. It
                    // then spans the earliest to the latest begin if an icon line is present, and
                    // otherwise a single day at the earliest begin.
                    if (maxEndDate < minValueMax)
                    {
                        if (rw.Items.Where(c => c.ItemType == AlfaGanttItemType.IconLine).Count() > 0)
                        {
                            gantt.Add("start", minValue.ToString("MM\\/dd\\/yyyy"));
                            gantt.Add("end", maxValue.ToString("MM\\/dd\\/yyyy"));
                        }
                        else
                        {
                            gantt.Add("start", minValueMax.ToString("MM\\/dd\\/yyyy"));
                            gantt.Add("end", minValueMax.ToString("MM\\/dd\\/yyyy"));
                        }
                    }
                    else
                    {
                        gantt.Add("start", minValueMax.ToString("MM\\/dd\\/yyyy"));
                        gantt.Add("end", maxEndDate.ToString("MM\\/dd\\/yyyy"));
                    }

                    // Both arrays are filled by the item loop below and attached to the task after
                    // it.
                    JArray timelineMultiColor = new JArray();
                    JArray startEndLine = new JArray();
                    // The row object is added to ganttData now and filled further below. The array
                    // holds this same JObject, so later fields still reach the output, and
                    // ganttData index i matches rows[i], which the data-set pass relies on.
                    ganttData.Add(gantt);

                    if (iconsDetailsforGantt.Count > 0)
                    {
                        // GetIconImage packs the result as 'path$style'. Splitting on '$' gives
                        // the style at index 1 and the path at index 0, and the path is made
                        // app-relative with '~/'.
                        string imageDirectory = GetIconImage(iconsDetailsforGantt, rw);
                        if (!string.IsNullOrWhiteSpace(imageDirectory))
                        {
                            gantt.Add("style", imageDirectory.Split("$")[1].ToString());
                            string line = "~/" + imageDirectory.Split("$")[0].ToString();
                            gantt.Add("icon", line);
                        }
                    }
                    for (int j = 0; j < rw.Items.Count; j++)
                    {
                        JObject rect = new JObject();
                        JObject icon = new JObject();
                        AlfaGanttItem item = rw.Items[j];

                        // Rectangles become coloured bar segments and start/end lines become line
                        // segments of the task; milestones are skipped here and written in the
                        // next loop. The key casing differs between the two: startdate/enddate for
                        // bars and startDate/endDate for lines.
                        switch (item.ItemType)
                        {
                            case AlfaGanttItemType.Rectangle:
                                {
                                    // Round-trip serialization keeps the DateTime kind, writing a
                                    // Z suffix for UTC values and an offset for local ones.
                                    rect.Add("startdate", XmlConvert.ToString(item.Begin, XmlDateTimeSerializationMode.RoundtripKind));
                                    rect.Add("enddate", XmlConvert.ToString(item.End, XmlDateTimeSerializationMode.RoundtripKind));
                                    rect.Add("title", item.Hint);
                                    rect.Add("color", AlfaColorTranslator.ToHtmlHex(rw.Items[j].BackColor));
                                    rect.Add("itemRef", item.RefImage.Reference.ToString());
                                    rect.Add("id", item.ID);
                                    timelineMultiColor.Add(rect);
                                    break;
                                }
                            case AlfaGanttItemType.StartEndLine:
                                {
                                    rect.Add("startDate", XmlConvert.ToString(item.Begin, XmlDateTimeSerializationMode.RoundtripKind));
                                    rect.Add("endDate", XmlConvert.ToString(item.End, XmlDateTimeSerializationMode.RoundtripKind));
                                    rect.Add("beginundefined", item.BeginUndefined);
                                    rect.Add("endundefined", item.EndUndefined);
                                    rect.Add("color", AlfaColorTranslator.ToHtmlHex(item.Color));
                                    rect.Add("border-color", "transparent");
                                    rect.Add("title", item.Hint);
                                    rect.Add("id", item.ID);
                                    startEndLine.Add(rect);
                                    break;
                                }
                            case AlfaGanttItemType.Milestone:
                                {
                                    break;
                                }
                            case AlfaGanttItemType.IconLine:
                                {
                                    // An icon line adds a strip line at its begin with the
                                    // enterpriseicon class, plus a zero-length icon task tied to
                                    // the row through parentId. The icon task is kept only when
                                    // GetMilestoneImage returns a non-empty path.
                                    StripData sta = new StripData();
                                    sta.Start = XmlConvert.ToString(item.Begin, XmlDateTimeSerializationMode.RoundtripKind);
                                    sta.Title = item.Hint;
                                    sta.CssClass = "enterpriseicon";
                                    stripLineCollection.Add(sta);
                                    var milestoneIcon = GetMilestoneImage(item);
                                    icon.Add("parentId", parentId);
                                    icon.Add("end", XmlConvert.ToString(item.Begin, XmlDateTimeSerializationMode.RoundtripKind));
                                    icon.Add("start", XmlConvert.ToString(item.Begin, XmlDateTimeSerializationMode.RoundtripKind));
                                    icon.Add("title", item.Hint);
                                    if (milestoneIcon.Item1 != string.Empty)
                                    {
                                        string pnt = milestoneIcon.Item1;
                                        icon.Add("style", milestoneIcon.Item2);
                                        icon.Add("icon", pnt);
                                        enterpriceIcons.Add(icon);
                                    }

                                    break;
                                }
                        }
                    }
                    gantt.Add("timelineMultiColor", timelineMultiColor);
                    gantt.Add("startendLine", startEndLine);
                    // A second pass over the same items writes only milestones, each under the key
                    // milestones plus the item index, so a milestone at index 2 becomes
                    // milestones2. The key names are collected for the hidden columns added later.
                    for (int j = 0; j < dmGantt.Rows[i].Items.Count; j++)
                    {
                        AlfaGanttItem item = rw.Items[j];
                        JObject milestoneToolTip = new JObject();
                        milestoneToolTip.Add("hintMilestone", item.Hint.ToString());
                        if (item.ItemType == AlfaGanttItemType.Milestone)
                        {
                            milestoneToolTip.Add("title", item.Caption);
                            milestoneToolTip.Add("id", ((AlfaReference)item.RefImage).ToRefString());
                            // The shape picks the CSS class and the inline style, and the
                            // triangles add a 20px border in the back colour. Diamond adds neither
                            // a style nor a class.
                            switch (item.Shape)
                            {
                                case AlfaMilestoneShape.Circle:
                                    milestoneToolTip.Add("style", "background-color: " + AlfaColorTranslator.ToHtmlHex(item.BackColor) + "; color: " + AlfaColorTranslator.ToHtmlHex(item.TextColor) + "; ");
                                    milestoneToolTip.Add("cssClass", "circlemileStone");
                                    break;
                                case AlfaMilestoneShape.Triangle:
                                    milestoneToolTip.Add("style", "background-color: " + AlfaColorTranslator.ToHtmlHex(item.BackColor) + ";color: " + AlfaColorTranslator.ToHtmlHex(item.TextColor) + ";border-bottom: 20px solid" + AlfaColorTranslator.ToHtmlHex(item.BackColor));
                                    milestoneToolTip.Add("cssClass", "trianglemilestone");
                                    break;
                                case AlfaMilestoneShape.FlippedTriangle:
                                    milestoneToolTip.Add("style", "background-color: " + AlfaColorTranslator.ToHtmlHex(item.BackColor) + "; color: " + AlfaColorTranslator.ToHtmlHex(item.TextColor) + "; border-top: 20px solid " + AlfaColorTranslator.ToHtmlHex(item.BackColor));
                                    milestoneToolTip.Add("cssClass", "flippedtrianlemilestone");
                                    break;
                                case AlfaMilestoneShape.Diamond:
                                    break;
                                default:
                                    milestoneToolTip.Add("style", " background-color: " + AlfaColorTranslator.ToHtmlHex(item.BackColor) + ";color: " + AlfaColorTranslator.ToHtmlHex(item.TextColor) + "; border: .1em solid  " + AlfaColorTranslator.ToHtmlHex(item.ForeColor));
                                    milestoneToolTip.Add("cssClass", "rectmilestone");
                                    break;
                            }


                            milestoneToolTip.Add("position", item.VAlignment.ToString());
                            // A milestone that is the row's first item is dated by its end, and
                            // any later one by its begin.
                            if (j == 0)
                            {
                                milestoneToolTip.Add("date", dmGantt.Rows[i].Items[j].End.ToString("MM\\/dd\\/yyyy"));
                                gantt.Add("milestones" + j, milestoneToolTip);
                            }
                            else
                            {
                                milestoneToolTip.Add("date", dmGantt.Rows[i].Items[j].Begin.ToString("MM\\/dd\\/yyyy"));
                                gantt.Add("milestones" + j, milestoneToolTip);
                            }

                            colName.Add("milestones" + j);
                        }

                    }
                }

                // Adds data-set cells to the tasks already built. It stops at the smaller of the
                // data-set row count and the diagram row count, and reads the matching task by
                // position.
                if (ds != null && rows.Count > 0)
                {
                    endColumns = ds.Info.GetEndColumns();
                    int ticks = Math.Min(ds.Rows.Count, rows.Count);
                    for (int i = 0; i < ticks; i++)
                    {
                        string showText = string.Empty;
                        AlfaGanttDiagramRow rw = rows[i];
                        JObject jObject = ganttData[i] as JObject;
                        // A diagram row with DSRowIndex -1 has no data row and gets no titleExp
                        // cells.
                        if (rw.DSRowIndex != -1)
                        {
                            AlfaDataSetRow row = ds[rw.DSRowIndex];

                            for (int j = 0; j < ((List<AlfaDataSetColInfo>)endColumns).Count; j++)
                            {
                                // Cell info supplies the alignment, colours, subtype and format.
                                // The rounded, padded style built below reaches only the cells
                                // that later take styleForHtmlView, and it gets foreground,
                                // background and border colours only when they are set and not
                                // transparent.
                                AlfaDataSetCellInfo webInfo = AlfaPresentationDataSet.GetWebCellInfo(ds!.Info, row, ((List<AlfaDataSetColInfo>)endColumns)[j]);
                                var exported = webInfo;
                                exported.HeightRestriction = rw.Rectangle.Height - 5;
                                webInfo.IconFilter = new AlfaDsFilter("headerIcon");
                                AlfaValue val = row.Values[((List<AlfaDataSetColInfo>)endColumns)[j].ColIndex];
                                // classs is the alignment class appended to icontext and texticon
                                // cells; any alignment other than right or left gives an empty
                                // class.
                                string classs = (webInfo.Alignment == HorizontalAlignment.Right) ? "ds-img-txt-r" : (webInfo.Alignment == HorizontalAlignment.Left) ? "ds-img-txt-l" : string.Empty;
                                AlfaDataSetColSubType colType = webInfo.SubType;
                                var style = new StringBuilder("padding-inline:8px;border-radius:20px;overflow:hidden;text-overflow:ellipsis;");
                                if (!webInfo.FgColor.IsEmpty && webInfo.FgColor != Color.Transparent)
                                    style.Append("color:").Append(AlfaColorTranslator.ToHtmlHex(webInfo.FgColor)).Append(";");
                                if (!webInfo.BgColor.IsEmpty && webInfo.BgColor != Color.Transparent)
                                    style.Append("background-color:").Append(AlfaColorTranslator.ToHtmlHex(webInfo.BgColor)).Append(";");
                                if (!webInfo.BorderColor.IsEmpty && webInfo.BorderColor != Color.Transparent)
                                    style.Append("border:2px solid ").Append(AlfaColorTranslator.ToHtmlHex(webInfo.BorderColor)).Append(";");

                                var styleForHtmlView = style.ToString();
                                // The data-set column name selects the query property. For a name
                                // such as A.B, the part after the first dot is looked up, and only
                                // when DW is set; names without a dot leave q null.
                                var sortOrder = ds.Columns[j];
                                if (val.Defined())
                                {
                                    AlfaQueryProperty q = null;
                                    if (dmGantt.DW != null && sortOrder.Contains("."))
                                    {
                                        AlfaStrArray nameParts = new AlfaStrArray(sortOrder, ".");
                                        q = dmGantt.DW.GetFirstVisibleProperty(nameParts[1], null);
                                        // Indicator columns replace the cell data with the
                                        // indicator's icon data and switch the subtype to
                                        // BinDataAsIcon, which sends the cell to the icon branch
                                        // below. Empty indicator data leaves the cell unchanged.
                                        if (q != null && q.Type == "Indicator")
                                        {
                                            if (webInfo.Tag is IndicatorType)
                                            {
                                                string indicatorData = dmGantt.DW.EditManager.SetIndicatorCellInfo(ds.GetColInfo(sortOrder), q, row, j)?.Data;
                                                if (!string.IsNullOrEmpty(indicatorData))
                                                {
                                                    webInfo.Data = indicatorData;
                                                    webInfo.SubType = AlfaDataSetColSubType.BinDataAsIcon;
                                                    colType = AlfaDataSetColSubType.BinDataAsIcon;
                                                }
                                            }
                                        }
                                        else if (q != null && q.Type == "RoleType" && webInfo.Tag is AlfaRefImageArrayValue roleValues)
                                        {
                                            // For role columns the value is replaced by a new
                                            // reference-array value holding the role values from
                                            // the cell tag, so the ReferenceArray case below
                                            // renders them.
                                            val = new AlfaRefImageArrayValue();
                                            if (roleValues != null && roleValues.Defined())
                                                val.Set(roleValues);
                                        }
                                    }
                                    string prefixHtml = "";
                                    bool isEnumOrObjSt = false;
                                    string bg = string.Empty;
                                    List<RefImageItemInfo> list5 = new List<RefImageItemInfo>();
                                    // p2 is the model property behind the query property. Without
                                    // a query property it is null, and the enum check after the
                                    // switch then fails.
                                    AlfaProperty p2 = ((q != null) ? q.GetProperty(this.ModelSource) : null);
                                    switch (val.Type)
                                    {
                                        // Enum cells that have both a background colour and a
                                        // query property get a background-color style for Status,
                                        // ObjectState, enum properties with enum info and generic
                                        // attributes. A Property query with no model property
                                        // breaks out with empty text. Otherwise the text is
                                        // translated, and only cells with no query property take
                                        // the full cell style.
                                        case AlfaValueType.Enum:
                                            {
                                                if (webInfo.BgColor != Color.Empty && q != null)
                                                {
                                                    if (q!.Type == "Property")
                                                    {
                                                        if (p2 == null) break;
                                                        if (p2.Name == "Status" || p2.Name == "ObjectState" || (p2.Type == AlfaValueType.Enum && !string.IsNullOrEmpty(p2.EnumInfo)))
                                                            isEnumOrObjSt = true;
                                                    }
                                                    else if (q!.Type == "GenericAttribute")
                                                    {
                                                        isEnumOrObjSt = true;
                                                    }
                                                    if (isEnumOrObjSt)
                                                    {
                                                        bg = "background-color: " + AlfaColorTranslator.ToHtmlHex(webInfo.BgColor);
                                                    }
                                                    showText = val.ToTranslatedString();
                                                }
                                                else
                                                {
                                                    if (!(q is null))
                                                    {
                                                        showText = val.ToTranslatedString();
                                                        break;
                                                    }

                                                    bg = styleForHtmlView;
                                                    showText = val.ToTranslatedString();
                                                    break;
                                                }
                                                break;
                                            }
                                        // Real values: with a value format, the datum is converted
                                        // to decimal and printed with default formatting, and a
                                        // failed conversion leaves the text empty. Without a
                                        // format it gets two decimals with group separators, so
                                        // 1234.5 shows as 1,234.50 under an English culture.
                                        case AlfaValueType.Real:
                                            if (webInfo.ValueFormat != "")
                                            {
                                                try
                                                {
                                                    decimal Value = Convert.ToDecimal(val.Datum);
                                                    showText = Value.ToString();
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                var Value = Convert.ToDouble(val.Datum);
                                                showText = Value.ToString("N2");
                                            }
                                            break;

                                        case AlfaValueType.DateTime:
                                        case AlfaValueType.Time:
                                        case AlfaValueType.Timestamp:
                                            {
                                                // Date and time values use the cell's format when
                                                // one is given, and a format that throws leaves the
                                                // text empty; the conversion itself sits outside the
                                                // try. Without a format, DateTime shows the short
                                                // date, Timestamp the short date plus the long time,
                                                // and Time the short time.
                                                if (!string.IsNullOrEmpty(webInfo.ValueFormat))
                                                {
                                                    DateTime Value = Convert.ToDateTime(val.Datum);
                                                    try
                                                    {
                                                        showText = Value.ToString(webInfo.ValueFormat);
                                                    }
                                                    catch { }
                                                }
                                                else
                                                {
                                                    if (val.Type == AlfaValueType.DateTime)
                                                        showText = Convert.ToDateTime(val.Datum).ToShortDateString();
                                                    if (val.Type == AlfaValueType.Timestamp)
                                                        showText = Convert.ToDateTime(val.Datum).ToShortDateString() + " " + Convert.ToDateTime(val.Datum).ToLongTimeString();
                                                    if (val.Type == AlfaValueType.Time)
                                                        showText = Convert.ToDateTime(val.Datum).ToShortTimeString();
                                                }
                                                break;
                                            }
                                        case AlfaValueType.Text:
                                            showText = val.ToTranslatedString();
                                            break;
                                        case AlfaValueType.Boolean:
                                            showText = val.ToString();
                                            break;
                                        case AlfaValueType.Bindata:
                                            showText = val.ToTranslatedString();
                                            break;
                                        case AlfaValueType.Reference:
                                            // A single reference keeps its ref image in list5, so
                                            // the BinDataAsIcon branch can draw one icon-text
                                            // entry for it.
                                            AlfaRefImageValue rif = (AlfaRefImageValue)val;
                                            showText = val.ToTranslatedString();
                                            RefImageItemInfo info4 = new RefImageItemInfo((AlfaRefImage)rif.Datum);
                                            list5.Add(info4);
                                            break;
                                        case AlfaValueType.ReferenceArray:
                                            // Every element of a reference array goes into list5.
                                            // The first reference, when present and a query
                                            // property exists, looks up class settings, and a
                                            // class picture turns the cell into a BinDataAsIcon
                                            // cell.
                                            AlfaRefImageArrayValue Values = (AlfaRefImageArrayValue)val;
                                            AlfaReference cr = null;
                                            showText = val.ToTranslatedString();
                                            if (((ArrayList)Values.Datum).Count > 0 && Values.Datum[0] != null)
                                            {
                                                cr = Values.Datum[0].Reference;
                                            }
                                            for (int i2 = 0; i2 < ((ArrayList)Values.Datum).Count; i2++)
                                            {
                                                Values.Datum[i2].Image.ToString();
                                                RefImageItemInfo info222 = new RefImageItemInfo(Values.Datum[i2]);
                                                list5.Add(info222);
                                            }
                                            if (q != null && !AlfaReference.IsNullOrEmpty(cr))
                                            {
                                                dmGantt!.DW.EditManager.GetClassSettingsFromHash(row, cr, dmGantt.DW.GetClass(), out AlfaClassSettings settings, out string docImage, out string title);
                                                if (settings != null && !string.IsNullOrEmpty(settings.Picture))
                                                {
                                                    webInfo.Data = settings.Picture;
                                                    webInfo.SubType = AlfaDataSetColSubType.BinDataAsIcon;
                                                    colType = AlfaDataSetColSubType.BinDataAsIcon;
                                                }
                                            }
                                            break;
                                        default:
                                            showText = val.ToTranslatedString();
                                            break;

                                    }

                                    // Enum-like properties are always sent as 'enumColumnData~'
                                    // followed by a JSON object with the text, colours and icon
                                    // path, whatever the subtype.
                                    if (!string.IsNullOrEmpty(p2?.EnumInfo) || p2?.Name == "ObjectState" || p2?.Name == "Status")
                                    {
                                        var iconName = AlfaDataSet.GetIconName(ms, webInfo, showText)?.picPath ?? string.Empty;
                                        JObject enumObject = new JObject();
                                        enumObject.Add("text", showText);
                                        enumObject.Add("bgColor", AlfaColorTranslator.ToHtmlHex(webInfo.BgColor));
                                        enumObject.Add("iconPath", iconName);
                                        enumObject.Add("borderColor", AlfaColorTranslator.ToHtmlHex(webInfo.BorderColor));
                                        jObject.Add("titleExp" + j, "enumColumnData~" + enumObject?.ToString());
                                    }
                                    else
                                    {
                                        // Other cells are encoded as a tilde-separated string. Its
                                        // first part names the kind (icon, icontext, texticon,
                                        // link or text), and the text, icon path, style and
                                        // alignment class follow in an order that depends on the
                                        // kind.
                                        switch (colType)
                                        {
                                            case AlfaDataSetColSubType.Icon:
                                                {
                                                    DSIconInfo dSIconInfo2 = AlfaDataSet.GetIconName(ms, webInfo, showText);
                                                    string value = dSIconInfo2.picPath;
                                                    if (!string.IsNullOrEmpty(value))
                                                        jObject.Add("titleExp" + j, "icon~" + value + "~" + showText + "~" + bg);
                                                    else
                                                        jObject.Add("titleExp" + j, "text~" + showText + "~" + bg);
                                                    break;
                                                }
                                            case AlfaDataSetColSubType.BinDataAsIcon:
                                                {
                                                    // The icon type is put in front of the data as
                                                    // 'Type:data' before the icon name lookup. With
                                                    // reference items the cell becomes a JSON array
                                                    // holding one icontext object per reference.
                                                    // Otherwise a found icon gives an icontext string
                                                    // with the full cell style, and a missing icon falls
                                                    // back to text.
                                                    AlfaIconType iconType = ms!.IconManager.GetIconType(webInfo.Data);
                                                    webInfo.Data = iconType.ToString() + ":" + webInfo.Data;
                                                    DSIconInfo dSIconInfo2 = AlfaDataSet.GetIconName(ms, webInfo, showText);
                                                    string value = dSIconInfo2.picPath;
                                                    if (list5.Count > 0)
                                                    {
                                                        var arr5 = new JArray();
                                                        foreach (RefImageItemInfo r in list5)
                                                        {
                                                            DSIconInfo dSIconInfo4 = AlfaDataSet.GetIconName(ms, webInfo, r.Datum.ToString());
                                                            string value2 = dSIconInfo4.picPath;
                                                            JObject jObject2 = new JObject();
                                                            jObject2.Add("text", r.Datum.ToString());
                                                            jObject2.Add("ref", r.Datum.Reference.ToString());
                                                            jObject2.Add("setBgColor", bg);
                                                            jObject2.Add("type", "icontext");
                                                            jObject2.Add("icon", value2);
                                                            arr5.Add(jObject2);
                                                        }
                                                        jObject.Add("titleExp" + j, arr5);
                                                    }
                                                    else if (!string.IsNullOrEmpty(value))
                                                    {
                                                        bg = styleForHtmlView;
                                                        jObject.Add("titleExp" + j, "icontext~" + showText + "~" + value + "~" + bg + "~" + classs);
                                                    }
                                                    else
                                                        jObject.Add("titleExp" + j, "text~" + showText + "~" + bg);
                                                    break;
                                                }
                                            case AlfaDataSetColSubType.TextIcon:
                                                {
                                                    DSIconInfo dSIconInfo2 = AlfaDataSet.GetIconName(ms, webInfo, showText);
                                                    string iconPath = dSIconInfo2.picPath;
                                                    if (!string.IsNullOrEmpty(iconPath))
                                                    {
                                                        bg = styleForHtmlView;
                                                        jObject.Add("titleExp" + j, "texticon~" + showText + "~" + iconPath + "~" + bg + "~" + classs);
                                                    }
                                                    else
                                                        jObject.Add("titleExp" + j, "text~" + showText + "~" + bg);
                                                    break;
                                                }
                                            case AlfaDataSetColSubType.Color:
                                                {
                                                    Color color2 = Color.Empty;
                                                    try
                                                    {
                                                        color2 = ColorTranslator.FromHtml(showText);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    break;
                                                }
                                            default:
                                                if (webInfo.LinkFilter != null || webInfo.MakeRefValueFilter != null)
                                                    jObject.Add("titleExp" + j, "link~" + showText + "~" + bg + "~" + webInfo.Reference?.ToString());
                                                else
                                                    jObject.Add("titleExp" + j, "text~" + showText + "~" + bg);
                                                break;
                                        }
                                    }
                                }
                                else
                                    jObject.Add("titleExp" + j, "");
                            }
                        }
                    }
                }
                // The tasks are wrapped as an object whose DataSource property holds the task
                // array, the same shape the empty model uses.
                var q2 = new { DataSource = ganttData };
                JArray depArr = new JArray();
                // Dependency types come from the ProjectDependencyType enum data set. Each of its
                // rows becomes a type whose id is the row index and whose colour starts as black.
                AlfaDataSet ds1 = this.ms.Context.CreateEnumDataSet("ProjectDependencyType", false, false);

                for (int j = 0; j < ds1.Rows.Count; j++)
                {
                    JObject depType = new JObject
                    {
                        { "name", ds1.GetString(j, "Name") },
                        { "id", j },
                        { "color", "#000000"}
                    };
                    depArr.Add(depType);
                }
                foreach (AlfaGanttConnection aCon in dmGantt.Connections)
                {
                    // Each connection becomes a dependency. Predecessor and successor IDs are set
                    // only when the connection has the matching item, and they keep their defaults
                    // otherwise.
                    DependencyData conn = new DependencyData();
                    conn.Id = aCon.ID.ToString();
                    conn.RefStr = aCon.RefImage.Reference.ToRefString();
                    conn.PredecessorDate = aCon.FromDate.ToString("MM\\/dd\\/yyyy");
                    conn.SuccessorDate = aCon.ToDate.ToString("MM\\/dd\\/yyyy");
                    conn.Hint = aCon.Hint;
                    conn.Color = AlfaColorTranslator.ToHtmlHex(aCon.Color);
                    DependencyData s1 = conn;

                    if (aCon.FromItem != null)
                    {
                        s1.PredecessorId = aCon.FromItem.ID;
                    }
                    if (aCon.ToItem != null)
                    {
                        s1.SuccessorId = aCon.ToItem.ID;
                    }

                    // The connection's type is matched by name, ignoring case. A match gives the
                    // type's index and recolours that type with the connection colour, so when
                    // several connections share a type the last one's colour stays. No match gives
                    // type -1 and sets OverrideDependencyColor.
                    JObject foundObject = (JObject)depArr.FirstOrDefault(depType => ((string)depType["name"]).Equals(aCon.DependencyType, StringComparison.OrdinalIgnoreCase));

                    if (foundObject != null)
                    {
                        string colorHtml = AlfaColorTranslator.ToHtmlHex(aCon.Color);

                        foundObject["color"] = colorHtml;
                        s1.TypeId = (int)foundObject["id"];
                        s1.OverrideDependencyColor = false;
                    }
                    else
                    {
                        s1.TypeId = -1;
                        s1.OverrideDependencyColor = true;
                    }

                    depDb.Add(s1);
                }
                depDa.DataSource = depDb;
                // The order of tasksCol is the column order: the navigation icon column, the
                // caption column, one column per data-set column, and then the hidden columns.
                tasksCol.Add(new TaskColumn
                {
                    Caption = " ",
                    DataField = "navicon",
                    Width = "70",
                    Visible = true,
                    AllowSorting = false
                });

                int widthOfCol = 0;

                // The caption column is 350 wide unless CaptionWidth is below 350, in which case
                // it is 120. The rest is shared out with integer division, so CaptionWidth 650
                // with three columns gives (650 - 350) / 3 = 100 each. With no data-set columns,
                // widthOfCol stays 0.
                int captionWidth = 350;
                if (diagram.CaptionWidth < 350)
                {
                    captionWidth = 120;
                }

                tasksCol.Add(new TaskColumn
                {
                    Caption = dmGantt.Caption,
                    DataField = "title",
                    Width = captionWidth.ToString(),
                    Visible = true
                });
                if (ds != null)
                {
                    if (ds.Info.Columns.Count > 0)
                    {
                        widthOfCol = (diagram.CaptionWidth - captionWidth) / ds.Info.Columns.Count;
                    }
                }
                if (ds != null)
                {
                    // Indicator properties supply a measurement unit that is appended to the
                    // matching column's caption. Columns whose tag is not a query property, or
                    // whose name is not among the indicators, get none.
                    AlfaQueryPropArray gantt_indicators = null;
                    if (dmGantt.DW != null)
                    {
                        gantt_indicators = dmGantt.DW.GetIndicators();
                    }
                    for (int j = 0; j < ds.Info.Columns.Count; j++)
                    {
                        string measurementUnit = "";
                        AlfaDataSetColInfo col = (AlfaDataSetColInfo)ds.Info.Columns[j];
                        if (gantt_indicators != null)
                        {
                            AlfaQueryProperty q = col.Tag as AlfaQueryProperty;
                            if (q != null)
                            {
                                q = gantt_indicators.FindByName(q.Name);
                                if (q != null)
                                {
                                    measurementUnit = q.MeasurmentUnitDisplay;
                                }
                            }
                        }
                        // DataField titleExp plus the column index names the task field that the
                        // cell values were written under.
                        tasksCol.Add(new TaskColumn
                        {
                            Caption = col.ShowName.CleanInvalidXmlChars() + measurementUnit,
                            DataField = "titleExp" + j,
                            Visible = true,
                            Width = widthOfCol.ToString()
                        });
                    }
                }

                // Saved widths and sort orders are applied after the visible columns exist but
                // before the hidden ones are added, so only the visible columns can be matched.
                UpdateClientSettings(tasksCol);

                // The hidden columns expose task fields that are sent with each task but not
                // shown.
                tasksCol.Add(new TaskColumn
                {
                    Caption = dmGantt.Caption,
                    DataField = "hint",
                    Visible = false
                });

                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "timelineColor",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "refID",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "timelineMultiColor",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "isReadOnlyRow",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "enterpriceIcons",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "startendLine",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "layoutEndDate",
                    Visible = false
                });
                tasksCol.Add(new TaskColumn
                {
                    Caption = "",
                    DataField = "layoutStartDate",
                    Visible = false
                });
                // One hidden column is added per distinct milestone key, so every milestonesN
                // field used by any row has a column.
                foreach (var item in colName.Distinct())
                {
                    if (item.StartsWith("milestones"))
                    {
                        tasksCol.Add(new TaskColumn
                        {
                            Visible = false,
                            DataField = item
                        });
                    }

                }
                foreach (var item in hintMilestone.Distinct())
                {
                    if (item.StartsWith("hintMilestone"))
                    {
                        tasksCol.Add(new TaskColumn
                        {
                            Visible = false,
                            DataField = item
                        });
                    }

                }
                // When DW is set, the model is flagged as a workbench and the expand/collapse
                // buttons are left out.
                bool showWorkbenchBtn = false;
                if (dmGantt.DW != null)
                {
                    showWorkbenchBtn = true;
                }
                bool disableZoomIn = false;
                bool disableZoomOut = false;
                // Weeks is the finest mapped scale and years the coarsest, so zoom in is disabled
                // at weeks and zoom out at years.
                if (scaleType == "weeks")
                {
                    disableZoomIn = true;
                }

                Custom zoomIn = new Custom()
                {
                    options = new Options()
                    {
                        Hint = Tr.Translate("Zoom In"),
                        Icon = "dx-icon dx-gantt-i dx-gantt-i-zoom-in",
                        Disabled = disableZoomIn
                    }

                };
                if (scaleType == "years")
                {
                    disableZoomOut = true;
                }

                Custom zoomOut = new Custom()
                {
                    options = new Options()
                    {
                        Hint = Tr.Translate("Zoom Out"),
                        Icon = "dx-icon dx-gantt-i dx-gantt-i-zoom-out",
                        Disabled = disableZoomOut
                    }
                };

                
                var customToolbarItems = new object[] { zoomIn, zoomOut };
                var expandCollapseToolbarItems = new object[] { "expandAll", "collapseAll"};

                var tbItems = new List<object>();

                // The toolbar order is expand/collapse (only without DW and with a hierarchy),
                // zoom in, zoom out, and then the dependency toggle when connections exist. When
                // bShowToolbar is false the toolbar is null.
                if (!showWorkbenchBtn && dmGantt.HasHierarchy)
                    tbItems.AddRange(expandCollapseToolbarItems);

                tbItems.AddRange(customToolbarItems);

                if (dmGantt.Connections.Count > 0)
                    tbItems.Add("showDependencies");

                customToolbarItems = tbItems.ToArray();

                dynamic toolbarItems = dmGantt.bShowToolbar ? new { Items = customToolbarItems } : null;

                Editing editing = new Editing();
                // Diagrams with a life cycle get editing disabled, and all others get it enabled.
                if (diagram.HasLifeCycle)
                {
                    editing.Enabled = false;
                }
                else
                {
                    editing.Enabled = true;
                }
                
                FilterRow filtrw = new FilterRow()
                {
                    Visible = false
                };

                ScaleTypeRange strange = new ScaleTypeRange();

                Sorting srt = new Sorting()
                {
                    Mode = "single",
                };

                string presObjectCaption = this.presObject?.View?.Caption;
                // LayoutStartDate carries the snapped start, while StartDateRange and EndDateRange
                // keep the diagram's own begin and end. SelectedRowKey comes from the diagram's
                // selected item, and the date format follows the current culture's short date
                // pattern.
                ganttModel = new PlainChartModel
                {
                    ColumnAutoWidth = true,
                    LayoutStartDate = this.layoutStartDate.DateTime.ToString("MM\\/dd\\/yyyy"),
                    EndDateRange = diagram.End,
                    StartDateRange = diagram.Begin,
                    RootValue = -1,
                    ScaleType = scaleType,
                    Type = "gantt",
                    Tasks = q2,
                    Dependencies = depDa,
                    FilterRow = filtrw,
                    Sorting = srt,
                    StripLines = stripLineCollection,
                    TaskListWidth = CalculateTaskPanelWidth(),
                    Columns = tasksCol,
                    Toolbar = toolbarItems,
                    EnterpriceIcons = enterpriceIcons,
                    ScaleTypeRange = strange,
                    Editing = editing,
                    IsDataWorkBench = showWorkbenchBtn,
                    TypeOfChart = "gantt",
                    Export = new Exp()
                    {
                        Enabled = false,
                        FileName = presObjectCaption
                    },
                    NoDataText = Tr.Translate(AlfaUIControlTexts.NoData),
                    SelectedRowKey = this.diagram.SelectedItem,
                    DependencyTypeDataSource = depArr,
                    IsReadonlyDependency = true,
                    DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                    IsFiscalYear = this.diagram.IsFiscalYear,
                    FiscalYearStartMonth = this.diagram.FiscalYearStartMonth
                };

                // The context menu is always switched off for this chart.
                ganttModel.ContextMenu = new ContextMenu()
                {
                    Enabled = false
                };

            }
            return ganttModel;
        }

        /// <summary>
        /// Uses TaskPanelSize when it is set, parsed as an integer, so a non-numeric value throws
        /// FormatException; otherwise it uses CaptionWidth. It needs a diagram to be set.
        /// </summary>
        private int CalculateTaskPanelWidth()
        {
            int taskPanelWidth = 0;
            if (string.IsNullOrEmpty(this.diagram.TaskPanelSize))
            {
                taskPanelWidth = this.diagram.CaptionWidth;
            }
            else
            {
                taskPanelWidth = Convert.ToInt32(this.diagram.TaskPanelSize);
            }
            return taskPanelWidth;
        }
        /// <summary>
        /// Copies Width and SortOrder from each saved diagram column onto the first task column
        /// with the same DataField. The navigation icon column is never changed, and with no saved
        /// columns nothing happens.
        /// </summary>
        private void UpdateClientSettings(List<TaskColumn> tc)
        {
            if (this.diagram.Columns != null && this.diagram.Columns.Count > 0)
            {
                for (int i = 0; i < this.diagram.Columns.Count; i++)
                {
                    for (int j = 0; j < tc.Count(); j++)
                    {
                        if (this.diagram.Columns[i].DataField == tc[j].DataField && this.diagram.Columns[i].DataField != "navicon")
                        {
                            tc[j].Width = this.diagram.Columns[i].Width;
                            tc[j].SortOrder = this.diagram.Columns[i].SortOrder;
                            break;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Writes the image as aGuid.png into the small-icons folder unless that file already
        /// exists, and returns the file's full physical path either way. A null image returns an
        /// empty string. The image is disposed only when it is written, so when the file already
        /// exists the caller still owns it.
        /// </summary>
        protected string SaveBitmap(System.Drawing.Image aBmp, string aGuid)
        {
            string result = "";
            if (aBmp != null)
            {
                string fileName = aGuid + ".png";
                string file = AlfaRunTimeEnv.SmallIconsPhysPath + "\\" + fileName;
                if (!File.Exists(file))
                {
                    using (FileStream fs = System.IO.File.Create(file))
                    {
                        aBmp.Save(fs, ImageFormat.Png);
                        aBmp.Dispose();
                    }
                }
                result = file;
            }
            return (result);
        }

        /// <summary>
        /// Resolves the item's icon and writes it once as its icon name plus .png into the
        /// small-icons folder. It then returns the icon's path and a width and height style from
        /// the icon info lookup. A missing icon returns two empty strings, which the caller treats
        /// as no icon.
        /// </summary>
        protected (string, string) GetMilestoneImage(AlfaGanttItem anItem)
        {
            string path = string.Empty;
            string filename = string.Empty;
            AlfaIcon icon = ms.IconManager.GetIcon(anItem.Icon);
            if (icon == null)
                return (string.Empty, string.Empty);
            // The icon image is copied into a new Bitmap, which is saved and released inside this
            // using block.
            using (Bitmap bitmap = new Bitmap(icon.Image))
            {
                if (bitmap != null)
                {
                    filename = icon.Name + ".png";
                    path = AlfaRunTimeEnv.SmallIconsPhysPath + "\\" + filename;
                    if (!File.Exists(path))
                    {
                        using (FileStream fs = System.IO.File.Create(path))
                        {
                            bitmap.Save(fs, ImageFormat.Png);
                        }
                    }
                    bitmap!.Dispose();
                }
            }
            DSIconInfo iconInfo = ms.GetIconInfoByIconName(icon.Name, AlfaIconType.Small);
            return (iconInfo.picPath, "width: " + iconInfo.width + "px; height: " + iconInfo.height + "px");
        }
        /// <summary>
        /// Returns 'path$width: Wpx; height: Hpx' for the row's reference. It returns an empty
        /// string when the reference is not in the dictionary or its info is null, and the caller
        /// splits the result on '$'.
        /// </summary>
        protected string GetIconImage(IDictionary<AlfaReference, DSIconInfo> anIconsDetails, AlfaGanttDiagramRow aRow)
        {
            string res = string.Empty;
            if (!anIconsDetails.ContainsKey(aRow.RefImage.Reference))
                return res;

            DSIconInfo iconInfo = anIconsDetails[aRow.RefImage.Reference];
            if (iconInfo != null)
                res = iconInfo.picPath + "$width: " + iconInfo.width + "px; height: " + iconInfo.height + "px";
            return res;
        }
    }
}
