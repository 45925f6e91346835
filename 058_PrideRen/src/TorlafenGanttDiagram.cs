/*
 * Holds the state of a Gantt chart: its date range, time unit and per-unit pixel widths, colors,
 * fonts, rows and the connections between items, and writes them to XML. The rows list also serves
 * as the flat display list. It holds the top-level rows, and after each expanded row come its
 * visible descendants in pre-order. ExpandRow, CollapseRow and their bulk variants keep this list
 * in step with each row's expanded flag. GetAllRowsRecursive and FindItemByID start only from
 * level-0 entries and recurse through each row's own children, so they also reach collapsed
 * descendants. WriteXml numbers everything through SetItemsID before writing, so the written IDs
 * match what FindItemByID searches for.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen.DataWorkbench;
using MibeNor.Model.GanttClientSideStateModel;

namespace PrideRen;

public class AlfaGanttDiagram
{
    /// <summary>
    /// Running ID counter: SetItemsID resets it to -1 and leaves it at the last ID it assigned.
    /// </summary>
    public int anId = -1;
    private DateTime begin = new DateTime();
    private DateTime end = new DateTime();
    private bool bTree = false;
    private string guid = AlfaGuid.New();
    /// <summary>
    /// Flat display list of top-level rows plus the visible descendants of expanded rows, kept in
    /// order by ExpandRow and CollapseRow.
    /// </summary>
    private AlfaGanttDiagramRowArray rows = new AlfaGanttDiagramRowArray();
    /// <summary>
    /// Links between items, numbered after all rows in SetItemsID and searched last in
    /// FindItemByID.
    /// </summary>
    private AlfaGanttConnectionArray connections = new AlfaGanttConnectionArray();
    private int captionWidth = 120;
    private Color yearSepColor = Color.GhostWhite;
    private Color quarterSepColor = Color.WhiteSmoke;
    private Color monthSepColor = Color.WhiteSmoke;
    private Color curTimeColor = Color.Black;
    private AlfaGanttTimeUnit timeUnit = AlfaGanttTimeUnit.Month;
    private string caption = Tr.Translate("Objects");
    private Font captionFont = null;
    private Font itemFont = null;
    private DateTime curTime = DateTime.Now;
    private int defCharWidth = 8;
    private bool bInlineNavigation = false;
    private int treeLevel = -1;
    private AlfaGuiScheme guiScheme;
    private bool bHasLifeCycle = false;
    private bool bHasHierarchy = false;
    private AlfaDataWorkbench dw;
    private string taskPanelSize;

    public bool IsFiscalYear { get => isFiscalYear; set => isFiscalYear = value; }
    public double FiscalYearStartMonth { get => fiscalYearStartMonth; set => fiscalYearStartMonth = value; }

    /// <summary>
    /// Pixel width of one time unit on the timeline, chosen by GetPixelsInUnit according to
    /// TimeUnit; with these defaults a month is 28 pixels wide.
    /// </summary>
    private int yearUnitSize = 38;
    private int quarterUnitSize = 20;
    private int monthUnitSize = 28;
    private int weekUnitSize = 20;
    private int dayUnitSize = 20;
    private string selectedItem = "";

    private bool isFiscalYear = false;
    private double fiscalYearStartMonth = 0;

    public string TaskPanelSize {
        get => taskPanelSize;
        set => taskPanelSize = value;
    }

    public string SelectedItem
    {
        get => selectedItem;
        set => selectedItem = value;
    }

    private List<GanttColumnClientSideState> columns = new();

    public List<GanttColumnClientSideState> Columns
    {
        get => columns;
        set => columns = value;
    }

    public AlfaDataWorkbench DW
    {
        get => dw;
        set => dw = value;
    }
    public Font CaptionFont { get => captionFont; set => captionFont = value; }
    public Font ItemFont { get => itemFont; set => itemFont = value; }
    public AlfaGanttStyle GanttStyle { get; set; }
    public int DefCharWidth
    {
        get { return defCharWidth; }
        set { defCharWidth = value; }
    }
    public bool IsTree
    {
        get { return bTree; }
        set { bTree = value; }
    }
    public int TreeLevel
    {
        get { return treeLevel; }
        set { treeLevel = value; }
    }
    public AlfaGanttTimeUnit TimeUnit
    {
        get { return timeUnit; }
        set { timeUnit = value; }
    }
    public int CaptionWidth
    {
        get { return captionWidth; }
        set { captionWidth = value; }
    }
    public AlfaGanttDiagramRowArray Rows => rows;
    public AlfaGanttConnectionArray Connections => connections;

    /// <summary>
    /// Builds a new list on every read by walking the whole row tree.
    /// </summary>
    public AlfaGanttDiagramRowArray AllRows => GetAllRowsRecursive();
    public DateTime Begin
    {
        get { return begin; }
        set { begin = value; }
    }
    public DateTime End
    {
        get { return end; }
        set { end = value; }
    }
    public bool InlineNavigation
    {
        get { return bInlineNavigation; }
        set { bInlineNavigation = value; }
    }

    public Color YearSeparatorColor
    {
        get { return yearSepColor; }
        set { yearSepColor = value; }
    }
    public Color QuarterSeparatorColor
    {
        get { return quarterSepColor; }
        set { quarterSepColor = value; }
    }
    public Color MonthSeparatorColor
    {
        get { return monthSepColor; }
        set { monthSepColor = value; }
    }
    public Color CurrentTimeColor
    {
        get { return curTimeColor; }
        set { curTimeColor = value; }
    }

    public DateTime CurrentTime
    {
        get { return curTime; }
        set { curTime = value; }
    }

    public string Caption
    {
        get { return caption; }
        set { caption = value; }
    }

    public int YearUnitSize
    {
        get { return yearUnitSize; }
        set { yearUnitSize = value; }
    }

    public int QuarterUnitSize
    {
        get { return quarterUnitSize; }
        set { quarterUnitSize = value; }
    }
    public int MonthUnitSize
    {
        get { return monthUnitSize; }
        set { monthUnitSize = value; }
    }
    public int WeekUnitSize
    {
        get { return weekUnitSize; }
        set { weekUnitSize = value; }
    }
    public int DayUnitSize
    {
        get { return dayUnitSize; }
        set { dayUnitSize = value; }
    }
    /// <summary>
    /// Rows and connections created later receive this scheme; the parameterless constructor leaves
    /// it unset.
    /// </summary>
    public AlfaGanttDiagram(AlfaGuiScheme aGuiScheme)
    {
        guiScheme = aGuiScheme;
        GanttStyle = AlfaGanttStyle.DetailedGantt;
    }
    public AlfaGanttDiagram()
    {
        GanttStyle = AlfaGanttStyle.DetailedGantt;
    }
    
    public bool HasLifeCycle { get => bHasLifeCycle; set => bHasLifeCycle = value; }
    public bool HasHierarchy { get => bHasHierarchy; set => bHasHierarchy = value; }
    public bool bShowToolbar { get; set; }

    /// <summary>
    /// Releases both fonts, every entry of the display list and every connection.
    /// </summary>
    public void Dispose()
    {
        if (captionFont != null)
            captionFont.Dispose();
        if (itemFont != null)
            itemFont.Dispose();
        for (int i = 0; i < rows.Count; i++)
            rows[i].Dispose();
        for (int i = 0; i < connections.Count; i++)
            connections[i].Dispose();
    }
    public AlfaGanttDiagramRow GetRow(int i)
    {
        return rows[i];
    }
    /// <summary>
    /// The new connection gets its ID only at the next SetItemsID call.
    /// </summary>
    public AlfaGanttConnection CreateConnection(AlfaGanttItem aFromItem, AlfaGanttItem aToItem)
    {
        AlfaGanttConnection newConn = new AlfaGanttConnection(guiScheme, aFromItem, aToItem);
        connections.Add(newConn);
        return newConn;
    }
    /// <summary>
    /// Each overload appends a top-level row at the end of the display list; its level stays 0 and
    /// it has no parent, which EnumerateLevels treats as a root.
    /// </summary>
    public AlfaGanttDiagramRow CreateRow()
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme);
        rows.Add(newRow);
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(AlfaRefImage anObjRef)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, anObjRef);
        rows.Add(newRow);
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(AlfaRefImage anObjRef, DateTime aBegin, DateTime anEnd)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, anObjRef, aBegin, anEnd);
        rows.Add(newRow);
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(AlfaRefImage anObjRef, DateTime aBegin, DateTime anEnd, Color anItemBackColor)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, anObjRef, aBegin, anEnd, anItemBackColor);
        rows.Add(newRow);
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(string aCaption, string anAnchor, DateTime aBegin, DateTime anEnd)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, aCaption, anAnchor, aBegin, anEnd);
        rows.Add(newRow);
        return newRow;
    }
    /// <summary>
    /// Marks the row expanded and splices in what is now visible right after it: its children and,
    /// for any child already flagged expanded, that child's visible descendants, all in pre-order.
    /// Example: a row at index 2 with children A and B, where A is expanded with child A1, gets [A,
    /// A1, B] inserted at 3, 4 and 5. An already expanded row returns at once, so nothing is
    /// inserted twice.
    /// </summary>
    public void ExpandRow(int index)
    {
        AlfaGanttDiagramRow row = rows[index];
        if (row.IsExpanded)
            return;
        row.Expand();
        AlfaGanttDiagramRowArray rowsToExpand = new AlfaGanttDiagramRowArray();
        row.GetVisibleRows(rowsToExpand);
        for (int i = 0; i < rowsToExpand.Count; i++)
        {
            // When the row is last, the first child is appended; after that the count has grown,
            // and index + i + 1 equals the count, which Insert also treats as appending.
            if (index == (rows.Count - 1))
                rows.Add(rowsToExpand[i]);
            else
                rows.Insert(index + i + 1, rowsToExpand[i]);
        }
    }
    /// <summary>
    /// Expands one unexpanded parent per pass and then restarts the scan, because each expansion
    /// inserts rows and shifts the indices after it. Stops after a pass finds no row with
    /// HasChildren set and IsExpanded clear, so it depends on the HasChildren flags set by
    /// CreateRow on a row or by RescanRowsTree.
    /// </summary>
    public void ExpandAllRows()
    {
        bool bContinue;
        do
        {
            int lastIndex = rows.Count;
            bContinue = false;
            for (int i = (lastIndex - 1); i >= 0; i--)
            {
                AlfaGanttDiagramRow row = rows[i];
                if (row.HasChildren && !row.IsExpanded)
                {
                    ExpandRow(i);
                    bContinue = true;
                    break;
                }
            }
        } while (bContinue);
    }
    /// <summary>
    /// The count must be taken before Collapse, because GetVisibleRowsCount returns 0 for a
    /// collapsed row. Descendants keep their own expanded flags, so a later ExpandRow brings back
    /// the same nested view.
    /// </summary>
    public void CollapseRow(int index)
    {
        AlfaGanttDiagramRow row = rows[index];
        if (!row.HasChildren || !row.IsExpanded)
            return;
        int childCount = row.GetVisibleRowsCount();
        row.Collapse();
        // Removes from the highest index down so the lower indices stay valid; example: index 2
        // with 3 visible descendants removes 5, then 4, then 3.
        for (int i = (index + childCount); i > index; i--)
        {
            row = rows[i];
            row.ClearVisuals();
            rows.RemoveAt(i);
        }
    }
    /// <summary>
    /// Walks backwards because CollapseRow only removes entries after i, so entries still to visit
    /// do not shift. CollapseDeep then clears every descendant's expanded flag, so a later
    /// expansion shows only direct children.
    /// </summary>
    public void CollapseAllRows()
    {
        for (int i = rows.Count - 1; i >= 0; i--)
        {
            AlfaGanttDiagramRow row = (AlfaGanttDiagramRow)rows[i];
            if (row.Level == 0 && row.HasChildren)
            {
                CollapseRow(i);
                row.CollapseDeep();
            }
        }
    }
    public void ToggleRow(int index)
    {
        if (rows[index].IsExpanded)
            CollapseRow(index);
        else
            ExpandRow(index);
    }
    /// <summary>
    /// Checks only rows currently in the display list and returns the first whose items contain the
    /// item, or null; rows under a collapsed parent are not checked.
    /// </summary>
    public AlfaGanttDiagramRow FindRowForItem(AlfaGanttItem anItem)
    {
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            if (row.Items.IndexOf(anItem) != -1)
                return row;
        }
        return null;
    }
    /// <summary>
    /// Reassigns Level across each tree whose root has no parent and returns the deepest level;
    /// root, child and grandchild give 2, and an empty diagram gives 0.
    /// </summary>
    public int EnumerateLevels()
    {
        int maxLevel = 0;
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            if (row.Parent == null)
            {
                int level = row.EnumerateLevels(0);
                if (maxLevel < level)
                    maxLevel = level;
            }
        }
        return maxLevel;
    }
    /// <summary>
    /// Starting only from level-0 entries keeps expanded descendants, which also sit in the display
    /// list, from being added twice; the result is in pre-order and includes collapsed rows.
    /// </summary>
    public AlfaGanttDiagramRowArray GetAllRowsRecursive()
    {
        AlfaGanttDiagramRowArray tmp = new AlfaGanttDiagramRowArray();
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            if (row.Level == 0)
            {
                tmp.Add(row);
                row.GetAllRowsRecursive(tmp);
            }
        }
        return tmp;
    }
    /// <summary>
    /// Numbers in pre-order with one shared counter: each display-list entry takes the next ID and
    /// passes the counter into its subtree, and connections follow. Example: one row with one item
    /// plus one connection gives row 0, item 1 and connection 2.
    /// </summary>
    public void SetItemsID()
    {
        anId = -1;
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            anId++;
            row.SetID(ref anId);
        }
        for (int i = 0; i < connections.Count; i++)
        {
            AlfaGanttConnection conn = connections[i];
            anId++;
            conn.ID = anId;
        }
    }
    /// <summary>
    /// Searches the subtrees of level-0 rows first (each row, its child subtrees, then its items),
    /// then the connections, and returns null if nothing matches. The parameter hides the anId
    /// field, and the IDs come from the last SetItemsID call.
    /// </summary>
    public AlfaGanttItemBase FindItemByID(int anId)
    {
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            if (row.Level == 0)
            {
                AlfaGanttItemBase tmp = row.FindItemByID(anId);
                if (tmp != null)
                    return tmp;
            }
        }
        for (int i = 0; i < connections.Count; i++)
        {
            AlfaGanttConnection conn = connections[i];
            if (conn.ID == anId)
                return conn;
        }
        return null;
    }
    /// <summary>
    /// Rebuilds Level and HasChildren from the actual child lists: each display-list entry gets
    /// level 0 and its descendants get their parent's level plus one.
    /// </summary>
    public void RescanRowsTree()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            row.Level = 0;
            row.HasChildren = row.Rows.Count > 0;
            RescanRowsTree(row);
        }
    }
    private void RescanRowsTree(AlfaGanttDiagramRow aParentRow)
    {
        for (int i = 0; i < aParentRow.Rows.Count; i++)
        {
            var row = aParentRow.Rows[i];
            row.Level = aParentRow.Level + 1;
            row.HasChildren = row.Rows.Count > 0;
            RescanRowsTree(row);
        }
    }
    /// <summary>
    /// IDs are reassigned first so the ID attributes written by rows and items are current.
    /// Attributes written with literal values, such as row height 19, step width 20 and most
    /// colors, do not come from this diagram's properties.
    /// </summary>
    public void WriteXml(AlfaXmlWriter wr)
    {
        SetItemsID();
        wr.WriteStartElement("Gantt");
        wr.WriteAttributeString("StartDate", XmlConvert.ToString(begin, XmlDateTimeSerializationMode.Unspecified));
        wr.WriteAttributeString("EndDate", XmlConvert.ToString(end, XmlDateTimeSerializationMode.Unspecified));
        wr.WriteAttributeString("CurrentTime", XmlConvert.ToString(curTime, XmlDateTimeSerializationMode.Unspecified));
        wr.WriteAttributeString("RowHight", XmlConvert.ToString(19));
        wr.WriteAttributeString("Step", Enum.GetName(typeof(AlfaGanttTimeUnit), timeUnit));
        wr.WriteAttributeString("StepWidth", XmlConvert.ToString(20));
        wr.WriteAttributeString("CalenderBackColor", ColorTranslator.ToHtml(Color.WhiteSmoke));
        wr.WriteAttributeString("CalenderTextColor", ColorTranslator.ToHtml(Color.Black));
        wr.WriteAttributeString("CalenderGridColor", ColorTranslator.ToHtml(Color.LightGray));
        wr.WriteAttributeString("YearSeparatorColor", ColorTranslator.ToHtml(yearSepColor));
        wr.WriteAttributeString("QuaterSeparatorColor", ColorTranslator.ToHtml(quarterSepColor));
        wr.WriteAttributeString("MonthSeparatorColor", ColorTranslator.ToHtml(monthSepColor));
        wr.WriteAttributeString("CurrentTimeColor", ColorTranslator.ToHtml(curTimeColor));
        wr.WriteAttributeString("Caption", caption);
        wr.WriteAttributeString("CaptionBackColor", ColorTranslator.ToHtml(Color.WhiteSmoke));
        wr.WriteAttributeString("CaptionTextColor", ColorTranslator.ToHtml(Color.WhiteSmoke));
        wr.WriteAttributeString("HeaderWidth", XmlConvert.ToString(captionWidth));
        wr.WriteAttributeString("HeaderBackColor", ColorTranslator.ToHtml(Color.LightGray));
        wr.WriteAttributeString("HeaderTextColor", ColorTranslator.ToHtml(Color.Black));
        wr.WriteAttributeString("HeaderGridColor", ColorTranslator.ToHtml(Color.Gray));
        wr.WriteAttributeString("GanttBackColor", ColorTranslator.ToHtml(Color.White));
        wr.WriteAttributeString("GanttGridColor", ColorTranslator.ToHtml(Color.LightGray));
        wr.WriteAttributeString("ItemBackColor", ColorTranslator.ToHtml(Color.Olive));
        wr.WriteAttributeString("ItemTextColor", ColorTranslator.ToHtml(Color.Black));
        wr.WriteAttributeString("SelectedItem", XmlConvert.ToString(2));

        // Each entry writes itself, with its nested rows and items as child elements.
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            row.WriteXml(wr);
        }

        wr.WriteEndElement();
    }
    /// <summary>
    /// Returns the configured width for the current time unit; with the defaults Month gives 28 and
    /// Year 38, and a unit with no case falls back to 20.
    /// </summary>
    public int GetPixelsInUnit()
    {
        int anUnitWidth = 20;

        switch(timeUnit)
        {
            case AlfaGanttTimeUnit.Year:
                {
                    anUnitWidth = yearUnitSize;
                    break;
                }
            case AlfaGanttTimeUnit.Quarter:
                {
                    anUnitWidth = quarterUnitSize;
                    break;
                }
            case AlfaGanttTimeUnit.Month:
                {
                    anUnitWidth = monthUnitSize;
                    break;
                }
            case AlfaGanttTimeUnit.Week:
                {
                    anUnitWidth = weekUnitSize;
                    break;
                }
            case AlfaGanttTimeUnit.Day:
                {
                    anUnitWidth = dayUnitSize;
                    break;
                }
            default:
                {
                    anUnitWidth = 20;
                    break;
                }
        }

        return anUnitWidth;
    }
}
