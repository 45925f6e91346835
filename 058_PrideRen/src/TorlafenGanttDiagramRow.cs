/*
 * Models one row of the Gantt chart: a caption and reference, the item bars drawn on it, and a
 * tree of child rows with parent links and levels. The constructors chain, each variant building
 * on the previous one, and the CreateRow overloads attach children with their parent, level and
 * HasChildren set. The expanded flag lives here, while the diagram keeps its flat display list in
 * step using GetVisibleRows and GetVisibleRowsCount. SetID, FindItemByID and WriteXml all walk in
 * the same order: this row first, then the child subtrees, then the items.
 */
using System;
using System.Drawing;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace PrideRen;

public class AlfaGanttDiagramRow : AlfaGanttItemBase
{
    public string Picture { get; set; } = string.Empty;
    /// <summary>
    /// Child rows; each CreateRow overload sets the new child's parent and level.
    /// </summary>
    private readonly AlfaGanttDiagramRowArray rows = new AlfaGanttDiagramRowArray();
    private readonly AlfaGanttItemArray items = new AlfaGanttItemArray();

    private string caption = "";
    private string anchor = "";
    private int level = 0;
    private bool bExpanded = false;
    private bool bHasChildren = false;
    private Color color = Color.Transparent;
    private Color textColor = Color.Empty;
    private Font captionFont = null;
    private int index = 0;
    private int dsRowIndex = -1;
    private QuanoLix.TextOrientation textOrientation;
    private AlfaGanttDiagramRow parent = null;
    private bool isReadOnly = false;

    /// <summary>
    /// The caption starts as the reference's image text, and the text color starts as the scheme's
    /// application font color.
    /// </summary>
    public AlfaGanttDiagramRow(AlfaGuiScheme aGuiScheme, AlfaCore.AlfaRefImage aRefImage = null)
        : base(aGuiScheme, aRefImage)
    {
        if (aRefImage != null)
            caption = aRefImage.Image;
        this.textColor = guiScheme.AppFontColor;

    }
    /// <summary>
    /// Adds one item spanning the given dates, with a back-reference to this row.
    /// </summary>
    public AlfaGanttDiagramRow(AlfaGuiScheme aGuiScheme, AlfaRefImage anObject, DateTime aBegin, DateTime anEnd)
        : this(aGuiScheme, anObject)
    {
        if (anObject != null)
            caption = anObject.Image;
        AlfaGanttItem newItem = new AlfaGanttItem(aGuiScheme, aBegin, anEnd);
        newItem.Row = this;
        items.Add(newItem);
    }
    /// <summary>
    /// Chains with a null reference, then takes the caption and anchor from the arguments.
    /// </summary>
    public AlfaGanttDiagramRow(AlfaGuiScheme aGuiScheme, string aCaption, string anAnchor,  DateTime aBegin, DateTime anEnd)
        : this(aGuiScheme, null, aBegin, anEnd)
    {
        caption = aCaption;
        anchor = anAnchor;
    }
    /// <summary>
    /// Relies on the chained constructor having created the single item, which gets the color.
    /// </summary>
    public AlfaGanttDiagramRow(AlfaGuiScheme aGuiScheme, AlfaRefImage anObject, DateTime aBegin, DateTime anEnd, Color anItemBackColor)
        : this(aGuiScheme, anObject, aBegin, anEnd) => (items[0]).BackColor = anItemBackColor;

    public bool IsReadOnly { get => isReadOnly; set => isReadOnly = value; }

    public Font CaptionFont { get => captionFont; set => captionFont = value; }

