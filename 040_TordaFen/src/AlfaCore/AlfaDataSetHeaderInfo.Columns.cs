/*
 * Models a column header as a tree. Each node holds display settings such as caption, fonts,
 * widths, alignment, visibility and several rectangles, plus a list of child columns. Recursive
 * methods walk the tree downward to find, remove, recolour, hide, size or hit-test nodes. The
 * parent link, set whenever a child is created, copied or read, lets GetTopParent, GetParent and
 * GetColumnTopOffset walk upward. Leaf ("end") columns carry the real widths, and RescanRectangle
 * sums them into each group header. PutIntoBuffer and GetFromBuffer write and read the same fields
 * in the same order, and AlfaDataSetColInfoArray adds lookup, leaf-collection and recursive sort
 * helpers to a plain list.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;

using HorizontalAlignment = QuanoLix.HorizontalAlignment;
using CheckBoxStyle = QuanoLix.CheckBoxStyle;

namespace AlfaCore;

/// <summary>
/// One node of the header tree. The alignment, valueFormat, BgColor and FgColor members it uses are
/// not declared here but inherited from DsInfoBase.
/// </summary>
public class AlfaDataSetColInfo : DsInfoBase
{
    /// <summary>
    /// Joined with ColIndex by RunTimeId, so a column with index 12 gets the id "c_12".
    /// </summary>
    public const string RUNTIME_ID_PREFIX = "c_";
    /// <summary>
    /// Data column index. CreateColInfo(string) stores -1 here, and RemoveEmptyColumns drops every
    /// child whose index is still -1.
    /// </summary>
    private int iColIndex;
    private AlfaDataSet range;
    private QuanoLix.TextOrientation capOrientation;
    /// <summary>
    /// Null on a root node. It is never serialized; Copy and GetFromBuffer rebuild it for every
    /// child they create.
    /// </summary>
    private AlfaDataSetColInfo parent;
    private Font textFont;
    private Font captionFont;
    private AlfaDataSetColSubType subType;
    private bool bSelected;
    private bool bSelectable;
    /// <summary>
    /// Set by Copy when bSetSource is true, and serialized as a complete nested node with its own
    /// children.
    /// </summary>
    private AlfaDataSetColInfo source;
    private bool bCanHide;
    /// <summary>
    /// Tree depth as assigned by SetLevel: the node it is called on gets the argument and each
    /// generation below gets one more.
    /// </summary>
    private int level;
    private bool bCanCopy;
    private bool bCanPaste;
    private bool fixedWidth;
    private object tag;
    public bool bIntEnumColumn;

    private string showName = "";
    /// <summary>
    /// Default width is 32 and height is 1 unless a constructor or setter changes them.
    /// </summary>
    private int width = 32;
    private int height = 1;
    private HorizontalAlignment capAlignment = HorizontalAlignment.Center;
    private AlfaDataSetColInfoArray columns = new AlfaDataSetColInfoArray();
    private QuanoLix.AlfaAccessibility accessibility = QuanoLix.AlfaAccessibility.ReadWrite;
    private bool bTreeColumn = true;
    private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
    private string hint = "";
    /// <summary>
    /// Columns start read-only; only the constructors and CreateColInfo overloads taking a bool can
    /// create a writable one.
    /// </summary>
    private bool bReadOnly = true;
    private AlfaFilterArray filters = new AlfaFilterArray();
    private string objectSelector = "";
    private string placeholder = "";
    private bool bVisible = true;
    /// <summary>
    /// Layout rectangle. Hide sets its width to 0, and RescanRectangle overwrites a group node's
    /// width with the sum of its leaves.
    /// </summary>
    private Rectangle rectangle = new Rectangle(0, 0, 0, 0);
    /// <summary>
    /// Holds the size saved by Hide so that Unhide can restore it.
    /// </summary>
    private Rectangle copyRectangle = new Rectangle(0, 0, 0, 0);
    /// <summary>
    /// Hit-test rectangle used by GetFromPoint, exposed as RunTimeRectangle.
    /// </summary>
    private Rectangle rtRect = new Rectangle(0, 0, 0, 0);

    public AlfaQueryProperty QueryProperty { get; set; }
    public ValueChangeAction ValueChangeBehaviour { get; set; }

    /// <summary>
    /// Assigning true selects TriggerValueChanged; assigning false switches that behaviour off and
    /// leaves any other behaviour as it is.
    /// </summary>
    [Obsolete("TriggerValueChangedEvent property is obsolete. Use ValueChangeBehaviour = ValueChangeAction.TriggerValueChanged instead")]
    public bool TriggerValueChangedEvent
    {
        get { return this.ValueChangeBehaviour == ValueChangeAction.TriggerValueChanged; }
        set
        {
            if (value)
                this.ValueChangeBehaviour = ValueChangeAction.TriggerValueChanged;
            else if (this.ValueChangeBehaviour == ValueChangeAction.TriggerValueChanged)
                this.ValueChangeBehaviour = ValueChangeAction.None;
        }
    }

    public CheckBoxStyle BooleanStyle { get; set; }
    public bool HasFilter { get; set; } = true;
    public QuanoLix.InplaceEditChoicePresentationStyle ChoicePresentationStyle { get; set; } =
        QuanoLix.InplaceEditChoicePresentationStyle.None;

    /// <summary>
    /// Becomes true only through the CaptionAlignment setter. Copy and GetFromBuffer copy or read
    /// the flag itself so a transferred value does not count as set.
    /// </summary>
    public bool IsCaptionAlignmentExplicitlySet { get; private set; }

    public bool IsCaptionOrientationExplicitlySet { get; private set; }

    public AlfaDataSetColInfo()
    {
    }

    /// <summary>
    /// Every field not passed in keeps its declared default, including read-only true and width 32.
    /// </summary>
    public AlfaDataSetColInfo(string aShowName, int aColIndex)
    {
        showName = aShowName;
        iColIndex = aColIndex;
    }

    public AlfaDataSetColInfo(string aShowName, int aColIndex, int aWidth)
    {
        showName = aShowName;
        iColIndex = aColIndex;
        width = aWidth;
    }

    public AlfaDataSetColInfo(string aShowName, int aColIndex, int aWidth, bool aReadOnly)
    {
        showName = aShowName;
        iColIndex = aColIndex;
        width = aWidth;
        bReadOnly = aReadOnly;
    }

    public AlfaDataSetColInfo(string aShowName, int aColIndex, int aWidth, HorizontalAlignment anAlignment)
    {
        showName = aShowName;
        iColIndex = aColIndex;
        width = aWidth;
        // This sets the inherited cell alignment, not capAlignment, so the caption stays centered
        // and IsCaptionAlignmentExplicitlySet stays false.
        alignment = anAlignment;
    }

    /// <summary>
    /// Passes -1 as the index, so the new child counts as empty for RemoveEmptyColumns until a real
    /// ColIndex is assigned.
    /// </summary>
    public AlfaDataSetColInfo CreateColInfo(string aShowName)
    {
        return CreateColInfo(aShowName, -1);
    }

    /// <summary>
    /// Every CreateColInfo overload appends the new node to this node's columns and links it back
    /// as parent. The child's level stays 0 until SetLevel runs on an ancestor.
    /// </summary>
    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColNumber)
    {
        AlfaDataSetColInfo info = new AlfaDataSetColInfo(aShowName, aColNumber);

        columns.Add(info);
        info.parent = this;

        return info;
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColIndex, int aWidth)
    {
        AlfaDataSetColInfo info = new AlfaDataSetColInfo(aShowName, aColIndex, aWidth);

        columns.Add(info);
        info.parent = this;

        return info;
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColIndex, int aWidth, HorizontalAlignment anAlignment)
    {
        AlfaDataSetColInfo info = new AlfaDataSetColInfo(aShowName, aColIndex, aWidth, anAlignment);

        columns.Add(info);
        info.parent = this;

        return info;
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColIndex, int aWidth, bool bReadOnly)
    {
        AlfaDataSetColInfo info = new AlfaDataSetColInfo(aShowName, aColIndex, aWidth, bReadOnly);

        columns.Add(info);
        info.parent = this;

        return info;
    }

    /// <summary>
    /// Deep-copies anInfo into this node after Set has taken over the base-class state. Range,
    /// filters and child columns get new objects, while fonts and tag are assigned as the same
    /// references. The copied children are appended to the existing list.
    /// </summary>
    public void Copy(AlfaDataSetColInfo anInfo, bool bSetSource)
    {
        Set(anInfo);

        // bSetSource is passed on to the recursive child copies, so each copied child also points
        // at its own counterpart.
        if (bSetSource)
        {
            source = anInfo;
        }

        showName = anInfo.showName;
        iColIndex = anInfo.iColIndex;
        width = anInfo.width;
        height = anInfo.height;

        if (anInfo.range != null)
        {
            // A fresh data set filled by CopyFrom, so the copy does not share the range object
            // with anInfo.
            range = new AlfaDataSet();
            range.CopyFrom(anInfo.range);
        }

        capAlignment = anInfo.capAlignment;
        // Both flags are assigned directly because going through the CaptionAlignment or
        // CaptionOrientation setters would force them to true.
        this.IsCaptionAlignmentExplicitlySet = anInfo.IsCaptionAlignmentExplicitlySet;
        capOrientation = anInfo.capOrientation;
        this.IsCaptionOrientationExplicitlySet = anInfo.IsCaptionOrientationExplicitlySet;
        textFont = anInfo.textFont;
        captionFont = anInfo.captionFont;
        subType = anInfo.subType;
        accessibility = anInfo.accessibility;
        bTreeColumn = anInfo.bTreeColumn;
        reference = anInfo.reference;

        bSelected = anInfo.bSelected;
        bSelectable = anInfo.bSelectable;

        bCanHide = anInfo.bCanHide;
        level = anInfo.level;
        bCanCopy = anInfo.bCanCopy;
        bCanPaste = anInfo.bCanPaste;

        hint = anInfo.hint;
        valueFormat = anInfo.valueFormat;
        bReadOnly = anInfo.bReadOnly;
        objectSelector = anInfo.objectSelector;
        placeholder = anInfo.placeholder;
        fixedWidth = anInfo.fixedWidth;
        tag = anInfo.tag;

        bVisible = anInfo.bVisible;
        rectangle = anInfo.rectangle;
        copyRectangle = anInfo.copyRectangle;
        rtRect = anInfo.rtRect;

        QueryProperty = anInfo.QueryProperty;
        ValueChangeBehaviour = anInfo.ValueChangeBehaviour;
        BooleanStyle = anInfo.BooleanStyle;
        HasFilter = anInfo.HasFilter;

        // Each filter is rebuilt through the AlfaDsFilter copy constructor, so editing a copied
        // filter leaves anInfo's list untouched.
        filters.Clear();
        for (int i = 0; i < anInfo.filters.Count; i++)
        {
            filters.Add(new AlfaDsFilter(anInfo.filters[i]));
        }

        for (int i = 0; i < anInfo.columns.Count; i++)
        {
            AlfaDataSetColInfo info = new AlfaDataSetColInfo();
            // parent is set before the recursive Copy, which never reassigns parent, so the link
            // survives the copy.
            info.parent = this;
            columns.Add(info);
            info.Copy(anInfo.columns[i], bSetSource);
        }
    }

    public AlfaDataSetColInfo Parent
    {
        get { return parent; }
    }

    public AlfaDataSetColInfo Source
    {
        get { return source; }
        set { source = value; }
    }

    public string Placeholder
    {
        get { return placeholder; }
        set { placeholder = value; }
    }

    public bool FixedWidth
    {
        get { return fixedWidth; }
        set { fixedWidth = value; }
    }

    public Rectangle RunTimeRectangle
    {
        get { return rtRect; }
        set { rtRect = value; }
    }

    public Rectangle Rectangle
    {
        get { return rectangle; }
        set { rectangle = value; }
    }

    public Rectangle CopyRectangle
    {
        get { return copyRectangle; }
        set { copyRectangle = value; }
    }

    /// <summary>
    /// Rectangle is a value type and the Rectangle property returns a copy, so these two methods
    /// are the way to change one dimension of the stored field in place.
    /// </summary>
    public void SetRectangleWidth(int aWidth)
    {
        rectangle.Width = aWidth;
    }

    public void SetRectangleHeight(int aHeight)
    {
        rectangle.Height = aHeight;
    }

    public AlfaDataSetColSubType SubType
    {
        get { return subType; }
        set { subType = value; }
    }

    public object Tag
    {
        get { return tag; }
        set { tag = value; }
    }

    public bool CanHide
    {
        get { return bCanHide; }
        set { bCanHide = value; }
    }

    public bool IsVisible
    {
        get { return bVisible; }
        set { bVisible = value; }
    }

    public QuanoLix.AlfaAccessibility Accessibility
    {
        get { return accessibility; }
        set { accessibility = value; }
    }

    public Font CaptionFont
    {
        get { return captionFont; }
        set { captionFont = value; }
    }

    public Font TextFont
    {
        get { return textFont; }
        set { textFont = value; }
    }

    public AlfaDataSet Range
    {
        get { return range; }
        set { range = value; }
    }

    /// <summary>
    /// The setter marks the alignment as explicit even when the assigned value equals the current
    /// one.
    /// </summary>
    public HorizontalAlignment CaptionAlignment
    {
        get { return capAlignment; }
        set
        {
            this.capAlignment = value;
            this.IsCaptionAlignmentExplicitlySet = true;
        }
    }

    /// <summary>
    /// Like CaptionAlignment, any assignment here sets IsCaptionOrientationExplicitlySet to true.
    /// </summary>
    public QuanoLix.TextOrientation CaptionOrientation
    {
        get { return capOrientation; }
        set
        {
            this.capOrientation = value;
            this.IsCaptionOrientationExplicitlySet = true;
        }
    }

    public bool ReadOnly
    {
        get { return bReadOnly; }
        set { bReadOnly = value; }
    }

    public AlfaFilterArray Filters
    {
        get { return filters; }
    }

    public bool IsTreeColumn
    {
        get { return bTreeColumn; }
        set { bTreeColumn = value; }
    }

    public int Width
    {
        get { return width; }
        set { width = value; }
    }

    public int Height
    {
        get { return height; }
        set { height = value; }
    }

    public string ShowName
    {
        get { return showName; }
        set { showName = value; }
    }

    public int ColIndex
    {
        get { return iColIndex; }
        set { iColIndex = value; }
    }

    public QuanoLix.AlfaReference Reference
    {
        get { return reference; }
        set { reference = value; }
    }

    public bool IsSelected
    {
        get { return bSelected; }
        set { bSelected = value; }
    }

    public bool IsSelectable
    {
        get { return bSelectable; }
        set { bSelectable = value; }
    }

    public string[] AvailableRangeValues { get; set; }

    public AlfaDataSetColInfoArray Columns
    {
        get { return columns; }
    }

    public int Level
    {
        get { return level; }
        set { level = value; }
    }

    public bool CanCopy
    {
        get { return bCanCopy; }
        set { bCanCopy = value; }
    }

    public bool CanPaste
    {
        get { return bCanPaste; }
        set { bCanPaste = value; }
    }

    public string Hint
    {
        get { return hint; }
        set { hint = value; }
    }

    public string RunTimeId
    {
        // Formats with the invariant culture, so the id has the same digits on every machine;
        // index -1 gives "c_-1".
        get { return RUNTIME_ID_PREFIX + iColIndex.ToString(CultureInfo.InvariantCulture); }
    }

    public string ObjectSelector
    {
        get { return objectSelector; }
        set { objectSelector = value; }
    }

    /// <summary>
    /// Follows only the first child at each level, and a leaf counts as 1. A root with a child that
    /// has a child gives 3, and depths of other siblings are not checked.
    /// </summary>
    public int Depth
    {
        get
        {
            if (columns.Count == 0)
                return 1;

            return columns[0].Depth + 1;
        }
    }

    /// <summary>
    /// Writes the flag through the ReadOnly property on this node and then on every descendant.
    /// </summary>
    public void SetReadOnly(bool aFlag)
    {
        ReadOnly = aFlag;
        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].SetReadOnly(aFlag);
        }
    }

    /// <summary>
    /// Adds this node first, then each subtree in child order, which gives a pre-order list of the
    /// whole tree.
    /// </summary>
    public void GetAllColumns(AlfaDataSetColInfoArray array)
    {
        array.Add(this);
        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].GetAllColumns(array);
        }
    }

    /// <summary>
    /// Looks only at direct children, so a node with no children returns false.
    /// </summary>
    public bool HasVisibleSubColumns()
    {
        bool bSubVisible = false;

        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].IsVisible)
            {
                bSubVisible = true;
                break;
            }
        }

        return bSubVisible;
    }

    /// <summary>
    /// Collects leaves strictly below this node, left to right. A node with no children adds
    /// nothing, not even itself.
    /// </summary>
    public void GetEndColumns(AlfaDataSetColInfoArray array)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].Columns.Count == 0)
            {
                array.Add(columns[i]);
            }
            else
            {
                columns[i].GetEndColumns(array);
            }
        }
    }

    /// <summary>
    /// Visibility is tested only on direct children. Beneath a visible group, every leaf is added
    /// through GetEndColumns without further visibility checks.
    /// </summary>
    public void GetVisibleEndColumns(AlfaDataSetColInfoArray array)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo col = columns[i];
            if (col.IsVisible)
            {
                if (col.Columns.Count == 0)
                {
                    array.Add(col);
                }
                else
                {
                    col.GetEndColumns(array);
                }
            }
        }
    }

    /// <summary>
    /// Returns nodes exactly level steps below this one. Level 0 returns this node, level 2 on a
    /// root returns all grandchildren in order, and branches too shallow contribute nothing.
    /// </summary>
    public AlfaDataSetColInfoArray GetSubColumns(int level)
    {
        AlfaDataSetColInfoArray array = new AlfaDataSetColInfoArray();

        if (level == 0)
        {
            array.Add(this);
            return array;
        }

        if (columns.Count == 0)
            return array;

        level--;
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfoArray subArray = columns[i].GetSubColumns(level);
            for (int j = 0; j < subArray.Count; j++)
            {
                array.Add(subArray[j]);
            }
        }

        return array;
    }

    /// <summary>
    /// Climbs parent links until a node without a parent, which may be this node itself.
    /// </summary>
    public AlfaDataSetColInfo GetTopParent()
    {
        if (parent == null)
            return this;

        return parent.GetTopParent();
    }

    /// <summary>
    /// Climbs up to level steps but stops at the root. For example, GetParent(5) on a node two
    /// steps down returns the root.
    /// </summary>
    public AlfaDataSetColInfo GetParent(int level)
    {
        if (level <= 0)
            return this;

        if (parent == null)
            return this;

        return parent.GetParent(level - 1);
    }

    /// <summary>
    /// Pre-order depth-first search that checks this node before its children and returns the first
    /// match, or null when nothing matches.
    /// </summary>
    public AlfaDataSetColInfo GetColInfo(string aName)
    {
        if (showName == aName)
            return this;

        if (columns == null)
            return null;

        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo info = columns[i].GetColInfo(aName);
            if (info != null)
                return info;
        }

        return null;
    }

    /// <summary>
    /// Same pre-order search as the name lookup, matching with AlfaReference.Equals.
    /// </summary>
    public AlfaDataSetColInfo GetColInfo(QuanoLix.AlfaReference aRef)
    {
        if (Reference.Equals(aRef))
            return this;

        if (columns == null)
            return null;

        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo info = columns[i].GetColInfo(aRef);
            if (info != null)
                return info;
        }

        return null;
    }

    /// <summary>
    /// Same pre-order search by ColIndex. An index of -1 returns the first node created through
    /// CreateColInfo(string) that still has no real index.
    /// </summary>
    public AlfaDataSetColInfo GetColInfo(int index)
    {
        if (iColIndex == index)
            return this;

        if (columns == null)
            return null;

        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo info = columns[i].GetColInfo(index);
            if (info != null)
                return info;
        }

        return null;
    }

    /// <summary>
    /// Walks children from last to first. A direct child that is the same object is removed and the
    /// loop ends. Otherwise that child's subtree is searched, and the loop then continues with
    /// earlier siblings.
    /// </summary>
    public void RemoveColInfo(AlfaDataSetColInfo aColInfo)
    {
        if (columns == null || columns.Count == 0)
            return;

        for (int i = columns.Count - 1; i >= 0; i--)
        {
            if (aColInfo == columns[i])
            {
                columns.RemoveAt(i);
                return;
            }

            columns[i].RemoveColInfo(aColInfo);
        }
    }

    /// <summary>
    /// Same walk as the object overload, matching by ColIndex. At each level only the last matching
    /// direct child is removed.
    /// </summary>
    public void RemoveColInfo(int iCol)
    {
        if (columns == null || columns.Count == 0)
            return;

        for (int i = columns.Count - 1; i >= 0; i--)
        {
            if (columns[i].ColIndex == iCol)
            {
                columns.RemoveAt(i);
                return;
            }

            columns[i].RemoveColInfo(iCol);
        }
    }

    /// <summary>
    /// Applies both inherited colors to this node and every descendant.
    /// </summary>
    public void SetColor(Color aBackColor, Color aForeColor)
    {
        BgColor = aBackColor;
        FgColor = aForeColor;
        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].SetColor(aBackColor, aForeColor);
        }
    }

    /// <summary>
    /// Post-order: each child's own subtree is cleaned first, then a child whose ColIndex is -1 is
    /// removed together with all of its remaining children. Walking backward keeps the indices of
    /// unvisited children valid after RemoveAt.
    /// </summary>
    public void RemoveEmptyColumns()
    {
        if (columns.Count == 0)
            return;

        for (int i = columns.Count - 1; i >= 0; i--)
        {
            AlfaDataSetColInfo col = columns[i];

            col.RemoveEmptyColumns();

            if (col.ColIndex == -1)
            {
                Columns.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Pre-order search by ShowName that returns the first match, the same as GetColInfo(string).
    /// </summary>
    public AlfaDataSetColInfo FindColumnByShowName(string aShowName)
    {
        if (showName == aShowName)
            return this;

        if (columns != null)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                AlfaDataSetColInfo info = columns[i].FindColumnByShowName(aShowName);
                if (info != null)
                    return info;
            }
        }

        return null;
    }

    /// <summary>
    /// Pre-order search by ColIndex that returns the first match, the same as GetColInfo(int).
    /// </summary>
    public AlfaDataSetColInfo FindColumnByIndex(int anIndex)
    {
        if (iColIndex == anIndex)
            return this;

        if (columns != null)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                AlfaDataSetColInfo info = columns[i].FindColumnByIndex(anIndex);
                if (info != null)
                    return info;
            }
        }

        return null;
    }

    /// <summary>
    /// Pre-order search comparing the reference field with Equals and returning the first match.
    /// </summary>
    public AlfaDataSetColInfo FindColumnByReference(QuanoLix.AlfaReference aRef)
    {
        if (reference.Equals(aRef))
            return this;

        if (columns != null)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                AlfaDataSetColInfo info = columns[i].FindColumnByReference(aRef);
                if (info != null)
                    return info;
            }
        }

        return null;
    }

    /// <summary>
    /// Sets a group node's width to the sum of all leaf widths beneath it. For example, leaves 40,
    /// 60 and a hidden 0 give 100. It then recurses so each subgroup is resized from its own
    /// leaves; leaf widths are never changed and leaves return at once.
    /// </summary>
    public void RescanRectangle()
    {
        if (columns == null || columns.Count == 0)
            return;

        AlfaDataSetColInfoArray array = new AlfaDataSetColInfoArray();
        GetEndColumns(array);

        int aWidth = 0;
        for (int i = 0; i < array.Count; i++)
        {
            aWidth += array[i].Rectangle.Width;
        }

        rectangle.Width = aWidth;

        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].RescanRectangle();
        }
    }

    /// <summary>
    /// Resets position and size to zero on this node and every descendant.
    /// </summary>
    public void ClearRectangle()
    {
        rectangle = new Rectangle(0, 0, 0, 0);

        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].ClearRectangle();
        }
    }

    /// <summary>
    /// Tests rtRect, checking this node before its children, so an enclosing group header wins
    /// where rectangles overlap. Returns null when no node's rectangle contains the point.
    /// </summary>
    public AlfaDataSetColInfo GetFromPoint(Point aPoint)
    {
        if (rtRect.Contains(aPoint))
            return this;

        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo info = columns[i].GetFromPoint(aPoint);
            if (info != null)
                return info;
        }

        return null;
    }

    /// <summary>
    /// Saves the current size, with position reset to 0,0, into copyRectangle and then sets the
    /// width to 0, keeping the height. The same is done for every descendant.
    /// </summary>
    public void Hide()
    {
        bVisible = false;
        copyRectangle = new Rectangle(0, 0, rectangle.Width, rectangle.Height);
        rectangle.Width = 0;

        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].Hide();
        }
    }

    /// <summary>
    /// Restores the saved size on this node and every descendant, with X and Y set back to 0.
    /// </summary>
    public void Unhide()
    {
        bVisible = true;
        rectangle = new Rectangle(0, 0, copyRectangle.Width, copyRectangle.Height);

        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].Unhide();
        }
    }

    /// <summary>
    /// SetLevel(0) on a root gives its children level 1 and its grandchildren level 2.
    /// </summary>
    public void SetLevel(int aLevel)
    {
        level = aLevel;
        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].SetLevel(level + 1);
        }
    }

    /// <summary>
    /// Sums the rectangle heights of all ancestors, so a root returns 0. A node whose parent is 20
    /// high and whose grandparent is 18 high returns 38.
    /// </summary>
    public int GetColumnTopOffset()
    {
        int offset = 0;
        AlfaDataSetColInfo currParent = parent;
        while (currParent != null)
        {
            offset += currParent.Rectangle.Height;
            currParent = currParent.Parent;
        }

        return offset;
    }

    /// <summary>
    /// True for exactly six subtypes: Icon, IconText, TextIcon, SysIcon, SysIconText and
    /// TextSysIcon.
    /// </summary>
    public static bool IsIconSubtype(AlfaDataSetColSubType aType)
    {
        if (aType == AlfaDataSetColSubType.Icon || aType == AlfaDataSetColSubType.IconText || aType == AlfaDataSetColSubType.TextIcon ||
            aType == AlfaDataSetColSubType.SysIcon || aType == AlfaDataSetColSubType.SysIconText || aType == AlfaDataSetColSubType.TextSysIcon)
            return true;

        return false;
    }


    #region Serialize and deserialize

    /// <summary>
    /// Writes the base state first, then this node's fields in a fixed order that GetFromBuffer
    /// reads back one to one. Optional parts (range, fonts, source) are each preceded by a presence
    /// flag. Children, the source node and the filters are written inline after their counts. Tag
    /// and parent are not written.
    /// </summary>
    internal void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
    {
        BasePutIntoBuffer(aBuffer);

        aBuffer.Put(showName);
        aBuffer.Put(iColIndex);
        aBuffer.Put(width);
        aBuffer.Put(height);

        if (range == null)
        {
            aBuffer.Put(false);
        }
        else
        {
            aBuffer.Put(true);
            range.PutIntoBuffer(aBuffer);
        }

        aBuffer.Put((int)(capAlignment));
        aBuffer.Put(this.IsCaptionAlignmentExplicitlySet);
        aBuffer.Put((int)(capOrientation));
        aBuffer.Put(this.IsCaptionOrientationExplicitlySet);
        aBuffer.Put(columns.Count);
        foreach (AlfaDataSetColInfo col in columns)
        {
            col.PutIntoBuffer(aBuffer);
        }

        if (textFont == null)
        {
            aBuffer.Put(false);
        }
        else
        {
            aBuffer.Put(true);
            aBuffer.Put(textFont);
        }

        if (captionFont == null)
        {
            aBuffer.Put(false);
        }
        else
        {
            aBuffer.Put(true);
            aBuffer.Put(captionFont);
        }
        aBuffer.Put((int)subType);
        // Accessibility is narrowed to a byte here, and GetFromBuffer reads it back with GetByte.
        aBuffer.Put((byte)(int)accessibility);
        aBuffer.Put(bTreeColumn);
        reference.PutIntoBuffer(aBuffer);

        aBuffer.Put(bSelected);
        aBuffer.Put(bSelectable);

        if (source == null)
        {
            aBuffer.Put(false);
        }
        else
        {
            aBuffer.Put(true);
            source.PutIntoBuffer(aBuffer);
        }

        aBuffer.Put(bCanHide);
        aBuffer.Put(level);
        aBuffer.Put(bCanCopy);
        aBuffer.Put(bCanPaste);

        aBuffer.Put(hint);
        aBuffer.Put(bReadOnly);

        aBuffer.Put(filters.Count);
        foreach (AlfaDsFilter filter in filters)
        {
            filter.PutIntoBuffer(aBuffer);
        }

        aBuffer.Put(objectSelector);
        aBuffer.Put(placeholder);
        aBuffer.Put(fixedWidth);

        aBuffer.Put(bVisible);
        aBuffer.Put(rectangle);
        aBuffer.Put(copyRectangle);
        aBuffer.Put(rtRect);

        aBuffer.Put((int)ValueChangeBehaviour);
        aBuffer.Put((byte)(int)BooleanStyle);
        aBuffer.Put( HasFilter );
    }

    /// <summary>
    /// Reads fields in exactly the order PutIntoBuffer wrote them, passing streamVersion on to the
    /// base and to nested nodes. When streamVersion is below 6 the two caption flags are absent
    /// from the stream and keep their current values.
    /// </summary>
    internal void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer, byte streamVersion)
    {
        BaseGetFromBuffer(aBuffer, streamVersion);

        showName = aBuffer.GetString();
        iColIndex = aBuffer.GetInt();
        width = aBuffer.GetInt();
        height = aBuffer.GetInt();
        if (aBuffer.GetBoolean())
        {
            // The range object comes from AlfaSerializedDataSet.CreateDataSet with the buffer, and
            // its own GetFromBuffer then reads its contents.
            range = AlfaSerializedDataSet.CreateDataSet(aBuffer);
            range.GetFromBuffer(aBuffer);
        }
        else
            range = null;

        capAlignment = (HorizontalAlignment)aBuffer.GetInt();

        if (streamVersion >= 6)
            this.IsCaptionAlignmentExplicitlySet = aBuffer.GetBoolean();

        capOrientation = (QuanoLix.TextOrientation)aBuffer.GetInt();

        if (streamVersion >= 6)
            this.IsCaptionOrientationExplicitlySet = aBuffer.GetBoolean();

        int len = aBuffer.GetInt();
        // Replaces the child list instead of clearing it. Each child is read with the same
        // streamVersion and linked back to this node.
        columns = new AlfaDataSetColInfoArray(len);
        for (; len > 0; len--)
        {
            AlfaDataSetColInfo col = new AlfaDataSetColInfo();
            col.GetFromBuffer(aBuffer, streamVersion);
            col.parent = this;
            columns.Add(col);
        }
        textFont = (aBuffer.GetBoolean()) ? (aBuffer.GetFont()) : (null);
        captionFont = (aBuffer.GetBoolean()) ? (aBuffer.GetFont()) : (null);
        subType = (AlfaDataSetColSubType)aBuffer.GetInt();
        accessibility = (QuanoLix.AlfaAccessibility)aBuffer.GetByte();
        bTreeColumn = aBuffer.GetBoolean();

        reference = new QuanoLix.AlfaReference();
        reference.GetFromBuffer(aBuffer);

        bSelected = aBuffer.GetBoolean();
        bSelectable = aBuffer.GetBoolean();

        if (aBuffer.GetBoolean())
        {
            // The source is read as a complete node with its own children; its parent stays null.
            source = new AlfaDataSetColInfo();
            source.GetFromBuffer(aBuffer, streamVersion);
        }
        else
        {
            source = null;
        }
        bCanHide = aBuffer.GetBoolean();
        level = aBuffer.GetInt();
        bCanCopy = aBuffer.GetBoolean();
        bCanPaste = aBuffer.GetBoolean();

        hint = aBuffer.GetString();
        bReadOnly = aBuffer.GetBoolean();

        int nFilters = aBuffer.GetInt();
        filters = new AlfaFilterArray(nFilters);
        for (; nFilters > 0; nFilters--)
        {
            AlfaDsFilter filter = new AlfaDsFilter();
            filter.GetFromBuffer(aBuffer);
            filters.Add(filter);
        }
        objectSelector = aBuffer.GetString();
        placeholder = aBuffer.GetString();
        fixedWidth = aBuffer.GetBoolean();
        // tag is never in the stream, so any previous value is dropped.
        tag = null;

        bVisible = aBuffer.GetBoolean();
        rectangle = aBuffer.GetRectangle();
        copyRectangle = aBuffer.GetRectangle();
        rtRect = aBuffer.GetRectangle();

        this.ValueChangeBehaviour = (ValueChangeAction) aBuffer.GetInt();
        // BooleanStyle was written as a single byte, so it is read with GetByte to keep the stream
        // aligned.
        this.BooleanStyle = (CheckBoxStyle) aBuffer.GetByte();
        HasFilter = aBuffer.GetBoolean();
    }

    #endregion
}

/// <summary>
/// A list of column nodes with lookups over its direct items and helpers that descend into each
/// item's tree.
/// </summary>
public class AlfaDataSetColInfoArray : System.Collections.Generic.List<AlfaDataSetColInfo>
{
    public AlfaDataSetColInfoArray() : base()
    {
    }

    public AlfaDataSetColInfoArray(int aSize) : base(aSize)
    {
    }

    /// <summary>
    /// Searches only the direct items, not their children, and returns the first with that index or
    /// null.
    /// </summary>
    public AlfaDataSetColInfo FindByColIndex(int index)
    {
        for (int i = 0; i < this.Count; i++)
        {
            if (this[i].ColIndex == index)
                return this[i];
        }

        return null;
    }

    /// <summary>
    /// Searches only the direct items and returns the first whose Reference is Equal, or null.
    /// </summary>
    public AlfaDataSetColInfo FindByReference(QuanoLix.AlfaReference aRef)
    {
        for (int i = 0; i < this.Count; i++)
        {
            if (this[i].Reference.Equals(aRef))
                return this[i];
        }

        return null;
    }

    /// <summary>
    /// Unlike the node method, an item without children counts as a leaf itself. For example, [A, B
    /// with B1 and B2] gives [A, B1, B2].
    /// </summary>
    public AlfaDataSetColInfoArray GetEndColumns()
    {
        AlfaDataSetColInfoArray array = new AlfaDataSetColInfoArray();

        for (int i = 0; i < this.Count; i++)
        {
            if (this[i].Columns == null || this[i].Columns.Count == 0)
                array.Add(this[i]);
            else
                this[i].GetEndColumns(array);
        }

        return array;
    }

    /// <summary>
    /// List.Sort is not stable, so items with equal ColIndex, such as several -1 entries, may
    /// change their relative order.
    /// </summary>
    public void SortByColIndex()
    {
        //  Sort this by column id first and then recirsively contained columns.
        //
        this.Sort((x, y) => x.ColIndex.CompareTo(y.ColIndex));

        for (int n = 0; n < this.Count; n++)
        {
            AlfaDataSetColInfo col = this[n];
            if (col.Columns != null)
                col.Columns.SortByColIndex();
        }
    }
}
