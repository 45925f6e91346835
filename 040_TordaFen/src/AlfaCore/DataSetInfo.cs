/*
 * Holds the display settings and the column tree of a tabular dataset view, and writes them to and
 * reads them from an AlfaBuffer. The root columns live in one array, and each AlfaDataSetColInfo
 * holds its children in its own Columns array. Most lookups walk that tree root by root and return
 * the first hit, while GetEndColumns, TraverseEndColumns and GetVisibleEndColumns collect its
 * leaves. PutIntoBuffer and GetFromBuffer must handle the fields in exactly the same order, and
 * the newest trailing fields are read only for high enough stream versions. AlfaDataSetInstruction
 * parses text of the form func(args);name into a function name, an argument list and an optional
 * name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Summary description for AlfaDataSetInfo.
/// </summary>
public class AlfaDataSetInfo
{
    /// <summary>
    /// Root level of the column tree. GetFromBuffer replaces this array with a new one, so a
    /// reference obtained earlier from Columns no longer sees the columns read from the buffer.
    /// </summary>
    private AlfaDataSetColInfoArray columns = new AlfaDataSetColInfoArray();
    private int rowHeight = 17;
    private bool variableRowHeight;
    private int colHeaderHeight = 1;
    private int treeLevel = 2;
    private bool bShowRowNumbers;
    public bool ShowSelectRowColumn { get; set; } = true;
    public bool IsRowNumberColVisible { get; set; } = true;
    public bool ShowIdCol { get; set; } = true;
    public bool ShowDataQualityCol { get; set; } = true;
    public bool HandleBulkEditExternally { get; set; } = true;
    private bool bShowGrid = true;
    const byte FirstStreamVersionWithShowSelectRowColumnProperty = 3;
    /// <summary>
    /// GetFromBuffer compares the stream version against these values; a stream older than a
    /// threshold lacks the matching trailing field, so that property keeps its current value.
    /// </summary>
    const byte FirstStreamVersionWithSelectRowColVisibleProperty = 4;
    const byte FirstStreamVersionWithGenerateObjectUserSettingsInfo = 5;
    internal const byte FirstStreamVersionSupportingExplicitAlignmentSetting = 6;
    const byte FirstStreamVersionWithShowObjectImageColumn = 10;

    Color backColor = Color.Transparent;
    Color alternatingBackColor = Color.Transparent;
    private int fixedColCount;
    private AlfaDataSetLayout layout;
    string caption = "";
    private bool bAllowCellSelection;
    private bool bAllowHeaderSelection = false;
    private bool bAllowReorder;
    Point dragRegion = new Point(-1, -1);
    int sumCol = -1;
    int sumRow = -1;
    private bool bNavigateOnRow = true;
    private int verMargin = 5;
    private int horzMargin = 6;
    private int maxColWidth = 200;
    private int collapsedColWidth = 10;
    private bool bDrawBooleanAsColor;

    Color booleanColor = Color.Red;
    AlfaButtonArray rowButtons = new AlfaButtonArray();
    AlfaButtonArray headerRowButtons = new AlfaButtonArray();
    private DSRenderType renderType;
    AlfaStrArray translatedEnumCols = new AlfaStrArray();
    public string ObjectImageColumnCaption { get; set; } = string.Empty;

    public AlfaDataSetInfo()
    {
    }

    private bool bPersistClientSideState = true;
    public bool PersistClientSideState
    {
        get
        {
            return bPersistClientSideState;
        }
        set
        {
            bPersistClientSideState = value;
        }
    }

    public string Caption
    {
        get
        {
            return caption;
        }
        set
        {
            caption = value;
        }
    }

    public int TreeLevel
    {
        get
        {
            return treeLevel;
        }
        set
        {
            treeLevel = value;
        }
    }

    public bool NavigateOnRow
    {
        get
        {
            return bNavigateOnRow;
        }
        set
        {
            bNavigateOnRow = value;
        }
    }

    public Point DragRegion
    {
        get
        {
            return dragRegion;
        }
        set
        {
            dragRegion = value;
        }
    }

    public bool AllowCellSelection
    {
        get
        {
            return bAllowCellSelection;
        }
        set
        {
            bAllowCellSelection = value;
        }
    }

    public bool AllowHeaderSelection
    {
        get
        {
            return bAllowHeaderSelection;
        }
        set
        {
            bAllowHeaderSelection = value;
        }
    }

    public bool AllowReorder
    {
        get
        {
            return bAllowReorder;
        }
        set
        {
            bAllowReorder = value;
        }
    }
    public bool AllowReorderDropInsideRow { get; set; }

    public AlfaDataSetColInfoArray Columns
    {
        get
        {
            return columns;
        }
    }

    public int VerMargin
    {
        get
        {
            return verMargin;
        }
        set
        {
            verMargin = value;
        }
    }

    public int HorzMargin
    {
        get
        {
            return horzMargin;
        }
        set
        {
            horzMargin = value;
        }
    }

    public int MaxColWidth
    {
        get
        {
            return maxColWidth;
        }
        set
        {
            maxColWidth = value;
        }
    }

    public int CollapsedColWidth
    {
        get
        {
            return collapsedColWidth;
        }
        set
        {
            collapsedColWidth = value;
        }
    }

    public AlfaButtonArray RowButtons
    {
        get
        {
            return rowButtons;
        }
    }

    public AlfaButtonArray HeaderRowButtons
    {
        get
        {
            return headerRowButtons;
        }
    }

    public DSRenderType RenderType
    {
        get
        {
            return renderType;
        }
        set
        {
            renderType = value;
        }
    }

    /// <summary>
    /// Each root column's GetAllColumns appends to the one shared result array, so the result
    /// follows root order.
    /// </summary>
    public AlfaDataSetColInfoArray GetAllColumns()
    {
        AlfaDataSetColInfoArray ret = new AlfaDataSetColInfoArray();
        for (int c = 0; c < columns.Count; c++)
        {
            columns[c].GetAllColumns(ret);
        }
        return ret;
    }

    /// <summary>
    /// Collects the leaves of the tree. A root with no children is added itself, and any other root
    /// delegates to its own GetEndColumns. For example, roots A (no children) and B (children B1,
    /// B2) give A first and then whatever B adds.
    /// </summary>
    public AlfaDataSetColInfoArray GetEndColumns()
    {
        AlfaDataSetColInfoArray ret = new AlfaDataSetColInfoArray();
        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].Columns.Count == 0)
            {
                ret.Add(columns[i]);
            }
            else
            {
                columns[i].GetEndColumns(ret);
            }
        }
        return ret;

    }

    ///<summary>Iterates over all columns of single widgets.</summary>
    ///<remarks>This enumerates all leaves of the grid colums tree -- these are possibly columns spanning more than one widget which should not be edited together.</remarks>
    public IEnumerable<AlfaDataSetColInfo> TraverseEndColumns()
    {
        // Walks the tree without recursion by keeping a stack of enumerators, one for each level
        // being visited.
        var recursionStack = new Stack<IEnumerator<AlfaDataSetColInfo>>();
        recursionStack.Push(columns.Cast<AlfaDataSetColInfo>().GetEnumerator());

        while (recursionStack.Count > 0)
        {
            IEnumerator<AlfaDataSetColInfo> currentEnum = recursionStack.Peek();
            // Stays true only if this level's enumerator runs out without meeting a column that
            // has children.
            bool lastColumnWasEndColumn = true;
            // Yields leaves one after another until a column with children is met; that column is
            // never yielded itself.
            while(lastColumnWasEndColumn && currentEnum.MoveNext())
            {
                if(currentEnum.Current.Columns.Count == 0)
                {
                    yield return currentEnum.Current;
                }
                else
                {
                    lastColumnWasEndColumn = false;
                }
            }
            // The enumerator is exhausted, so this level is done; popping it lets the parent's
            // enumerator resume with the next sibling.
            if (lastColumnWasEndColumn)
            {
                recursionStack.Pop();
            }
            else
            {
                // The parent's enumerator stays on the stack, positioned on this column, so after
                // the children are done its MoveNext continues past it. For roots A, B(B1, B2), C
                // the order is A, B1, B2, C.
                recursionStack.Push(currentEnum.Current.Columns.Cast<AlfaDataSetColInfo>().GetEnumerator());
            }
        }
    }

    /// <summary>
    /// A “visible” column is simply one with IsVisible = true in the dataset layout.
    /// The end columns are inferred from the layout structure, not from the state of the client web grid.
    /// </summary>
    public AlfaDataSetColInfoArray GetVisibleEndColumns()
    {
        // A hidden root column drops its whole subtree. Below a visible root, the filtering is
        // left to that column's GetVisibleEndColumns.
        AlfaDataSetColInfoArray ret = new AlfaDataSetColInfoArray();
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo col = columns[i];
            if (col.IsVisible)
            {
                if (col.Columns.Count == 0)
                {
                    ret.Add(col);
                }
                else
                {
                    col.GetVisibleEndColumns(ret);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Scans the roots from last to first, so RemoveAt does not shift the indexes still to be
    /// visited. A matching root is removed and the search stops. Otherwise the root is asked to
    /// remove the column from its own subtree, and the scan goes on with the earlier roots.
    /// </summary>
    public void RemoveColInfo(AlfaDataSetColInfo aColInfo)
    {
        for (int i = columns.Count - 1; i >= 0; i--)
        {
            if (aColInfo == columns[i])
            {
                columns.RemoveAt(i);
                return;
            }
            else
            {
                columns[i].RemoveColInfo(aColInfo);
            }
        }
    }
    /// <summary>
    /// Value that ShowRowNumbers puts into RowNumberColumnName when row numbers are switched on.
    /// </summary>
    public static string num_rownumbercol_name = "num_rownumbercol";
    public bool ShowRowNumbers
    {
        get
        {
            return bShowRowNumbers;
        }
        set
        {
            bShowRowNumbers = value;
            // Keeps the name in step with the flag: it is num_rownumbercol_name when shown and
            // null when hidden.
            RowNumberColumnName = bShowRowNumbers ? num_rownumbercol_name : null;
        }
    }

    /// <summary>
    /// Only ShowRowNumbers, Copy and SetRowNumbering change this value.
    /// </summary>
    public string RowNumberColumnName { get; private set; }

    public bool DisableCellNavigation { get; set; }

    public bool ShowGrid
    {
        get
        {
            return bShowGrid;
        }
        set
        {
            bShowGrid = value;
        }
    }

    public Color BackColor
    {
        get
        {
            return backColor;
        }
        set
        {
            backColor = value;
        }
    }

    public Color AlternatingBackColor
    {
        get
        {
            return alternatingBackColor;
        }
        set
        {
            alternatingBackColor = value;
        }
    }

    public int FixedColCount
    {
        get
        {
            return fixedColCount;
        }
        set
        {
            fixedColCount = value;
        }
    }

    public bool VariableRowHeight
    {
        get
        {
            return variableRowHeight;
        }
        set
        {
            variableRowHeight = value;
        }
    }

    public int ColHeaderHeight
    {
        get
        {
            return colHeaderHeight;
        }
        set
        {
            colHeaderHeight = value;
        }
    }

    public int RowHeight
    {
        get
        {
            return rowHeight;
        }
        set
        {
            rowHeight = value;
        }
    }

    public AlfaDataSetLayout Layout
    {
        get
        {
            return layout;
        }
        set
        {
            layout = value;
        }
    }


    public bool DrawBooleanAsColor
    {
        get
        {
            return bDrawBooleanAsColor;
        }
        set
        {
            bDrawBooleanAsColor = value;
        }
    }

    public Color BooleanColor
    {
        get
        {
            return booleanColor;
        }
        set
        {
            booleanColor = value;
        }
    }

    public int SumCol
    {
        get
        {
            return sumCol;
        }
        set
        {
            sumCol = value;
        }
    }

    public int SumRow
    {
        get
        {
            return sumRow;
        }
        set
        {
            sumRow = value;
        }
    }

    public bool ShowObjectImageColumn { get; set; }

    public AlfaStrArray TranslatedEnumColumns
    {
        get
        {
            return translatedEnumCols;
        }
    }

    /// <summary>
    /// Adds the given instance itself at root level, without copying it, and returns it so the call
    /// can be chained.
    /// </summary>
    public AlfaDataSetColInfo CreateColInfo(AlfaDataSetColInfo aColInfo)
    {
        columns.Add(aColInfo);
        return aColInfo;
    }

    /// <summary>
    /// A header column bound to no data column (index -1), which holds the columns created on it.
    /// </summary>
    public AlfaDataSetColInfo CreateColInfo(string aShowName)
    {
        return CreateColInfo(aShowName, -1);
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColNumber)
    {
        AlfaDataSetColInfo colInfo = new AlfaDataSetColInfo(aShowName, aColNumber);
        columns.Add(colInfo);
        return colInfo;
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColIndex, int aWidth)
    {
        AlfaDataSetColInfo colInfo = new AlfaDataSetColInfo(aShowName, aColIndex, aWidth);
        columns.Add(colInfo);
        return colInfo;
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColIndex, int aWidth, HorizontalAlignment anAlignment)
    {
        AlfaDataSetColInfo colInfo = new AlfaDataSetColInfo(aShowName, aColIndex, aWidth, anAlignment);
        columns.Add(colInfo);
        return colInfo;
    }

    public AlfaDataSetColInfo CreateColInfo(string aShowName, int aColIndex, int aWidth, bool bReadOnly)
    {
        AlfaDataSetColInfo colInfo = new AlfaDataSetColInfo(aShowName, aColIndex, aWidth, bReadOnly);
        columns.Add(colInfo);
        return colInfo;
    }

    /// <summary>
    /// aColNumber is used both as the column number and as the insert position. With 3 roots, 5
    /// appends the column at index 3 while keeping number 5. A value of 1 inserts it at index 1 and
    /// moves the former index 1 to index 2.
    /// </summary>
    public AlfaDataSetColInfo InsertColInfo(string aShowName, int aColNumber)
    {
        AlfaDataSetColInfo colInfo = null;
        if (aColNumber >= columns.Count)
        {
            colInfo = CreateColInfo(aShowName, aColNumber);
        }
        else
        {
            colInfo = new AlfaDataSetColInfo(aShowName, aColNumber);
            columns.Insert(aColNumber, colInfo);
        }
        return colInfo;
    }

    /// <summary>
    /// Asks each root in turn to search its subtree, and returns the first non-null hit; it returns
    /// null when there is no match or no columns. The other GetColInfo and Find methods below work
    /// the same way.
    /// </summary>
    public AlfaDataSetColInfo GetColInfo(string aName)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo colInfo = columns[i];
            colInfo = colInfo.GetColInfo(aName);
            if (colInfo != null)
                return colInfo;
        }
        return null;
    }

    public AlfaDataSetColInfo GetColInfo(AlfaReference aRef)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo colInfo = columns[i];
            colInfo = colInfo.GetColInfo(aRef);
            if (colInfo != null)
                return colInfo;
        }
        return null;
    }

    public AlfaDataSetColInfo GetColInfo(int index)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo colInfo = columns[i];
            colInfo = colInfo.GetColInfo(index);
            if (colInfo != null)
                return colInfo;
        }
        return null;
    }

    /// <summary>
    /// Built from GetEndColumns, like ColShowNames, so position i in both results refers to the
    /// same leaf column.
    /// </summary>
    public AlfaIntArray ColIndexes()
    {
        AlfaIntArray ret = new AlfaIntArray();
        AlfaDataSetColInfoArray cols = GetEndColumns();
        for (int i = 0; i < cols.Count; i++)
        {
            ret.Add(cols[i].ColIndex);
        }
        return ret;
    }

    public AlfaStrArray ColShowNames()
    {
        AlfaStrArray ret = new AlfaStrArray();
        AlfaDataSetColInfoArray cols = GetEndColumns();
        for (int i = 0; i < cols.Count; i++)
        {
            ret.Add(cols[i].ShowName);
        }
        return ret;
    }

    /// <summary>
    /// Only the first root is checked, so the result is that root's Depth; an empty tree gives 0.
    /// </summary>
    public int TreeDepth()
    {
        if (columns.Count == 0)
            return 0;
        return columns[0].Depth;
    }

    /// <summary>
    /// Copies only the settings listed here. treeLevel, the margins, the widths, SumCol, SumRow,
    /// renderType, the selection flags and translatedEnumCols keep their current values.
    /// </summary>
    public void Copy(AlfaDataSetInfo anInfo)
    {
        this.rowHeight = anInfo.rowHeight;
        this.colHeaderHeight = anInfo.colHeaderHeight;
        this.bShowRowNumbers = anInfo.bShowRowNumbers;
        this.RowNumberColumnName = anInfo.RowNumberColumnName;
        this.IsRowNumberColVisible = anInfo.IsRowNumberColVisible;
        this.PersistClientSideState = anInfo.PersistClientSideState;
        this.bShowGrid = anInfo.bShowGrid;
        this.fixedColCount = anInfo.fixedColCount;
        this.variableRowHeight = anInfo.variableRowHeight;
        this.backColor = anInfo.backColor;
        this.alternatingBackColor = anInfo.alternatingBackColor;
        this.layout = anInfo.layout;
        this.caption = anInfo.caption;
        this.bAllowReorder = anInfo.AllowReorder;
        this.bNavigateOnRow = anInfo.bNavigateOnRow;
        ArrayExtensions.Set(this.rowButtons, anInfo.rowButtons);
        ArrayExtensions.Set(this.headerRowButtons, anInfo.headerRowButtons);
        ShowObjectImageColumn = anInfo.ShowObjectImageColumn;
        ObjectImageColumnCaption = anInfo.ObjectImageColumnCaption;
        // The copies are appended after any columns this instance already has, not swapped in for
        // them. Each new column is added to the tree before it copies the source column's
        // contents.
        for (int i = 0; i < anInfo.columns.Count; i++)
        {
            AlfaDataSetColInfo col = new AlfaDataSetColInfo();
            columns.Add(col);
            col.Copy(anInfo.columns[i], false);
        }
    }

    /// <summary>
    /// Writes the fields in a fixed order that GetFromBuffer reads back one to one; any field
    /// added, removed or moved here must change there too. Enums are stored as int.
    /// </summary>
    internal void PutIntoBuffer(AlfaBuffer aBuffer)
    {
        aBuffer.Put(rowHeight);
        aBuffer.Put(variableRowHeight);
        aBuffer.Put(colHeaderHeight);
        aBuffer.Put(treeLevel);
        aBuffer.Put(bShowRowNumbers);
        aBuffer.Put(bShowGrid);
        aBuffer.Put(fixedColCount);
        aBuffer.Put(backColor);
        aBuffer.Put(alternatingBackColor);
        aBuffer.Put((int)layout);
        aBuffer.Put(caption);
        aBuffer.Put(bAllowCellSelection);
        aBuffer.Put(bAllowHeaderSelection);
        aBuffer.Put(bAllowReorder);
        aBuffer.Put(dragRegion);
        aBuffer.Put(sumCol);
        aBuffer.Put(sumRow);
        aBuffer.Put(bNavigateOnRow);
        aBuffer.Put(verMargin);
        aBuffer.Put(horzMargin);
        aBuffer.Put(maxColWidth);
        aBuffer.Put(collapsedColWidth);
        aBuffer.Put(bDrawBooleanAsColor);
        aBuffer.Put(booleanColor);
        aBuffer.Put((int)renderType);
        // The column count is written ahead of the columns so the reader knows how many to
        // rebuild.
        int count = columns.Count;
        aBuffer.Put(count);
        for (int i = 0; i < count; i++)
        {
            columns[i].PutIntoBuffer(aBuffer);
        }
        translatedEnumCols.PutIntoBuffer(aBuffer);
        // These trailing fields are always written. The reader takes them only when the stream
        // version is high enough, which is why they come after everything else.
        aBuffer.Put(IsRowNumberColVisible);
        aBuffer.Put(PersistClientSideState);
        aBuffer.Put(ShowObjectImageColumn);
        aBuffer.Put(ObjectImageColumnCaption);
    }

    /// <summary>
    /// aStreamVersion tells the method which trailing fields are present in the buffer, and it is
    /// also passed down to each column.
    /// </summary>
    internal void GetFromBuffer(AlfaBuffer aBuffer, byte aStreamVersion)
    {
        rowHeight = aBuffer.GetInt();
        variableRowHeight = aBuffer.GetBoolean();
        colHeaderHeight = aBuffer.GetInt();
        treeLevel = aBuffer.GetInt();
        bShowRowNumbers = aBuffer.GetBoolean();
        bShowGrid = aBuffer.GetBoolean();
        fixedColCount = aBuffer.GetInt();
        backColor = aBuffer.GetColor();
        alternatingBackColor = aBuffer.GetColor();
        layout = (AlfaDataSetLayout)aBuffer.GetInt();
        caption = aBuffer.GetString();
        bAllowCellSelection = aBuffer.GetBoolean();
        bAllowHeaderSelection = aBuffer.GetBoolean();
        bAllowReorder = aBuffer.GetBoolean();
        dragRegion = aBuffer.GetPoint();
        sumCol = aBuffer.GetInt();
        sumRow = aBuffer.GetInt();
        bNavigateOnRow = aBuffer.GetBoolean();
        verMargin = aBuffer.GetInt();
        horzMargin = aBuffer.GetInt();
        maxColWidth = aBuffer.GetInt();
        collapsedColWidth = aBuffer.GetInt();
        bDrawBooleanAsColor = aBuffer.GetBoolean();
        booleanColor = aBuffer.GetColor();
        renderType = (DSRenderType)aBuffer.GetInt();

        // Starts a new array, so a stream with a count of 0 leaves the view with no columns at
        // all, and earlier columns are dropped rather than merged.
        columns = new AlfaDataSetColInfoArray();
        int count = aBuffer.GetInt();
        for (int i = 0; i < count; i++)
        {
            AlfaDataSetColInfo col = new AlfaDataSetColInfo();
            // The column is added to the tree before it reads its own data from the buffer.
            columns.Add(col);
            col.GetFromBuffer(aBuffer, aStreamVersion);
        }
        translatedEnumCols.GetFromBuffer(aBuffer);
        // For example, a stream of version 5 reads IsRowNumberColVisible and
        // PersistClientSideState but not the object image fields, which are present only from
        // version 10.
        if (aStreamVersion >= FirstStreamVersionWithSelectRowColVisibleProperty)
        {
            this.IsRowNumberColVisible = aBuffer.GetBoolean();
        }
        if (aStreamVersion >= FirstStreamVersionWithGenerateObjectUserSettingsInfo)
        {
            PersistClientSideState = aBuffer.GetBoolean();
        }
        if (aStreamVersion >= FirstStreamVersionWithShowObjectImageColumn)
        {
            ShowObjectImageColumn = aBuffer.GetBoolean();
            ObjectImageColumnCaption = aBuffer.GetString();
        }
    }

    /// <summary>
    /// Calls SetColor on each root column; whether nested columns change too depends on that
    /// method.
    /// </summary>
    public void SetColHeaderColor(Color aBackColor, Color aForeColor)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].SetColor(aBackColor, aForeColor);
        }
    }

    /// <summary>
    /// Copies the flag and the column name together, so they stay as consistent as they are in the
    /// source.
    /// </summary>
    public void SetRowNumbering(AlfaDataSetInfo other)
    {
        this.bShowRowNumbers = other.bShowRowNumbers;
        RowNumberColumnName = other.RowNumberColumnName;
    }

    public AlfaDataSetColInfo FindColumnByShowName(string aShowName)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo bc = columns[i].FindColumnByShowName(aShowName);
            if (bc != null)
            {
                return bc;
            }
        }
        return null;
    }

    public AlfaDataSetColInfo FindColumnByIndex(int aColIndex)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo bc = columns[i].FindColumnByIndex(aColIndex);
            if (bc != null)
            {
                return bc;
            }
        }
        return null;
    }

    public AlfaDataSetColInfo FindColumnByReference(AlfaReference aRef)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            AlfaDataSetColInfo bc = columns[i].FindColumnByReference(aRef);
            if (bc != null)
            {
                return bc;
            }
        }
        return null;
    }

    public bool HasVerticalColumns()
    {
        // This local array hides the columns field and holds only the leaves.
        AlfaDataSetColInfoArray columns = GetEndColumns();
        for (int i = 0; i < columns.Count; i++)
        {
            // Returns true at the first leaf whose caption runs vertically, in either direction.
            if (columns[i].CaptionOrientation == TextOrientation.TopToBottom ||
                columns[i].CaptionOrientation == TextOrientation.BottomToTop)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only root columns are checked, so a hidden nested column is not included.
    /// </summary>
    public AlfaDataSetColInfoArray GetHiddenColumns()
    {
        AlfaDataSetColInfoArray hidden = new AlfaDataSetColInfoArray();
        for (int i = 0; i < columns.Count; i++)
        {
            if (!columns[i].IsVisible)
                hidden.Add(columns[i]);
        }
        return hidden;
    }

    /// <summary>
    /// Traverse the columns meta data tree depth-first to recursively set the levels.
    /// </summary>
    public void SetColInfoLevel()
    {
        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].SetLevel(0);
        }
    }

    /// <summary>
    /// Walks the tree in pre-order: each column comes before its descendants, and all of them come
    /// before the next sibling. A null child array is skipped.
    /// </summary>
    private IEnumerable<AlfaDataSetColInfo> TraverseAllColumns(AlfaDataSetColInfoArray columns)
    {
        foreach (AlfaDataSetColInfo colInfo in columns)
        {
            yield return colInfo;
            AlfaDataSetColInfoArray subColumns = colInfo.Columns;
            if (subColumns != null)
                foreach (AlfaDataSetColInfo childColInfo in TraverseAllColumns(subColumns))
                    yield return childColInfo;
        }
    }

    /// <summary>
    /// Used for retrieving the column in a custom column ordering.
    /// <seealso cref="AlfaDataSet.GetColLayout, AlfaDataSet.GetColLayoutInSelection"/>
    /// </summary>
    public AlfaDataSetColInfo FindColumnById(string anId)
    {
        // The match is an exact, case-sensitive string comparison. A null anId matches a column
        // whose RunTimeId is null. The first match in pre-order wins, and null means no match.
        return TraverseAllColumns(columns).FirstOrDefault(colInfo => string.Equals(colInfo.RunTimeId, anId));
    }

}

/// <summary>
/// Holds one parsed instruction of the form func(arg1, "arg 2");name.
/// </summary>
public class AlfaDataSetInstruction
{
    string name = "";
    string function = "";
    AlfaStrArray args = new AlfaStrArray();
    string expression = "";

    /// <summary>
    /// Set only by the constructor; a later call to Parse updates Expression but not this value.
    /// </summary>
    public string OriginalExpression { get; private set; } = string.Empty;

    public AlfaDataSetInstruction()
    {
    }

    /// <summary>
    /// Parses right away, so invalid text makes the constructor throw AlfaCoreException.
    /// </summary>
    public AlfaDataSetInstruction(string anExpr)
    {
        OriginalExpression = anExpr;
        Parse(anExpr);
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public string Function
    {
        get
        {
            return function;
        }
        set
        {
            function = value;
        }
    }

    public AlfaStrArray Args
    {
        get
        {
            return args;
        }
    }

    public string Expression
    {
        get
        {
            return expression;
        }
        set
        {
            expression = value;
        }
    }

    /// <summary>
    /// Resets function and args but not name, so an expression with nothing after its last ';'
    /// keeps the previous name.
    /// </summary>
    public void Parse(string anExpr)
    {
        // Expression keeps the text before trimming; everything after this works on the trimmed
        // copy.
        expression = anExpr;
        function = "";
        args.Clear();
        string msg = string.Format(Tr.Translate ("Invalid instruction {0}."), anExpr);
        anExpr = anExpr.Trim();

        // Four characters is the shortest text accepted, as in "f();".
        if (anExpr.Length < 4)
            throw new AlfaCoreException(msg);

        // There must be a '(' and it cannot be the first character, so the function name is never
        // empty.
        int pos = anExpr.IndexOf('(');
        if (pos <= 0)
            throw new AlfaCoreException(msg);

        // The last ';' ends the call, so semicolons inside the arguments are allowed.
        int posSemicol = anExpr.LastIndexOf(";");
        if (posSemicol == -1)
            throw new AlfaCoreException(string.Format(Tr.Translate ("Missing ';' at the end of instruction {0}."), anExpr));

        // Any text after the last ';' is trimmed and becomes the name; "sum(a,b); total" gives the
        // name "total".
        if (anExpr.Length > posSemicol + 1)
            name = anExpr.Substring(posSemicol + 1).Trim();

        //extract the function name and the arguments list from inside the parentheses
        if (anExpr[posSemicol - 1] != ')')
            throw new AlfaCoreException(string.Format(Tr.Translate ("Missing ')' at the end of arguments in instruction {0}."), anExpr));
        // The function name is everything before the first '(', and it is not trimmed.
        function = anExpr.Substring(0, pos);
        // Takes the text between the '(' and the ')' just before the ';'. For "f(a,b);" pos is 1
        // and posSemicol is 6, so 3 characters are taken, giving "a,b".
        string argsPart = anExpr.Substring(pos + 1, posSemicol - pos - 2);

        string currentArg = "";
        bool insideQuotes = false;
        // Stays true until an opening quote is seen in the current argument. Unquoted arguments
        // are trimmed; quoted ones keep their spaces exactly.
        bool indefiniteArg = true; //there is no way to default to a null vslue if there are no obvious symbols in the front :(
        //so I have to resort to this variable backtracking ugliness
        pos = 0;
        while (pos < argsPart.Length)
        {
            // Only a comma outside quotes ends an argument. For "\"x \", y" the arguments are "x "
            // (kept untrimmed because it was quoted) and "y".
            if (argsPart[pos] == ',' && !insideQuotes)
            {
                //separates the arguments 
                //upon encountering a comma, the current argument has been completely read
                if (indefiniteArg)
                    currentArg = currentArg.Trim();

                args.Add(currentArg);
                currentArg = "";
                indefiniteArg = true;
                pos++;
                //but there might be spaces between the comma and the next argument
                for (; pos < argsPart.Length; pos++)
                {
                    if (argsPart[pos] != ' ')
                        break;
                }
            }
            else if (argsPart[pos] == '\\' && pos < argsPart.Length - 1)
            {
                currentArg = currentArg + argsPart[pos + 1].ToString();
                pos = pos + 2;
            }
            else if (argsPart[pos] == '"')
            {
                // Quote characters are not added to the argument. If a quote is never closed, all
                // later commas stay inside that argument.
                insideQuotes = !insideQuotes;
                if (insideQuotes)
                {
                    indefiniteArg = false;
                }
                pos++;
            }
            else
            {
                currentArg = currentArg + argsPart[pos].ToString();
                pos++;
            }
        }

        if (indefiniteArg)
            currentArg = currentArg.Trim();
        // The last argument is always added, so "f();" yields one empty argument and never an
        // empty list.
        args.Add(currentArg);
    }
}
