/*
 * Keeps a table of named columns and rows. The row list doubles as an outline: top-level rows sit
 * in `rows`, expanding a row splices its visible descendants in right after it, and collapsing
 * removes them again. Methods that work on the whole tree start only from Level 0 rows, so
 * expanded children already in the list are not visited twice. Column value types sit in an array
 * that runs parallel to `columns` by index. They are either read from the first row or resolved by
 * walking dotted property paths through model classes. Selection is kept twice: as an IsSelected
 * flag on each listed row, and as a separate list of points for single cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using QuanoLix;
using Timeout = System.Threading.Timeout;

namespace AlfaCore
{
    public partial class AlfaDataSet : IDisposable
    {
        #region Initialization
        /// <summary>
        /// Leaves everything to the field initializers, so columns, sort columns, rows and filters
        /// start as empty arrays, and valueTypes starts as null.
        /// </summary>
        public AlfaDataSet()
        {
        }

        /// <summary>
        /// Replaces the initial column array with one built from aColNames, with ',' passed as the
        /// separator; sort columns stay empty.
        /// </summary>
        public AlfaDataSet( String aColNames ) : this()
        {
            columns = new AlfaStrArray( aColNames, ',' );
        }
        /// <summary>
        /// Copies the names into the existing column array instead of replacing it.
        /// </summary>
        public AlfaDataSet( AlfaStrArray aColNames ) : this()
        {
            columns.Set( aColNames );
        }

        /// <summary>
        /// Runs the column constructor first, so both name lists are set before the body returns.
        /// </summary>
        public AlfaDataSet( String aColNames, String aSortNames ) : this( aColNames )
        {
            sortCols = new AlfaStrArray( aSortNames, ',' );
        }

        public AlfaDataSet( AlfaStrArray aColNames, AlfaStrArray aSortNames ) : this( aColNames )
        {
            sortCols.Set( aSortNames );
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// The only resource released here is the font cache.
        /// </summary>
        public void Dispose()
        {
            DisposeFonts();
        }

        /// <summary>
        /// Disposes every Font stored as a value in the hashtable, then drops the table so a second
        /// call returns early. Values that are not Font would make the cast throw partway through.
        /// </summary>
        public void DisposeFonts()
        {
            if ( disposableFonts == null )
                return;
            IDictionaryEnumerator iterator = disposableFonts.GetEnumerator();
            while ( iterator.MoveNext() ) {
                Font font = (Font)iterator.Value;
                font.Dispose();
            }
            disposableFonts = null;		
        }
        #endregion

        #region Column index dictionary methods and properties
        private Dictionary<String,int> colIndexDict;
        public Dictionary<String,int> ColumnIndexDictionary => colIndexDict;

        /// <summary>
        /// Rebuilds the name-to-index map from the current column order, reusing the dictionary
        /// when it exists. The map is a snapshot, so call this again after columns change.
        /// Dictionary.Add throws ArgumentException if two columns share a name.
        /// </summary>
        public void CreateColumnIndexDictionary()
        {
            if ( colIndexDict == null )
                colIndexDict = new Dictionary<String,int>();
            else
                colIndexDict.Clear();
            for ( int i = 0;  i < columns.Count; i++ )
                colIndexDict.Add( columns[i], i );
        }
        #endregion

        #region Row filters properties and methods
        public AlfaFilterArray RowFilters => rowFilters;
        #endregion

        #region Static methods and properties
        const String SetRowCategoriesInstructionName = "SETROWCATEGORIES";
        public const String SetDynamicWebLinkInstructionName = "SETDYNAMICWEBLINK";
        public const String ContextArgsSelectedButtonKey = "argselectedbuttonkey";
        public const String ContextArgsTargetPropertiesKey = "argtargetpropertieskey";
        public const String ObjectNavigationColumnID = "c_object";
        public const int RootLevelParentRowID = -1;

        public String Instructions => instructions;

        /// <summary>
        /// Count only covers rows in the list, so a set whose rows are all collapsed children still
        /// counts its top-level rows. NotNullWhen(false) lets callers use ds without a null check
        /// after a false result.
        /// </summary>
        public static bool IsNullOrEmpty( [NotNullWhen(false)] AlfaDataSet? ds )
        {
            if ( ( ds == null ) || ( ds.Count == 0 ) )
                return true;
            return false;
        }
        #endregion

        #region Properties, Data Members

        // creates a new array of rows with the specified size
        public void CreateRows( int aSize )
        {
            rows = new AlfaDataSetRowArray( aSize );
        }

        // Name of the row dataset
        String name = "";
        public String Name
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

        // type of information shown in tree column
        // can be RowNumber, RowCount, Reference or None
        DSTreeInfoType treeInfoType = DSTreeInfoType.RowNumber;
        public DSTreeInfoType TreeInfoType
        {
            get
            {
                return treeInfoType;
            }
            set
            {
                treeInfoType = value;
            }
        }

        // find the deepest tree level in dataset
        public int TreeDepth()
        {
            int depth = 0;

            foreach ( AlfaDataSetRow row in this.rows ) {
                depth = Math.Max( depth, row.GetDepth() );
            }

            return depth;
        }

        bool bInlineNavigation = false;
        public bool InlineNavigation
        {
            get
            {
                return bInlineNavigation;
            }
            set
            {
                bInlineNavigation = value;
            }
        }

        // array of cell selections, each point contains
        // p.Y - row index, p.X - column index 
        ArrayList selectedCells = new ArrayList();
        /// <summary>
        /// The getter returns a fresh array, so editing it does not change the selection. The
        /// setter replaces the whole list, and a null value throws on value.Length.
        /// </summary>
        public Point[] SelectedCells
        {
            get
            {
                Point[] cells = new Point[selectedCells.Count];
                for ( int i = 0; i < selectedCells.Count; i++ )
                    cells[i] = (Point)selectedCells[i];
                return cells;
            }
            set
            {
                selectedCells = new ArrayList( value.Length );
                for ( int i = 0; i < value.Length; i++ )
                    selectedCells.Add( value[i] );
            }
        }

        // true if allow sorting by column title mouse click
        private bool bSortable = true;
        public bool IsSortable
        {
            get
            {
                return bSortable;
            }
            set
            {
                bSortable = value;
            }
        }

        // True if contains implicit tree structure
        bool bTree = false;
        public bool IsTree
        {
            get
            {
                return bTree;
            }
            set
            {
                bTree = value;
            }
        }

        // if rows tree structure is created, generates Row ID and RowParent ID
        // automatically, starting with 1
        // if startAfter is specified IDs are generated starting with this value+1
        public void GenerateRowID( int? startAfter = null )
        {
            // With startAfter = 10, the first generated ID is 11. With no value, numbering starts
            // at 1.
            int startId = ( startAfter == null ? 1 : startAfter.Value + 1 );
            int totalRowsCount = 0;
            // Only top-level rows start the walk. startId and totalRowsCount go by ref, so
            // numbering carries on from one tree to the next instead of restarting. Expanded
            // children in the list are skipped here, which keeps them from being numbered twice.
            for ( int i = 0; i < rows.Count; i++ ) {
                if ( rows[i].Level == 0 )
                    rows[i].GenerateRowID( ref startId, ref totalRowsCount );
            }

            // Stores the total the row walk counted. GetRowsCount recounts on its own and does not
            // read this field.
            this.calculatedTotalRowsNumber = totalRowsCount;
        }

        AlfaDataSetInfo dsInfo;
        public AlfaDataSetInfo Info
        {
            get
            {
                return dsInfo;
            }
            set
            {
                dsInfo = value;
            }
        }

        String curSortColumn = "";
        public String CurrentSortColumn
        {
            get
            {
                return curSortColumn;
            }
            set
            {
                curSortColumn = value;
            }
        }

        SqlSortOrder sortOrder;
        public SqlSortOrder SortOrder
        {
            get
            {
                return sortOrder;
            }
            set
            {
                sortOrder = value;
            }
        }

        // Tag object for external needs
        Object tag = null;
        public Object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        ArrayList sortRanges = new ArrayList();
        public ArrayList SortRanges
        {
            get
            {
                return sortRanges;
            }
        }

        internal AlfaModelSource ms = null;
        public AlfaModelSource ModelSource
        {
            get
            {
                return ms;
            }
            set
            {
                ms = value;
            }
        }

        AlfaRefArray baseReferences = new AlfaRefArray();
        public AlfaRefArray BaseReferences
        {
            get
            {
                return baseReferences;
            }
            set
            {
                baseReferences = value;
            }
        }

        private bool bIgnoreRights = false;
        public bool IgnoreRights
        {
            get
            {
                return bIgnoreRights;
            }
            set
            {
                bIgnoreRights = value;
            }
        }

        /// <summary>
        /// This counts the rows currently in the list: top-level rows plus expanded descendants,
        /// but not collapsed ones.
        /// </summary>
        public int Count
        {
            get
            {
                return rows.Count;
            }
        }

        String caption = "";
        public String Caption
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

        private bool bHasStatusCol;
        public bool HasStatusCol
        {
            get
            {
                return bHasStatusCol;
            }
            set
            {
                bHasStatusCol = value;
            }
        }

        private bool bHasInfoCol;
        public bool HasInfoCol
        {
            get
            {
                return bHasInfoCol;
            }
            set
            {
                bHasInfoCol = value;
            }
        }

        public bool HasColumn( String aColName )
        {
            return columns.Contains( aColName );
        }

        DataSetSelMode selMode = DataSetSelMode.Single;
        public DataSetSelMode SelectionMode
        {
            get
            {
                return selMode;
            }
            set
            {
                selMode = value;
            }
        }

        private bool bThrowValueException = true;
        public bool ThrowValueException
        {
            get
            {
                return bThrowValueException;
            }
            set
            {
                bThrowValueException = value;
            }
        }

        /// <summary>
        /// Stops at the first changed row. Only rows in the list are checked.
        /// </summary>
        public bool Changed
        {
            get
            {
                for ( int i = 0; i < rows.Count; i++ ) {
                    if ( this[i].Changed )
                        return true;
                }
                return false;
            }
        }

        public void ClearChanged()
        {
            for ( int i = 0; i < rows.Count; i++ ) {
                this[i].Changed = false;
            }
        }

        /// <summary>
        /// The getter collects the references of selected rows in list order. The setter selects
        /// rows whose reference is in value and clears every other row, so it replaces the
        /// selection rather than adding to it.
        /// </summary>
        public AlfaRefArray Selection
        {
            get
            {
                AlfaRefArray sel = new AlfaRefArray();
                for ( int i = 0; i < rows.Count; i++ ) {
                    if ( rows[i].IsSelected )
                        sel.Add( rows[i].Reference );
                }
                return sel;
            }
            set
            {
                for ( int i = 0; i < rows.Count; i++ ) {
                    if ( value.IndexOf( rows[i].Reference ) != -1 ) {
                        rows[i].IsSelected = true;
                    } else {
                        rows[i].IsSelected = false;
                    }
                }
            }
        }

        public AlfaIntArray SelectedIndexes
        {
            get
            {
                AlfaIntArray sel = new AlfaIntArray();
                for ( int i = 0; i < rows.Count; i++ ) {
                    if ( rows[i].IsSelected )
                        sel.Add( i );
                }
                return sel;
            }
            // Only ever sets rows to selected and never clears the others. Indexes outside
            // 0..Count-1 are ignored. Use ResetSelection to make the given indexes the whole
            // selection.
            set
            {
                for ( int i = 0; i < value.Count; i++ ) {
                    int index = value[i];
                    if ( index >= 0 && index < rows.Count )
                        rows[index].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// SelectedIndexes is rebuilt by a full scan on each access, so this scans twice. It
        /// returns the selected row with the lowest list index.
        /// </summary>
        public AlfaDataSetRow? GetFirstSelectedRow()
        {
            if ( this.SelectedIndexes.Count == 0 )
                return null;
            return this[this.SelectedIndexes[0]];
        }

        public AlfaDataSetRow? GetFirstChangedRow()
        {
            for ( int i=0; i<this.Rows.Count; i++ ) {
                if ( this.Rows[i].Changed ) {
                    return this.Rows[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reads column iCol from the first selected row in list order; returns "" when nothing is
        /// selected.
        /// </summary>
        public String GetSelectedValue( int iCol )
        {
            for ( int i = 0; i < rows.Count; i++ ) {
                if ( rows[i].IsSelected )
                    return rows[i].GetString( iCol, true );
            }
            return "";
        }

        /// <summary>
        /// Maps the first selected cell to that row's RowID and the column's RunTimeId, found
        /// through its column info by name. A missing column info, an out-of-range row or any
        /// exception gives (null, "").
        /// </summary>
        public (int? rowRuntimeId, String colRuntimeId) GetFirstSelectedColRuntimeId()
        {
            try {
                (int rowIndex, int colIndex) = this.GetFirstSelectedCell();
                if ( rowIndex >= -1 && colIndex>-1 ) {
                    AlfaDataSetColInfo? colInfo = this.GetColInfo( this.columns[colIndex] );
                    if ( ( colInfo != null ) && ( Count>rowIndex ) ) {
                        return ( rowRuntimeId: this.Rows[rowIndex].RowID, colRuntimeId: colInfo.RunTimeId );
                    }
                }
                return ( rowRuntimeId: null, colRuntimeId: "" );
            } catch ( Exception ) {

            }

            return ( rowRuntimeId: null, colRuntimeId: "" );
        }

        int currentRowIndex = -1;
        public int CurrentRowIndex
        {
            get
            {
                return currentRowIndex;
            }
            set
            {
                currentRowIndex = value;
            }
        }

        public AlfaDataSetRow CurrentRow => this[currentRowIndex];
        #endregion

        #region Private Data Members
        /// <summary>
        /// valueTypes is indexed like columns and may be null until CreateValueTypes, GetValueTypes
        /// or a copy sets it. The rows list holds only the rows currently shown, in display order.
        /// </summary>
        AlfaStrArray columns = new AlfaStrArray();
        AlfaStrArray sortCols = new AlfaStrArray();
        AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
        AlfaDataSetRowArray headerRows = new AlfaDataSetRowArray();
        AlfaValueType[]     valueTypes;
        AlfaFilterArray     rowFilters = new AlfaFilterArray();
        Hashtable           disposableFonts;
        Hashtable           internalHash;
        String              instructions = "";
        AlfaStrArray        formattedColumns = new AlfaStrArray();
        #endregion

        #region Internals
        public AlfaValueType[] ValueTypes { get { return valueTypes; } set { valueTypes = value; } }

        /// <summary>
        /// No bounds or null check: a null valueTypes gives NullReferenceException, and a bad iCol
        /// gives IndexOutOfRangeException.
        /// </summary>
        public AlfaValueType GetColumnType( int iCol )
        {
            return valueTypes[iCol];
        }

        bool bOverflow = false;
        public bool Overflow
        {
            get
            {
                return bOverflow;
            }
            set
            {
                bOverflow = value;
            }
        }

        public AlfaStrArray Columns => columns;

        public AlfaStrArray SortColumns => sortCols;


        /// <summary>
        /// Collects the distinct, non-empty references of the given rows and hands them to the
        /// model source in one GetInstances call. When source is an ICollection, its Count presizes
        /// the array. Without a ModelSource nothing is loaded.
        /// </summary>
        public void PreloadInstances( IEnumerable<AlfaDataSetRow> source )
        {
            if ( this.ModelSource == null ) 
                return;

            AlfaInstRefArray refs;
            if ( (source as ICollection<AlfaDataSetRow>)?.Count is int count )
                refs = new AlfaInstRefArray( count );
            else
                refs = new AlfaInstRefArray();

            foreach ( var instRef in source.Select( row => row.Reference ).Where( rf => !AlfaReference.IsNullOrEmpty( rf ) ).Distinct().Select( rf => new AlfaInstRef( rf ) ) )
                refs.Add( instRef );

            this.ModelSource.GetInstances( refs );
        }

        /// <summary>
        /// Like the overload above, but draws rows from TraverseAllRows and presizes the array to
        /// the visible Count.
        /// </summary>
        public void PreloadInstances()
        {
            if ( ModelSource == null )
                return;

            var refs = new AlfaInstRefArray( this.Count );

            foreach ( var instRef in this.TraverseAllRows().Where( r => !AlfaReference.IsNullOrEmpty( r.Reference ) ).Select( r => r.Reference ).Distinct().Select( rf => new AlfaInstRef( rf ) ) )
                refs.Add( instRef );

            this.ModelSource.GetInstances( refs );
        }
        #endregion

        #region The CRUD of TorlafenDataset
        #region Clear
        /// <summary>
        /// Resets only the columns, sort columns, rows, info and current sort column. valueTypes,
        /// cell selection, sort ranges and the flags keep their values.
        /// </summary>
        public void Clear()
        {
            columns.Clear();
            sortCols.Clear();
            rows.Clear();
            dsInfo = null;
            curSortColumn = "";
        }
        #endregion

        #region TotalRowsNumber methods and properties

        int calculatedTotalRowsNumber;

        /// <summary>
        /// Sums the row counts of top-level rows only. Each row is asked for its own count, so
        /// expanded children in the list are not added a second time. This can be larger than
        /// Count, which sees only listed rows.
        /// </summary>
        public int GetRowsCount()
        {
            int totalRowsNumber = 0;
            
            foreach ( var row in this.rows ) {
                if ( row.Level == 0 )   
                    totalRowsNumber += row.GetRowsCount();
            }

            return totalRowsNumber;
        }

        #endregion

        #region GetRowReferences
        /// <summary>
        /// Lazy and index-based: references are read from the list as the caller enumerates, so
        /// later edits to rows show up in the sequence.
        /// </summary>
        public IEnumerable<AlfaReference> GetRowReferences()
        {
            for ( int i = 0; i < rows.Count; ++i ) {
                yield return rows[i].Reference;
            }
        }
        #endregion

        #region SetColXXXSubType
        /// <summary>
        /// Changes only the recorded column type and leaves row values alone. An unknown column
        /// name, or no type array, does nothing.
        /// </summary>
        public void SetDWBColSubType( String aColName, AlfaValueType aSubType )
        {
            int iCol = GetColIndex( aColName );
            if ( iCol == -1 )
                return;

            if ( valueTypes != null )
                valueTypes[iCol] = aSubType;
        }

        public void SetColDateSubType( String aColName, AlfaValueType aSubType )
        {
            int iCol = GetColIndex( aColName );
            if ( iCol == -1 )
                return;

            if ( valueTypes != null )
                valueTypes[iCol] = aSubType;

            // Row values are updated through each top-level row's own SetColDateSubType, not
            // through the expanded children that sit in the list.
            for ( int i = 0; i < Count; i++ ) {
                if ( this[i].Level == 0 ) {
                    this[i].SetColDateSubType( iCol, aSubType );
                }
            }
        }

        public void SetColRefImageArraySubType( String aColName, bool bInitializeValue = false )
        {
            int iCol = GetColIndex( aColName );
            if ( iCol == -1 )
                return;

            // When no type array exists, nothing changes, even if bInitializeValue is true.
            if ( valueTypes != null ) {
                valueTypes[iCol] = AlfaValueType.RefImageArray;

                if ( bInitializeValue ) {
                    // Puts a new empty value into the column of each top-level row only, replacing
                    // whatever was there.
                    for ( int i = 0; i < rows.Count; i++ ) {
                        if ( rows[i].Level == 0 ) {
                            rows[i].Values[iCol] = new AlfaRefImageArrayValue();
                        }
                    }
                }
            }
        }
        #endregion

        #region SetTreeColumns
        /// <summary>
        /// Every end column is set: true if its name is in the comma list, false otherwise, so
        /// earlier choices are not kept. Needs Info; returns at once without it.
        /// </summary>
        public void SetTreeColumns( String aColNames )
        {
            if ( dsInfo == null )
                return;

            AlfaStrArray colNames = new AlfaStrArray( aColNames, ',' );
            AlfaDataSetColInfoArray endCols = dsInfo.GetEndColumns();
            for ( int i = 0; i < endCols.Count; i++ ) {
                AlfaDataSetColInfo endCol = endCols[i];
                if ( colNames.Contains( columns[endCol.ColIndex] ) )
                    endCol.IsTreeColumn = true;
                else
                    endCol.IsTreeColumn = false;
            }
        }
        #endregion

        #region GetNameValueCollectionFromRow
        /// <summary>
        /// iRow indexes the list of rows currently shown. Keys are column names and values are each
        /// cell's ToString().
        /// </summary>
        public AlfaNameValueCollection GetNameValueCollectionFromRow( int iRow )
        {
            AlfaNameValueCollection nvCol = new AlfaNameValueCollection( columns.Count );
            AlfaDataSetRow row = rows[iRow];
            for ( int i=0; i < columns.Count; i++ )
                nvCol[columns[i]] = row[i].ToString();

            return nvCol;
        }
        #endregion

        #region CreateEmptyCopy
        /// <summary>
        /// Copies column and sort names, and gives the copy its own valueTypes array, so changing
        /// the copy's types leaves this set alone. The model source is shared. Info is deep-copied
        /// only when bCopyInfo is true and Info is set. No rows or other settings are copied.
        /// </summary>
        public AlfaDataSet CreateEmptyCopy( bool bCopyInfo )
        {
            AlfaDataSet copyDs = new AlfaDataSet();
            copyDs.ms = ms;
            copyDs.columns.Set( columns );
            copyDs.sortCols.Set( sortCols );
            if ( bCopyInfo && dsInfo != null ) {
                copyDs.dsInfo = new AlfaDataSetInfo();
                copyDs.dsInfo.Copy( dsInfo );
            }
            copyDs.valueTypes = null;
            if ( valueTypes != null ) {
                copyDs.valueTypes = new AlfaValueType[valueTypes.Length];
                for ( int i = 0; i < valueTypes.Length; i++ )
                    copyDs.valueTypes[i] = valueTypes[i];
            }
            return copyDs;
        }
        #endregion

        /// <summary>
        /// Searches only the rows in the list, so a row inside a collapsed parent is not found by
        /// its ID.
        /// </summary>
        public int FindRowIndexByRowId( int rowId )
        {
            return rows.FindIndex( row => ( row.RowID == rowId ) );
        }

        #region ToggleRow,ExpandRow,ExpandAllRows,CollapseRow,CollapseAllRows
        public void ToggleRow( int index )
        {
            if ( rows[index].IsExpanded ) {
                CollapseRow( index );
            } else {
                ExpandRow( index );
            }
        }

        /// <summary>
        /// Callers treat -1 as an unknown column.
        /// </summary>
        public int GetColIndex( String aColName )
        {
            return columns.IndexOf( aColName );
        }

        /// <summary>
        /// The local sortCols hides the field of the same name. Unknown names are skipped, so with
        /// columns a,b the string "b,x,a" gives [1,0].
        /// </summary>
        public AlfaIntArray GetColIndexes( String aCols )
        {
            var sortCols = new AlfaStrArray( aCols, ',' );

            AlfaIntArray sortInds = new AlfaIntArray();
            for ( int i=0; i<sortCols.Count; i++) {
                int colIndex = this.columns.IndexOf( sortCols[i] );
                if ( colIndex >= 0 )
                    sortInds.Add( colIndex );
            }
            return sortInds;
        }

        /// <summary>
        /// Rows already expanded return early, which is what lets ExpandRowToReference and CopyFrom
        /// call this safely.
        /// </summary>
        public void ExpandRow( int index )
        {
            AlfaDataSetRow row = rows[index];
            if ( row.IsExpanded )
                return;
            row.Expand();
            AlfaDataSetRowArray expandRows = new AlfaDataSetRowArray();
            // Expand runs first, so GetVisibleRows sees the row as open when it collects the
            // descendants to show.
            row.GetVisibleRows( expandRows );
            // Children go right after the parent, in order: a parent at 2 with three visible rows
            // puts them at 3, 4 and 5. The Add branch runs only while the parent is the last row.
            // After the first append, index+i+1 already points at the end of the list.
            for ( int i = 0; i < expandRows.Count; i++ ) {
                if ( index == rows.Count - 1 )
                    rows.Add( expandRows[i] );
                else
                    rows.Insert( index + i + 1, expandRows[i] );
            }
        }

        /// <summary>
        /// Rebuilds the list from what GetAllChildRows collects for each top-level row, then flags
        /// every collected row as expanded, leaves included. The old list object is dropped, not
        /// edited.
        /// </summary>
        public void ExpandAllRows()
        {
            AlfaDataSetRowArray expandRows = new AlfaDataSetRowArray();
            for ( int i = 0; i < rows.Count; i++ ) {
                if ( rows[i].Level == 0 )
                    rows[i].GetAllChildRows( expandRows );
            }
            for ( int i = 0; i < expandRows.Count; i++ )
                expandRows[i].IsExpanded = true;

            rows = expandRows;
        }

        /// <summary>
        /// Only the first top-level tree holding aRef is used. If aRef is itself a top-level row
        /// there is nothing to open.
        /// </summary>
        public void ExpandRowToReference( AlfaReference aRef )
        {
            for ( int i = 0; i < rows.Count; i++ ) {
                if ( rows[i].Level == 0 ) {
                    if ( rows[i].Reference.Equals( aRef ) )
                        return;
                    AlfaDataSetRow aRow = rows[i].GetRowByRef( aRef );
                    if ( aRow != null ) {
                        AlfaDataSetRowArray arrowArray = new AlfaDataSetRowArray();
                        // Ancestors are gathered from the nearest parent upward. For C under B
                        // under A, the array is [B, A].
                        while ( aRow.Parent != null ) {
                            arrowArray.Add( aRow.Parent );
                            aRow = aRow.Parent;
                        }
                        // Expands from the outermost ancestor inward, so each ancestor is already
                        // in the list when IndexOfObject looks it up. In the example, A opens
                        // before B.
                        for ( int j = arrowArray.Count-1; j >= 0; j-- )
                            ExpandRow( rows.IndexOfObject( arrowArray[j] ) );
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Leaf or already-collapsed rows are left as they are.
        /// </summary>
        public void CollapseRow( int index )
        {
            AlfaDataSetRow row = rows[index];
            if ( !row.HasChildren || !row.IsExpanded )
                return;
            
            // The count must be taken before Collapse, while the descendants still count as
            // visible.
            int visibleRows = row.GetVisibleRowsCount();
            row.Collapse();
            // Removes from the back, so earlier indexes stay valid. Index 3 with 2 visible rows
            // removes 5, then 4.
            for ( int i = index + visibleRows; i > index; i-- )
                rows.RemoveAt( i );
        }

        public void CollapseAllRows()
        {
            // Walks backwards, so rows removed after position i do not shift the top-level rows
            // still to be handled. CollapseDeep then also closes nested rows that CollapseRow left
            // expanded.
            for ( int i = Count-1; i >= 0; i-- ) {
                if ( this[i].Level == 0 && this[i].HasChildren ) {
                    CollapseRow( i );
                    this[i].CollapseDeep();
                }
            }
        }

        public IEnumerable<AlfaDataSetRow> EnumerateRowsDeep()
        {
            // A stack of enumerators gives a depth-first, pre-order walk without recursion. Each
            // row is yielded before its children, and the stack top is always the innermost
            // unfinished child list. The walk is lazy and starts from the rows in the list.
            Stack<IEnumerator<AlfaDataSetRow>> _rowsStack = new Stack<IEnumerator<AlfaDataSetRow>>();
            _rowsStack.Push( rows.Enumerate().GetEnumerator() );

            while ( _rowsStack.Any() ) {
                var en = _rowsStack.Peek();
                if ( en.MoveNext() ) {
                    var row = en.Current;
                    yield return row;
                    var childrenRows = row.Rows;

                    if ( childrenRows != null ) {
                        _rowsStack.Push( childrenRows.Enumerate().GetEnumerator() );
                    }
                } else {
                    _rowsStack.Pop();
                }
            }
        }
        #endregion

        #region CreatePropertyTree & CreateValueTypes
        /// <summary>
        /// Each column is split on '.' into a property path and added under a root node for aClass.
        /// The column index is passed along with the path.
        /// </summary>
        AlfaPropTreeNode CreatePropertyTree( AlfaClass aClass )
        {
            AlfaPropTreeNode root = new AlfaPropTreeNode( aClass );
            for ( int i = 0; i < columns.Count; i++ ) {
                AlfaStrArray props = new AlfaStrArray( columns[i], '.' );
                root.CreateChildNodes( ms, props, 0, i );
            }
            return root;
        }

        /// <summary>
        /// Reads each column's type from the first row's value. With no rows or no columns,
        /// valueTypes keeps its earlier contents.
        /// </summary>
        public void CreateValueTypes()
        {
            if ( rows.Count == 0 || columns.Count == 0 )
                return;

            valueTypes = new AlfaValueType[columns.Count];
            for ( int i = 0; i < columns.Count; i++ ) {
                valueTypes[i] = rows[0][i].Type;
            }
        }

        /// <summary>
        /// Resolves each column's type by walking its dotted property path from aRootClass. Three
        /// special column names have fixed types.
        /// </summary>
        internal void GetValueTypes( AlfaClass aRootClass )
        {
            valueTypes = new AlfaValueType[columns.Count];
            AlfaStrArray props = new AlfaStrArray();
            for ( int i = 0; i < columns.Count; i++ ) {
                if ( columns[i] == "<ClassName>" )
                    valueTypes[i] = AlfaValueType.String;
                else if ( columns[i] == "<ClassCaption>" )
                    valueTypes[i] = AlfaValueType.String;
                else if ( columns[i] == "<MANDATEMASK>" )
                    valueTypes[i] = AlfaValueType.Integer;
                else {
                    // The path array is reused: Set refills it for each column.
                    props.Set( columns[i], '.' );
                    AlfaClassArray classes = new AlfaClassArray();
                    classes.Add( aRootClass );
                    bool bRefArr = false;
                    for ( int j = 0; j < props.Count; j++ ) {
                        AlfaProperty? itsProp = null;
                        // Candidate classes are tried in order, and the first one that defines the
                        // segment wins.
                        for ( int k = 0; k < classes.Count; k++ ) {
                            itsProp = classes[k].GetProperty( props[j] );
                            if ( itsProp != null )
                                break;
                        }

                        // Throws when no candidate class has the segment. This also happens when a
                        // reference's TypeInfo named no class that FindClassByName could find,
                        // which leaves the candidate list empty.
                        if ( itsProp == null ) {
                            throw new AlfaCoreException( Tr.Translate( "Invalid property name" ) + " " + columns[i] + ":" + props[j] );
                        }

                        // On the last segment, if any earlier segment was a reference array, the
                        // array form of the type is used. For example, "Items.Name" with Items as
                        // ReferenceArray and Name as String gives the array type for String.
                        if ( j == props.Count - 1 ) {
                            if ( bRefArr ) {
                                valueTypes[i] = AlfaValue.GetArrayValueType( itsProp.Type );
                            } else {
                                valueTypes[i] = itsProp.Type;
                            }
                            break;
                        } else {
                            // An intermediate segment must name its target classes in TypeInfo,
                            // because only those classes become the candidates for the next
                            // segment.
                            if ( itsProp.TypeInfo.Count == 0 ) {
                                throw new AlfaCoreException( Tr.Translate( "The TypeInfo attribute of the property of type 'Reference' has not been defined in the dataset" ) + " " + columns[i] + ":" + props[j] );
                            }
                            classes.Clear();
                            for ( int k = 0; k < itsProp.TypeInfo.Count; k++ ) {
                                AlfaClass? aClass = ms.FindClassByName( itsProp.TypeInfo[k] );
                                if ( aClass != null )
                                    classes.Add( aClass );
                            }
                            if ( itsProp.Type == AlfaValueType.ReferenceArray ) {
                                bRefArr = true;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region CreateTranslatedValue
        /// <summary>
        /// Moves the text from the translation column into TranslatedDatum on the base column's
        /// string values, then drops the translation column. Empty translations leave the base
        /// value alone. The base column must hold string values, because it is cast to
        /// TorlafenStrValue.
        /// </summary>
        public void CreateTranslatedValue( String aBaseCol, String aTrCol )
        {
            int iBaseCol = GetColIndex( aBaseCol );
            if ( iBaseCol == -1 )
                return;

            int iTrCol = GetColIndex( aTrCol );
            if ( iTrCol == -1 )
                return;

            // Only rows in the list are visited, so collapsed descendants get no translation here.
            for ( int i = 0; i < Count; i++ ) {
                AlfaValue aValue = rows[i][iBaseCol];
                String trValue = rows[i].GetString( iTrCol, true );
                if ( !String.IsNullOrEmpty( trValue ) ) {
                    ( (AlfaStrValue)aValue ).TranslatedDatum = trValue;
                }
            }
            // Removal comes after the loop, so iTrCol stays valid while it is read.
            RemoveColumn( aTrCol );
        }
        #endregion

        #region CopyFrom, CreateCopy (non-recursive), CloneGeneratedRows
        public void CopyFrom( AlfaDataSet aDataSet )
        {
            ms = aDataSet.ms;
            // The empty copy is made only to get deep copies of Info and valueTypes from the
            // source.
            AlfaDataSet aDs = aDataSet.CreateEmptyCopy( true );
            dsInfo = aDs.Info;
            valueTypes = aDs.valueTypes;
            name = aDataSet.name;
            bTree = aDataSet.bTree;
            columns.Set( aDataSet.columns );
            sortCols.Set( aDataSet.sortCols );
            bSortable = aDataSet.bSortable;
            sortOrder = aDataSet.sortOrder;
            curSortColumn = aDataSet.curSortColumn;
            // Sort ranges are rebuilt as new SortRange objects, not shared with the source. Tag,
            // set below, is shared by reference.
            sortRanges = new ArrayList();
            for ( int i = 0; i < aDataSet.sortRanges.Count; i++ ) {
                SortRange aRange = aDataSet.sortRanges[i] as SortRange;
                SortRange newRange = new SortRange( aRange.Start, aRange.Count );
                sortRanges.Add( newRange );
            }
            bOverflow = aDataSet.bOverflow;
            caption = aDataSet.caption;
            selMode = aDataSet.selMode;
            bHasStatusCol = aDataSet.bHasStatusCol;
            bHasInfoCol = aDataSet.bHasInfoCol;
            bThrowValueException = aDataSet.bThrowValueException;
            baseReferences.Set( aDataSet.baseReferences );
            bIgnoreRights = aDataSet.bIgnoreRights;
            tag = aDataSet.tag;
            treeInfoType = aDataSet.treeInfoType;
            currentRowIndex = aDataSet.currentRowIndex;
            bInlineNavigation = aDataSet.bInlineNavigation;
            internalHash = null;
            // Existing rows are not cleared first: copied rows are appended.
            Rows.Capacity = aDataSet.Count;
            for ( int i = 0; i < aDataSet.Count; i++ ) {
                AlfaDataSetRow aRow = aDataSet[i];
                // In a tree, only top-level rows are copied, since each CreateCopy(true) brings
                // its descendants. Copying listed children too would duplicate them.
                if ( !bTree || aRow.Level == 0 ) {
                    AlfaDataSetRow newRow = aRow.CreateCopy( true );
                    rows.Add( newRow );
                    // The flag is cleared first because ExpandRow returns early on expanded rows.
                    // This rebuilds the copy's visible descendants right after it.
                    if ( newRow.IsExpanded ) {
                        newRow.IsExpanded = false;
                        ExpandRow( rows.Count - 1 );
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Select, ClearSelect, SelectAll, Selected, SelectedIndex methods region
        /// <summary>
        /// Selects exactly the given indexes and clears every other row, unlike the SelectedIndexes
        /// setter. Each row costs one IndexOf over the indexes.
        /// </summary>
        public void ResetSelection( AlfaIntArray indexes )
        {
            for ( int j = 0; j < rows.Count; j++ ) {
                AlfaDataSetRow row = rows[j];
                if ( indexes.IndexOf( j ) != -1 ) {
                    row.IsSelected = true;
                } else {
                    row.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Clears both row and cell selection. ClearCellSelection below clears only cells.
        /// </summary>
        public void ClearSelect()
        {
            for ( int i = 0; i < rows.Count; i++ )
                rows[i].IsSelected = false;
            selectedCells.Clear();
        }

        public void ClearCellSelection()
        {
            selectedCells.Clear();
        }

        public void SelectAll( bool bSelect )
        {
            for ( int i = 0; i < rows.Count; i++ )
                rows[i].IsSelected = bSelect;
        }

        // aRef - reference to object, for which to mark selection,
        // bSelect - if true, aRef will be selected
        public int Select( AlfaReference aRef, bool bSelect )
        {
            // Stops at the first row whose reference matches, returning its list index, or -1 when
            // none match.
            for ( int i = 0; i < rows.Count; i++ ) {
                AlfaDataSetRow aRow = rows[i];
                if ( aRow.Reference.Equals( aRef ) ) {
                    aRow.IsSelected = bSelect;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Marks every matching row, not just the first.
        /// </summary>
        public void Select( AlfaRefArray refs, bool bSelect )
        {
            for ( int i = 0; i < rows.Count; i++ ) {
                AlfaDataSetRow aRow = rows[i];
                if ( refs.Contains( aRow.Reference ) )
                    aRow.IsSelected = bSelect;
            }
        }

        /// <summary>
        /// Matches on the first column only, and only when that value is a defined string. Rows
        /// with other types are left alone.
        /// </summary>
        public void Select( AlfaStrArray aStrArray, bool bSelect )
        {
            for ( int i = 0; i < rows.Count; i++ ) {
                AlfaDataSetRow aRow = rows[i];
                if ( aRow.Values.Count >= 1 ) {
                    AlfaValue aValue = aRow.Values[0];
                    if ( ( aValue.Type == AlfaValueType.String ) && ( aValue.Defined() ) ) {
                        if ( aStrArray.Contains( ( (AlfaStrValue)aValue ).Datum ) ) {
                            aRow.IsSelected = bSelect;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same first-column rule as above, compared with Equals to a single string, and every
        /// matching row is changed.
        /// </summary>
        public void Select( String aStr, bool bSelect )
        {
            for ( int i = 0; i < rows.Count; i++ ) {
                AlfaDataSetRow aRow = rows[i];
                if ( aRow.Values.Count >= 1 ) {
                    AlfaValue aValue = aRow.Values[0];
                    if ( ( aValue.Type == AlfaValueType.String ) && ( aValue.Defined() ) ) {
                        if ( ( (AlfaStrValue)aValue ).Datum.Equals( aStr ) ) {
                            aRow.IsSelected = bSelect;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexes at or past Count are ignored.
        /// </summary>
        public void Select( int index, bool bSelect )
        {
            if ( index < rows.Count ) {
                rows[index].IsSelected = bSelect;
            }
        }

        /// <summary>
        /// Points are stored as (column, row), so X holds the column. Selecting an existing cell
        /// adds no duplicate, and deselecting removes the single match, searching from the end.
        /// </summary>
        public void SelectCell( int iRow, int iCol, bool bSelect )
        {
            if ( bSelect ) {
                for ( int i=0; i<selectedCells.Count; i++ ) {
                    Point p = (Point)selectedCells[i];
                    if ( iRow == p.Y && iCol == p.X )
                        return;
                }
                selectedCells.Add( new Point( iCol, iRow ) );
            } else {
                for ( int i=selectedCells.Count-1; i>=0; i-- ) {
                    Point p = (Point)selectedCells[i];
                    if ( iRow == p.Y && iCol == p.X ) {
                        selectedCells.RemoveAt( i );
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan over the selected cells.
        /// </summary>
        public bool IsCellSelected( int iRow, int iCol )
        {
            for ( int i=0; i<selectedCells.Count; i++ ) {
                Point p = (Point)selectedCells[i];
                if ( iRow == p.Y && iCol == p.X )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The first cell in insertion order, not the lowest index. (-1, -1) means no cell is
        /// selected.
        /// </summary>
        public (int rowIndex, int colIndex) GetFirstSelectedCell()
        {
            if ( selectedCells.Count > 0 ) {
                Point p = (Point)selectedCells[0];
                return ( rowIndex: p.Y, colIndex: p.X );
            }
            return ( rowIndex: -1, colIndex: -1 );
        }
        
        
        #endregion
        // end Select, ClearSelect, SelectAll, Selected, SelectedIndex methods region
    }
}