    public int Index { get => index; set => index = value; }
    public int DSRowIndex { get => dsRowIndex; set => dsRowIndex = value; }
    public string Caption
    {
        get { return caption; }
        set { caption = value; }
    }
    /// <summary>
    /// Falls back to the caption and then to the reference's image text only when the hint is the
    /// empty string; a null hint is returned as it is.
    /// </summary>
    override public string Hint
    {
        get
        {
            string s = hint;
            if (s == "")
            {
                s = caption;
                if (s == "" && refImage != null)
                    s = refImage.Image;
            }
            return s;
        }
        set { hint = value; }
    }
    public Color Color
    {
        get { return color; }
        set { color = value; }
    }
    public Color TextColor
    {
        get { return textColor; }
        set { textColor = value; }
    }
    public string Anchor
    {
        get { return anchor; }
        set { anchor = value; }
    }
    public AlfaGanttItemArray Items => items;
    public AlfaGanttDiagramRowArray Rows => rows;
    public int Level
    {
        get { return level; }
        set { level = value; }
    }
    public bool IsExpanded
    {
        get { return bExpanded; }
        set { bExpanded = value; }
    }
    public bool HasChildren
    {
        get { return bHasChildren; }
        set { bHasChildren = value; }
    }
    /// <summary>
    /// Disposes the caption font, the whole child subtree and the items before the base.
    /// </summary>
    public override void Dispose()
    {
        if (captionFont != null)
            captionFont.Dispose();
        for (int i = 0; i < rows.Count; i++)
            rows[i].Dispose();
        for (int i = 0; i < items.Count; i++)
            items[i].Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Adds the reference of each collapsed row that has children and goes no deeper there; an
    /// expanded row passes the call to its children, and a leaf row adds nothing.
    /// </summary>
    public void GetCollapsedRows(AlfaRefArray refs)
    {
        if (rows != null && rows.Count > 0)
        {
            if (!bExpanded)
            {
                refs.Add(refImage.Reference);
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    rows[i].GetCollapsedRows(refs);
                }
            }
        }
    }
    public AlfaGanttDiagramRow GetRow(int i)
    {
        return rows[i];
    }
    /// <summary>
    /// Marks this row as having children but leaves its expanded flag unchanged.
    /// </summary>
    public AlfaGanttDiagramRow CreateRow()
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme);
        rows.Add(newRow);
        newRow.parent = this;
        newRow.level = level + 1;
        bHasChildren = true;
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(AlfaRefImage anObjRef)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, anObjRef);
        rows.Add(newRow);
        newRow.parent = this;
        newRow.level = level + 1;
        bHasChildren = true;
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(AlfaRefImage anObjRef, DateTime aBegin, DateTime anEnd)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, anObjRef, aBegin, anEnd);
        rows.Add(newRow);
        newRow.parent = this;
        newRow.level = level + 1;
        bHasChildren = true;
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(AlfaRefImage anObjRef, DateTime aBegin, DateTime anEnd, Color anItemBackColor)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, anObjRef, aBegin, anEnd, anItemBackColor);
        rows.Add(newRow);
        newRow.parent = this;
        newRow.level = level + 1;
        bHasChildren = true;
        return newRow;
    }
    public AlfaGanttDiagramRow CreateRow(string aCaption, string anAnchor, DateTime aBegin, DateTime anEnd)
    {
        AlfaGanttDiagramRow newRow = new AlfaGanttDiagramRow(guiScheme, aCaption, anAnchor, aBegin, anEnd);
        rows.Add(newRow);
        newRow.parent = this;
        newRow.level = level + 1;
        bHasChildren = true;
        return newRow;
    }
    /// <summary>
    /// Returns this row followed by all its descendants in pre-order, whatever their expanded
    /// state.
    /// </summary>
    public AlfaGanttDiagramRowArray GetAllChildRows()
    {
        AlfaGanttDiagramRowArray tmp = new AlfaGanttDiagramRowArray();
        tmp.Add(this);
        if (rows != null)
            GetAllRowsRecursive(tmp);
        return tmp;
    }
    internal void GetAllRowsRecursive(AlfaGanttDiagramRowArray tmp)
    {
        if (rows != null)
            for (int i = 0; i < rows.Count; i++)
            {
                tmp.Add(rows[i]);
                rows[i].GetAllRowsRecursive(tmp);
            }
    }
    public AlfaGanttDiagramRow Parent
    {
        get { return parent; }
        set { parent = value; }
    }
    public QuanoLix.TextOrientation TextOrientation
    {
        get { return textOrientation; }
        set { textOrientation = value; }
    }
    /// <summary>
    /// Expand and Collapse only set the flag; the diagram inserts or removes the display-list
    /// entries.
    /// </summary>
    internal void Expand()
    {
        bExpanded = true;
    }
    internal void Collapse()
    {
        bExpanded = false;
    }
    /// <summary>
    /// Clears the flag across the whole subtree, so a later expansion shows only direct children.
    /// </summary>
    internal void CollapseDeep()
    {
        bExpanded = false;
        if (rows != null)
            for (int i = 0; i < rows.Count; i++)
                rows[i].CollapseDeep();
    }
    /// <summary>
    /// Appends in pre-order each descendant reached through expanded rows; a collapsed row adds
    /// nothing, and the diagram relies on this when splicing rows in.
    /// </summary>
    internal void GetVisibleRows(AlfaGanttDiagramRowArray anArray)
    {
        if (rows == null)
            return;
        if (!bExpanded)
            return;
        for (int i = 0; i < rows.Count; i++)
        {
            anArray.Add(rows[i]);
            rows[i].GetVisibleRows(anArray);
        }
    }
    /// <summary>
    /// Counts exactly what GetVisibleRows would collect; example: an expanded row with two
    /// children, the first of them expanded with three of its own, gives 2 + 3 = 5.
    /// </summary>
    internal int GetVisibleRowsCount()
    {
        if (rows == null)
            return 0;
        if (!bExpanded)
            return 0;
        int tmp = rows.Count;
        for (int i = 0; i < rows.Count; i++)
            tmp += rows[i].GetVisibleRowsCount();
        return tmp;
    }
    /// <summary>
    /// This row takes the counter's current value, then each child subtree is numbered, and the
    /// items come last; the counter ends at the last ID used so the caller can continue from it.
    /// </summary>
    public void SetID(ref int anId)
    {
        id = anId;
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttDiagramRow row = rows[i];
            anId++;
            row.SetID(ref anId);
        }
        for (int i = 0; i < items.Count; i++)
        {
            AlfaGanttItem item = items[i];
            anId++;
            item.ID = anId;
        }
    }
    /// <summary>
    /// Searches in the order SetID numbers: this row, then the child subtrees, then the items;
    /// returns null if nothing matches.
    /// </summary>
    public AlfaGanttItemBase FindItemByID(int anId)
    {
        if (id == anId)
            return this;
        for (int i = 0; i < rows.Count; i++)
        {
            AlfaGanttItemBase tmp = rows[i].FindItemByID(anId);
            if (tmp != null)
                return tmp;
        }
        for (int i = 0; i < items.Count; i++)
        {
            AlfaGanttItem item = items[i];
            if (item.ID == anId)
                return item;
        }
        return null;
    }
    /// <summary>
    /// Child rows are written before the items, so the XML nests in the same shape as the tree.
    /// </summary>
    public void WriteXml(AlfaXmlWriter wr)
    {
        wr.WriteStartElement("GanttRow");
        wr.WriteAttributeString("ID", XmlConvert.ToString(id));
        wr.WriteAttributeString("Reference", refImage.Reference.ToString());
        wr.WriteAttributeString("Text", caption);
        wr.WriteAttributeString("BackColor", ColorTranslator.ToHtml(color));
        wr.WriteAttributeString("TextColor", ColorTranslator.ToHtml(textColor));
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            row.WriteXml(wr);
        }
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            item.WriteXml(wr);
        }
        wr.WriteEndElement();
    }
    /// <summary>
    /// Sets this row's level and returns the deepest level in its subtree, or aLevel for a leaf.
    /// </summary>
    internal int EnumerateLevels(int aLevel)
    {
        level = aLevel;
        int maxLevel = aLevel;
        if (rows != null)
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                int rowLevel = row.EnumerateLevels(level + 1);
                if (maxLevel < rowLevel)
                    maxLevel = rowLevel;
            }
        return maxLevel;
    }

    /// <summary>
    /// Resets X to 0 after the base applies the offset, so horizontal scrolling does not move the
    /// row's rectangles.
    /// </summary>
    public override void OffsetToScroll(Size offset)
    {
        base.OffsetToScroll(offset);
        rect.X = 0;
        this.visualRect.X = 0;
    }

    /// <summary>
    /// CollapseRow calls this for each row it removes; it empties the row's visual rectangle and
    /// those of its items.
    /// </summary>
    public void ClearVisuals()
    {
        visualRect = Rectangle.Empty;
        for (int i = 0; i < items.Count; i++)
            items[i].VisualRect = Rectangle.Empty;
    }
}
