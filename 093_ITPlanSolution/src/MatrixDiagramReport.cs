/*
 * Builds a grid report from query results. Header queries produce the row and column axes, and
 * cell queries place items into the cells where a row value meets a column value. The grid is then
 * laid out and drawn either into a matrix object or onto a free diagram. CreateReport must run
 * first: it fills the flat row-major cell list that LayoutReport sizes and positions, and that
 * RenderToDiagram, RenderToMatrix and the rule managers read. The key lists xObjects and yObjects
 * are filled while the column and row header leaves are created, and they are the lookup tables
 * that match each content row to a column and a row.
 */
#nullable enable
namespace ITPlanSolution
{
    using AlfaCore;
    using QuanoLix;
    using System.Collections;
    using System.Drawing;
    using PrideRen;
    using System.Collections.Specialized;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using QuanoLix.Utilities;

    /// <summary>
    /// Holds one report build at a time: every call to CreateReport clears the cells, resets the
    /// pseudo reference counter and rebuilds all items, so the same instance can be rebuilt against
    /// other base and context references.
    /// </summary>
    public class MatrixDiagramReport : CustomReportBase, IReportContext
    {
        /// <summary>
        /// Extra height added to every item by CalcItemHeight when the report shows multiple
        /// indicators, leaving room for the indicator strip.
        /// </summary>
        public const int IndicatorStripHeight = 6;
        /// <summary>
        /// Tolerance for float and double comparisons: LayoutReport treats two item tops within it
        /// as equal, and the twin comparer treats height multipliers within it as equal, so 1.0 and
        /// 1.0005 count as the same.
        /// </summary>
        private const double FloatPrecisionTolerance = 0.001;

        private MatrixDiagramReportDef? reportDef;
        private Size defItemSize = new Size(40, 15);
        /// <summary>
        /// Total grid size in cells, header cells included; Width counts columns and Height counts
        /// rows, and GetCell uses Width as the row stride.
        /// </summary>
        private Size matrixSize = new Size(0, 0);
        /// <summary>
        /// Number of header columns (Width) and header rows (Height) at the top left of the grid;
        /// data cells start at column Width and row Height. Either can be 0 when a partial
        /// definition lacks that axis.
        /// </summary>
        private Size headerSize = new Size(1, 1);
        /// <summary>
        /// Counter behind GetNextPseudoRef; CreateReport resets it to 0, so generated references
        /// restart at instance id 1 for each build.
        /// </summary>
        private int pseudoInstId;
        /// <summary>
        /// Class id given to generated references for header rows that have no reference of their
        /// own; rendering and attribute code compares against it to treat such items separately.
        /// </summary>
        const int pseudoClassId = -19998;

        /// <summary>
        /// All cells in row-major order, rebuilt by SetMatrixSize; the cell at row r and column c
        /// sits at index r * matrixSize.Width + c.
        /// </summary>
        MatrixReportCellArray cells = new MatrixReportCellArray();

        /// <summary>
        /// Axis keys of the column header leaves in the order they were placed; a key's position is
        /// the data column offset used to place content items. Duplicate keys are stored once.
        /// </summary>
        protected StringDictArray xObjects = new StringDictArray();
        /// <summary>
        /// Axis keys of the row header leaves; a key's position is the data row offset for content
        /// items.
        /// </summary>
        protected StringDictArray yObjects = new StringDictArray();
		private readonly ReportConnectionRuleManager connectionRuleManager;

        /// <summary>
        /// When true, a report with only a row axis or only a column axis is still built, and
        /// content rows that match just one axis go to the first data row or column.
        /// </summary>
        public bool PartialDefinitionEnabled { get; set; }

        /// <summary>
        /// Copied onto every content item created from cell queries; header and corner items never
        /// get it.
        /// </summary>
        public bool CanDragContentItem { get; set; }

        // the TorlafenClassSettings the Pseudo Class inherits
        public AlfaClassSettings? PseudoClassSettings { get; set; }
        /// <summary>
        /// Prepared row header dataset. When set, it replaces running the definition's row queries,
        /// and CreateHeaderItem also reads its marker columns for kanban items.
        /// </summary>
        private AlfaDataSet? dsRowHeaders;
        /// <summary>
        /// Prepared column header dataset, used the same way for the column axis; CreateHeaderItem
        /// also resolves named image columns against it.
        /// </summary>
        private AlfaDataSet? dsColHeaders;
        /// <summary>
        /// Source node name passed to CreateNode for every diagram item. The constructor replaces
        /// it with the value from SolutionOptionsManager, passing the same string as the fallback.
        /// </summary>
        string userItemSource = "ReportItems:ObjectIconItem";
        /// <summary>
        /// Only set during CreateContentCellItems. CreateItem dereferences it only when a picture
        /// column index is given, and only that method passes one.
        /// </summary>
        private PictureFactory? _pictureFactory;
        /// <summary>
        /// Chosen by CheckCellDefinition: true means the cell position columns come from the
        /// definition's 1-based indexes; false means they come from the column info attached to the
        /// dataset.
        /// </summary>
        bool bUseColumnIndex = true;

        /// <summary>
        /// Copies the item size and the multiple-indicator flag from the definition before any
        /// report is built; the connection rule manager gets this report as its context.
        /// </summary>
        public MatrixDiagramReport(IAlfaContext aCntx, MatrixDiagramReportDef aDef) : base(aCntx)
        {
            this.reportDef = aDef;
            this.defItemSize = this.reportDef.ItemSize;
            this.irm.ShowMultipleIndicators = aDef.ShowMultipleIndicators;
			this.connectionRuleManager = new ReportConnectionRuleManager(aCntx, this);

			userItemSource = SolutionOptionsManager.GetUserItemSource(aCntx, "ReportItems:ObjectIconItem");
        }

        /// <summary>
        /// Setting RowHeaders before CreateReport makes GetRowHeaderEndRows use this dataset
        /// instead of the row queries; ColHeaders works the same way for columns.
        /// </summary>
        public AlfaDataSet? RowHeaders { get => dsRowHeaders; set => dsRowHeaders = value; }
        public AlfaDataSet? ColHeaders { get => dsColHeaders; set => dsColHeaders = value; }

        private MatrixDiagramReportDef ReportDef
        {
            get { return reportDef; }
        }

        /// <summary>
        /// CreateReport initialises the indicator and connection managers only when the definition
        /// has at least one rule of that kind.
        /// </summary>
        private bool HasIndicatorRules() => this.reportDef.IndicatorRules.Count > 0;

		private bool HasConnectionRules() => this.reportDef.ConnectionRules.Count > 0;

		/// <summary>
		/// Replaces every cell with a fresh empty one, so all items from a previous build are
		/// dropped. Example: 7 columns by 4 rows creates 28 cells, and cell (row 2, column 3) lands
		/// at index 2 * 7 + 3 = 17.
		/// </summary>
		protected virtual void SetMatrixSize(Size aMatrixSize, Size aHeaderSize)
        {
            this.headerSize = aHeaderSize;
            this.matrixSize = aMatrixSize;

            this.cells = new MatrixReportCellArray(matrixSize.Height * matrixSize.Width);
            for (int i = 0; i < matrixSize.Height; i++)
            {
                for (int j = 0; j < matrixSize.Width; j++)
                {
                    MatrixReportCell cell = new MatrixReportCell(i, j);
                    cells.Add(cell);
                }
            }
        }

        /// <summary>
        /// The index is computed without range checks, so callers keep the row inside
        /// matrixSize.Height and the column inside matrixSize.Width.
        /// </summary>
        private MatrixReportCell GetCell(int aRow, int aCol)
        {
            return this.cells[aRow * matrixSize.Width + aCol];
        }

		/// <summary>
		/// Creates an item in the given cell and appends it after the cell's existing items, so
		/// item order in a cell is creation order. Row attributes are applied first, then
		/// SetItemAttributes may overwrite colours and picture from class settings, and row-wide
		/// column attributes are applied last. An item without a row but with an image gets its
		/// class stereotype index instead.
		/// </summary>
		private MatrixReportItem CreateItem(
            int aRow,
            int aCol,
            AlfaRefImage aRefImage,
            AlfaDataSetRow? dsRow,
            int aPictureColIndex = -1)
        {
            MatrixReportCell cell = GetCell(aRow, aCol);
            MatrixReportItem item = new MatrixReportItem(cell, aRefImage);
            if (dsRow != null)
            {
                item.SetAttributesFromRow(dsRow);
                if (aPictureColIndex >= 0)
                {
                    // aPictureColIndex is -1 when the dataset has no picture column, which skips
                    // this lookup.
                    item.PictureImage = this._pictureFactory!.GetPictureAsAlfaImage(dsRow.Values[aPictureColIndex]);
                }
            }
            else if(!aRefImage.IsEmpty)
            {
				item.Stereotype = AlfaDiagramManager.GetClassStereotypeIndex(this.cntx.ModelSource, aRefImage);
            }

            SetItemAttributes(item);
            if (dsRow != null && dsRow.UserData is CustomReportColumnInfo)
            {
                // row-wide attributes from dataset
                this.SetAdditionalAttributesFromRow(item, dsRow, dsRow.UserData as CustomReportColumnInfo);
            }
            cell.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Empty hook. CreateReport calls it after the rule managers are initialised and the legend
        /// is prepared, but before any header or cell query runs.
        /// </summary>
        protected virtual void PrepareReportContext()
        {
        }

        /// <summary>
        /// Builds all items for one report. LayoutReport must follow before RenderToDiagram,
        /// because only it sets the cell positions and item rectangles.
        /// </summary>
        public void CreateReport(AlfaReference aBaseRef, AlfaReference aContextRef, AlfaPresentationObject anObject)
        {
            this.cells.Clear();
            this.baseRef = aBaseRef;
            this.contextRef = aContextRef;
            this.pObject = anObject;
            // Restarting the counter gives stable pseudo references across rebuilds: the first
            // header row without a reference always gets instance id 1.
            this.pseudoInstId = 0;
			this.crm.Init();
			if (this.HasIndicatorRules())
            {
                this.irm.Init();
            }
            if(this.HasConnectionRules())
            {
				this.connectionRuleManager.Init();
			}
			// The legend objects are only created when the definition shows a legend; otherwise
			// these fields are left untouched.
			if (this.reportDef.ShowLegend)
            {
                this.legend = anObject.CreateLegend();
                this.legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
                this.legendGroupEntries = new Dictionary<Tuple<string, string>, AlfaPOLegendItem>();
            }

            this.PrepareReportContext();

			// Order matters: twins are joined before any rules run, so joining compares items only
			// by reference, image, category and height, and the rules then work on the final item
			// lists.
			this.CreateMatrixItems();
            if (this.reportDef.JoinAdjacentTwinItems)
            {
                this.JoinTwinItems();
            }

			this.ApplyColorRules();
            this.ApplyIndicatorRules();
            this.ApplyConnectionRules();
        }

        /// <summary>
        /// Computes positions in four passes: each cell's own size from its items, equal heights
        /// across each row, cell origins from the margin, and item rectangles stacked from the top
        /// inside each cell. All cells share one width, because width depends only on item size and
        /// padding.
        /// </summary>
        public void LayoutReport()
        {
            bool showIndicatorsStrip = this.reportDef.ShowMultipleIndicators;
            var itemSize = this.reportDef.ItemSize;
            var itemPadding = this.reportDef.ItemPadding;
            var itemSpacing = this.reportDef.ItemSpacing;
            // calc cell size
            for (int i = 0; i < this.cells.Count; i++)
            {
                MatrixReportCell cell = this.cells[i];
                // n is the number of gaps between items; an empty cell has no gap and is only as
                // tall as its padding.
                int n = cell.Items.Count - 1;
                if (n < 0)
                    n = 0;
                // Example: item height 15, two items with multipliers 1 and 2 and the strip shown
                // give 21 + 36 = 57; with spacing 2 and padding 3 at top and bottom the cell is 57
                // + 2 + 6 = 65 tall.
                int mH = cell.Items
                           .Cast<MatrixReportItem>()
                           .Sum(matrixReportItem => CalcItemHeight(itemSize, matrixReportItem, showIndicatorsStrip));
                cell.Width = itemSize.Width + itemPadding.Left + itemPadding.Right;
                cell.Height = mH + (n) * (itemSpacing.Height) + itemPadding.Top + itemPadding.Bottom;
            }

            // unify row heights
            List<float> sumHeightPerRow = new List<float>();
            // Every cell in a row takes the tallest cell's height. Row heights are kept in
            // sumHeightPerRow so row-spanning items can add them up later.
            for (int row = 0; row < this.matrixSize.Height; row++)
            {
                int y = row;
                float maxHeight = 0.0f;
                for (int i = 0; i < this.matrixSize.Width; i++)
                {
                    int x = i;
                    MatrixReportCell cell = GetCell(y, x);
                    if (maxHeight < cell.Height)
                    {
                        maxHeight = cell.Height;
                    }
                }
                for (int i = 0; i < this.matrixSize.Width; i++)
                {
                    int x = i;
                    GetCell(y, x).Height = maxHeight;
                }
                sumHeightPerRow.Add(maxHeight);
            }

            // layout the grid
            PointF point = new PointF(this.reportDef.Margin.Left, this.reportDef.Margin.Top);
            // maxHeight ends as the last cell's height, which equals every other cell's height in
            // the row after the previous pass.
            for (int row = 0; row < this.matrixSize.Height; row++)
            {
                int y = row;
                float maxHeight = 0.0f;
                point.X = this.reportDef.Margin.Left;
                for (int i = 0; i < this.matrixSize.Width; i++)
                {
                    int x = i;
                    MatrixReportCell cell = GetCell(y, x);
                    maxHeight = cell.Height;
                    cell.X = point.X;
                    cell.Y = point.Y;
                    point.X += cell.Width;
                }
                point.Y += maxHeight;
            }

            // layout the items inside the cells
            for (int i = 0; i < this.cells.Count; i++)
            {
                MatrixReportCell cell = this.cells[i];
                // Items are stacked downward from the top padding in list order; null slots left
                // by twin joining take no space.
                float top = cell.Y + itemPadding.Top;
                for (int j = 0; j < cell.Items.Count; j++)
                {
                    MatrixReportItem matrixReportItem = cell.Items[j];
                    if (matrixReportItem != null)
                    {
                        matrixReportItem.ShowIndicatorsStrip = showIndicatorsStrip;
                        // MatrixReportItem less then 2 span 1 colspan and 1 rowspan
                        float m = CalcItemHeight(itemSize, matrixReportItem, showIndicatorsStrip);

                        // A row-spanning header item takes the full height of the rows it covers
                        // minus one cell's padding. Example: RowSpan 2 over rows 40 and 30 tall,
                        // with padding 3 and 3, gives 70 - 6 = 64.
                        if (matrixReportItem.RowSpan > 1)
                        {
                            m = sumHeightPerRow.GetRange(cell.Row, matrixReportItem.RowSpan).Sum();
                            m -= itemPadding.Top + itemPadding.Bottom;
                        }
                        // A column-spanning item stretches over the following cells. Example: item
                        // width 40 with padding 2 and 2 gives cells 44 wide, so ColSpan 3 gives 40
                        // + 2 * 44 = 128.
                        float w =
                            matrixReportItem.ColSpan == 1
                                ? itemSize.Width
                                : itemSize.Width + cell.Width * (matrixReportItem.ColSpan - 1);

                        // ColSpan 0 marks an item absorbed by a twin to its left. Its top is
                        // aligned with the first item at the same list index in a cell further
                        // left in the same data row, which keeps all parts of a merged item at one
                        // height. Those cells already have rectangles, because cells are visited
                        // row by row from left to right.
                        if (matrixReportItem.ColSpan < 1)
                        {
                            if (cell.Column > this.headerSize.Width && cell.Row >= this.headerSize.Height)
                            {
                                int iRow = cell.Row;
                                for (int c = cell.Column - 1; c >= this.headerSize.Width; c--)
                                {
                                    MatrixReportCell leftN = GetCell(iRow, c);
                                    MatrixReportItem? item = j < leftN.Items.Count ? leftN.Items[j] : null;
                                    if (item != null)
                                    {
                                        var rect = item.Rectangle;
                                        // If the found item is already at this top, nothing
                                        // changes; otherwise this item and every item below it in
                                        // the cell move to the found item's top. The search stops
                                        // at the first non-null item either way.
                                        if (Math.Abs(rect.Top - top) <= FloatPrecisionTolerance)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            top = rect.Top;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // Every non-null item gets a rectangle, absorbed ones included, even
                        // though RenderCell does not draw absorbed items.
                        RectangleF rect2 = new RectangleF(cell.X + itemPadding.Left, top, w, m);
                        matrixReportItem.Rectangle = rect2;
                        top += m + itemSpacing.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the scaled height truncated to an int, plus the strip height when the strip is
        /// shown. Example: item height 15, multiplier 1.5 and strip on give (int)22.5 = 22, plus 6
        /// = 28. A null item counts as 0.
        /// </summary>
        private static int CalcItemHeight(Size itemSize, MatrixReportItem matrixReportItem, bool showIndicatorsStrip)
        {
            if(matrixReportItem == null)
            {
                return 0;
            }
            int m = (int)(itemSize.Height * matrixReportItem.HeightMultiplier);
            if (showIndicatorsStrip)
            {
                m += IndicatorStripHeight;
            }
            return m;
        }

        /// <summary>
        /// Header items must come first: creating them fills xObjects and yObjects and fixes
        /// headerSize, and content placement depends on all three.
        /// </summary>
        private void CreateMatrixItems()
        {
            this.CreateHeaderItems();
            this.CreateContentCellItems();
        }

        /// <summary>
        /// Collects the header leaves, decides grid size and header depth, resets the cells, and
        /// creates the corner, row header and column header items. Example: three row leaves with
        /// deepest level 2 and four flat column leaves give headerSize 3 by 1 and a grid 7 columns
        /// wide and 4 rows high.
        /// </summary>
        private void CreateHeaderItems()
        {
            var sqlParams = new NameValueCollection();
            var rowEndRows = new AlfaDataSetRowArray();
            var colEndRows = new AlfaDataSetRowArray();
            // A flat axis gets one header column or row; tree axes widen this further down.
            Size headerSize = new Size(1, 1);
            bool bTreeRows = false;
            bool bTreeCols = false;
            Size mSize = new Size(0, 0);

            // Header queries run with this still-empty parameter collection.
            bTreeRows = this.GetRowHeaderEndRows(rowEndRows, sqlParams);
            bTreeCols = this.GetColumnHeaderEndRows(colEndRows, sqlParams);

            // Width counts column leaves and Height counts row leaves, before any header cells are
            // added.
            mSize = new Size(colEndRows.Count, rowEndRows.Count);
            // Without a partial definition both axes need leaves. An empty axis gives an empty
            // grid and clears both key lists, so no content is placed.
            if(!PartialDefinitionEnabled)
            {
				if (mSize.Height == 0 || mSize.Width == 0)
				{
					this.SetMatrixSize(new Size(0, 0), headerSize);
					xObjects.Clear();
					yObjects.Clear();
					return;
				}
			}
            else
            {
                // With a partial definition only two empty axes stop the build. A missing axis
                // becomes a single data row or column and loses its header: with no row leaves,
                // the grid has one data row and no header column.
                if(mSize.Height == 0 && mSize.Width == 0)
                {
                    this.SetMatrixSize(new Size(0, 0), headerSize);
                    xObjects.Clear();
                    yObjects.Clear();
                    return;
                }

				if (mSize.Height == 0)
				{
					mSize.Height = 1;
					headerSize.Width = 0;
				}
				if (mSize.Width == 0)
				{
					mSize.Width = 1;
					headerSize.Height = 0;
				}
			}

			// A tree axis needs one header column or row per level: leaves at levels 0 to 2 need
			// 3.
			if (bTreeRows)
            {
                int n = rowEndRows.Cast<AlfaDataSetRow>().Max(aRow => aRow.Level);
                headerSize.Width = n + 1;
            }
            if (bTreeCols)
            {
                int n = colEndRows.Cast<AlfaDataSetRow>().Max(aRow => aRow.Level);
                headerSize.Height = n + 1;
            }
            mSize.Width += headerSize.Width;
            mSize.Height += headerSize.Height;
            this.SetMatrixSize(mSize, headerSize);
            // The corner cell (0, 0) only gets an item when both headers are present.
            if(headerSize.Height != 0 && headerSize.Width != 0)
            {
                this.CreateBaseRefItem();
            }

            // Column header parents span across their children when the definition asks for it;
            // row header parents are always repeated on each row they cover.
            bool bRowSpanColHeaders = this.reportDef.SpanColumnHeaders;
            bool bColSpanRowHeaders = false;
            // The key lists are cleared right before the header items refill them, so keys from an
            // earlier build never carry over.
            xObjects.Clear();
            yObjects.Clear();
            this.CreateRowHeaderItems(rowEndRows, headerSize, bTreeRows, bColSpanRowHeaders);
            this.CreateColumnHeaderItems(colEndRows, headerSize, bTreeCols, bRowSpanColHeaders);
        }

        /// <summary>
        /// Puts an item for the base reference into the corner cell. The properties that form its
        /// image text come from the solution's class settings for the class with its stereotype,
        /// then from the default settings for the plain class name, then from a text property named
        /// Name. No item is created when none of these applies, or when the class is not found or
        /// is named ALFA_REPORT.
        /// </summary>
        protected void CreateBaseRefItem()
        {
            if (!this.baseRef.IsEmpty)
            {
                AlfaClass? cls = this.cntx.FindClassById(this.baseRef.ClassId);
                if (cls == null || cls.Name == "ALFA_REPORT")
                {
                    return;
                }

                string clsName = cls.Name;
                if (cls.HasStereotypes)
                {
                    clsName = this.cntx.ModelSource.GetClassAndStereotypeName(baseRef);
                }
                string imgSearch = "";
                AlfaClassSettings? settings = this.cntx.ModelSource.Solution.GetClassSettings(clsName, false);
                if (settings != null && settings.ImageProperties != "")
                {
                    imgSearch = settings.ImageProperties;
                }

                if (imgSearch == "")
                {
                    settings = this.cntx.ModelSource.ViewManager.GetDefaultClassSettings(cls.Name);
                    if (settings != null && settings.ImageProperties != "")
                    {
                        imgSearch = settings.ImageProperties;
                    }
                }

                if (imgSearch == "")
                {
                    AlfaProperty? prop = cls.GetProperty("Name");
                    if (prop != null && prop.Type == AlfaValueType.Text)
                    {
                        imgSearch = prop.Name;
                    }
                }

                if (string.IsNullOrEmpty(imgSearch))
                {
                    return;
                }
                AlfaRefImage refImage = new AlfaRefImage();
                // The image text is used only when the query returns exactly one row; otherwise
                // the image stays empty and the corner stays blank.
                AlfaDataSet ds = this.cntx.ModelSource.GetTransactionalDataSet(new AlfaRefArray(baseRef), imgSearch, "");
                if (ds != null && ds.Count == 1)
                {
                    refImage = ds.GetRefImage(0, " ");
                }

                if (refImage.Image != "")
                {
                    this.CreateItem(0, 0, refImage, null);
                }
            }
        }

        /// <summary>
        /// Collects the row header leaves into rowEndRows and returns whether the source is a tree.
        /// A preset RowHeaders dataset replaces the queries; otherwise leaves from all row queries
        /// are appended in query order, and a single tree result is enough to return true.
        /// </summary>
        protected virtual bool GetRowHeaderEndRows(AlfaDataSetRowArray rowEndRows, NameValueCollection sqlParams)
        {
            if (this.dsRowHeaders != null)
            {
                return GetEndRows(this.dsRowHeaders, rowEndRows);
            }
            bool bTreeRows = false;
            for (int i = 0; i < reportDef!.RowQueries.Count; i++)
            {
                AlfaSearchEntry entry = (AlfaSearchEntry)reportDef.RowQueries[i];
                AlfaDataSet ds = this.GetDataSet(entry, sqlParams);
                if (GetEndRows(ds, rowEndRows))
                {
                    bTreeRows = true;
                }
            }
            return bTreeRows;
        }

        /// <summary>
        /// Follows the same rules as GetRowHeaderEndRows, for the column axis and ColHeaders.
        /// </summary>
        protected virtual bool GetColumnHeaderEndRows(AlfaDataSetRowArray colEndRows, NameValueCollection sqlParams)
        {
            if(this.dsColHeaders != null)
            {
                return GetEndRows(this.dsColHeaders, colEndRows);
            }
            bool bTreeCols = false;
            for (int i = 0; i < reportDef!.ColumnQueries.Count; i++)
            {
                AlfaSearchEntry entry = (AlfaSearchEntry)reportDef.ColumnQueries[i];
                AlfaDataSet ds = this.GetDataSet(entry, sqlParams);
                if (GetEndRows(ds, colEndRows))
                {
                    bTreeCols = true;
                }
            }
            return bTreeCols;
        }

        /// <summary>
        /// Places the row header leaves one per data row, each in the header column that matches
        /// its tree level. For trees it then builds parent items column by column, moving left.
        /// Every placed row keeps its first item in Tag so parents can compute which rows they
        /// cover; a Tag of true marks a parent that is already queued.
        /// </summary>
        private void CreateRowHeaderItems(AlfaDataSetRowArray rowEndRows, Size aHeaderSize, bool bTreeRows, bool bRowSpanItems)
        {
            MatrixReportItem? item = null;
            int row = aHeaderSize.Height;
            int col = aHeaderSize.Width - 1;

            AlfaDataSetRowArray parentRows = new AlfaDataSetRowArray();
            // Loads the instances for all leaf references in one call before any item is created.
            var refs = new AlfaRefArray(rowEndRows.Select(r => r.Reference).ToList());
            this.cntx.ModelSource.GetInstances(new AlfaInstRefArray(refs));
            for (int j = 0; j < rowEndRows.Count; j++)
            {
                AlfaDataSetRow aRow = rowEndRows[j];
                // A leaf's column is its level, so a level 0 leaf in a three-level tree sits in
                // the leftmost header column and the header columns to its right stay empty.
                col = aRow.Level;
                item = this.CreateHeaderItem(row, col, aRow, false, true);
                this.GetCell(row, col).Hint = item.Image; // merely used for creation of stereotype images
                aRow.Tag = item;
                // Each parent is queued once, by the first child that reaches it.
                if (aRow.Parent != null && aRow.Parent.Tag == null)
                {
                    parentRows.Add(aRow.Parent);
                    aRow.Parent.Tag = true;
                }
                row++;
            }

            // Each round fills the next header column to the left. Parents without child rows are
            // skipped.
            if (bTreeRows)
            {
                col = aHeaderSize.Width - 1;
                while (parentRows.Count > 0)
                {
                    AlfaDataSetRowArray currRows = parentRows;
                    parentRows = new AlfaDataSetRowArray();
                    col--;
                    for (int i = 0; i < currRows.Count; i++)
                    {
                        AlfaDataSetRow aRow = currRows[i];
                        // A parent whose level lies left of the current column is passed on to a
                        // later round, so parents of shallow leaves wait until their own column
                        // comes up. Their children already carry Tags, so the range can still be
                        // computed then.
                        if (aRow.Level < col)
                        {
                            parentRows.Add(aRow);
                            continue;
                        }

                        if (aRow.Rows == null || aRow.Rows.Count == 0)
                        {
                            continue;
                        }

                        MatrixReportItem? mi1 = aRow.Rows[0].Tag as MatrixReportItem;
                        MatrixReportItem? mi2 = aRow.Rows[aRow.Rows.Count - 1].Tag as MatrixReportItem;
                        // A parent covers the rows from its first child's row to the end of its
                        // last child's range. Example: first child at row 2 and last child at row
                        // 3 covering 2 rows give 3 + 2 - 2 = 3 rows.
                        row = mi1!.Cell.Row;
                        int rangeLength = mi2!.Cell.Row + mi2.RowRange - row;
                        // In span mode one item covers all the rows; otherwise the parent item is
                        // repeated in every covered row, and only the first copy carries the
                        // range.
                        if (bRowSpanItems)
                        {
                            item = this.CreateHeaderItem(row, col, aRow, false, false);
                            item.RowSpan = rangeLength;
                            item.RowRange = rangeLength;
                            this.GetCell(row, col).Hint = item.Image; // merely used for creation of stereotype images
                            aRow.Tag = item;
                        }
                        else
                        {
                            for (int j = 0; j < rangeLength; j++)
                            {
                                item = this.CreateHeaderItem(row + j, col, aRow, false, false);
                                this.GetCell(row + j, col).Hint = item.Image; // merely used for creation of stereotype images
                                if (j == 0) // if its the first item store it to the row
                                {
                                    aRow.Tag = item; // we need it later to calculate ranges of parent items
                                    item!.RowRange = rangeLength;
                                }
                            }
                        }
                        if (aRow.Parent != null && aRow.Parent.Tag == null)
                        {
                            parentRows.Add(aRow.Parent);
                            aRow.Parent.Tag = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like CreateRowHeaderItems, turned for columns: leaves go one per data column, in
        /// the header row that matches their level, and parents are built row by row moving up.
        /// Leaves add their keys to xObjects instead of yObjects.
        /// </summary>
        private void CreateColumnHeaderItems(AlfaDataSetRowArray colEndRows, Size aHeaderSize, bool bTreeColumns, bool bColSpanItems)
        {
            int col = aHeaderSize.Width;
            int row = aHeaderSize.Height - 1;

            AlfaDataSetRowArray parentRows = new AlfaDataSetRowArray();
            MatrixReportItem? item;
            var refs = new AlfaRefArray(colEndRows.Select(r => r.Reference).ToList());
            this.cntx.ModelSource.GetInstances(new AlfaInstRefArray(refs));
            for (int j = 0; j < colEndRows.Count; j++)
            {
                AlfaDataSetRow aRow = colEndRows[j];
                row = aRow.Level;
                item = this.CreateHeaderItem(row, col, aRow, true, false);
                this.GetCell(row, col).Hint = item.Image; // merely used for creation of stereotype images
                aRow.Tag = item;
                if (aRow.Parent != null && aRow.Parent.Tag == null)
                {
                    parentRows.Add(aRow.Parent);
                    aRow.Parent.Tag = true;
                }

                col++;
            }

            if (bTreeColumns)
            {
                row = aHeaderSize.Height - 1;
                while (parentRows.Count > 0)
                {
                    AlfaDataSetRowArray currRows = parentRows;
                    parentRows = new AlfaDataSetRowArray();
                    row--;
                    for (int i = 0; i < currRows.Count; i++)
                    {
                        AlfaDataSetRow aRow = currRows[i];
                        if (aRow.Level < row)
                        {
                            parentRows.Add(aRow);
                            continue;
                        }

                        if (aRow.Rows == null || aRow.Rows.Count == 0)
                        {
                            continue;
                        }

                        MatrixReportItem? mi1 = aRow.Rows[0].Tag as MatrixReportItem;
                        MatrixReportItem? mi2 = aRow.Rows[aRow.Rows.Count - 1].Tag as MatrixReportItem;
                        col = mi1!.Cell.Column;
                        // Example: first child at column 4 and last child at column 5 covering 1
                        // column give 5 + 1 - 4 = 2 columns.
                        int rangeLength = mi2!.Cell.Column + mi2.ColRange - col;
                        if (bColSpanItems)
                        {
                            item = this.CreateHeaderItem(row, col, aRow, false, false);
                            item.ColSpan = rangeLength;
                            item.ColRange = rangeLength;
                            this.GetCell(row, col).Hint = item.Image; // merely used for creation of stereotype images
                            aRow.Tag = item;
                        }
                        else
                        {
                            for (int j = 0; j < rangeLength; j++)
                            {
                                item = this.CreateHeaderItem(row, col + j, aRow, false, false);
                                this.GetCell(row, col + j).Hint = item.Image; // merely used for creation of stereotype images
                                if (j == 0) // if its the first item store it to the row
                                {
                                    aRow.Tag = item; // we need it later to calculate ranges of parent items
                                    item!.ColRange = rangeLength;
                                }
                            }
                        }
                        if (aRow.Parent != null && aRow.Parent.Tag == null)
                        {
                            parentRows.Add(aRow.Parent);
                            aRow.Parent.Tag = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// String list with a key-to-position map, so GetIndex needs no linear search; Adjoin keeps
        /// the list and the map in step.
        /// </summary>
        protected class StringDictArray : AlfaStrArray
        {
            Dictionary<string, int> indexDict = new Dictionary<string, int>();
            public StringDictArray()
            {
            }

            /// <summary>
            /// Returns false and changes nothing when the string is already present; otherwise
            /// appends it and records its position, so the first occurrence wins.
            /// </summary>
            public bool Adjoin(string aStr)
            {
                if (this.Contains(aStr))
                {
                    return false;
                }

                base.Add(aStr);
                int index = base.IndexOf(aStr);
                indexDict.Add(aStr, index);
                return true;
            }

            public bool Contains(string aStr)
            {
                return indexDict.ContainsKey(aStr);
            }

            public void Clear()
            {
                base.Clear();
                indexDict.Clear();
            }

			/// <summary>
			/// Returns -1 for unknown keys, which content placement treats as a value not on that
			/// axis.
			/// </summary>
			public int GetIndex(string aKey)
			{
				if (!indexDict.TryGetValue(aKey, out int index))
					return -1;

				return index;
			}
		}

        /// <summary>
        /// Each call yields a new reference with the pseudo class id and the next instance id, so
        /// generated header references are unique within one build.
        /// </summary>
        public AlfaReference GetNextPseudoRef()
        {
            this.pseudoInstId++;
            return new AlfaReference(pseudoClassId, pseudoInstId);
        }

        /// <summary>
        /// Create Report Item and set the appropriate values on to it.
        /// So far the only information that we save to the <see cref="MatrixReportItem"/> 
        /// is a reference to the <see cref="TorlafenReference"/> for that item.
        /// Probable this will change in the future to keep more information about the row.
        /// </summary>
        private MatrixReportItem CreateHeaderItem(int iRow, int iCol, AlfaDataSetRow aRow, bool bAddXObj, bool bAddYObj)
        {
            // A header row without a reference gets a pseudo reference written back to the row, so
            // later code sees the same reference the item carries.
            AlfaReference aRef = aRow.Reference;
            if (aRef.IsEmpty)
            {
                aRef = this.GetNextPseudoRef();
                aRow.Reference = aRef; // set the reference to the row so that it is available later, like in the tooltip for example
            }
            // The image text comes from the first source that applies: the whole row text when
            // there is no column info, then the header image column, then the single image column,
            // then the named image columns joined with spaces, and otherwise the whole row text.
            CustomReportColumnInfo? custRow = aRow.UserData as CustomReportColumnInfo;
            string img = "";
            if (custRow == null)
            {
                img = aRow.ToString(true);
            }
            else if (custRow.HeaderImageColumn != -1)
            {
                img = aRow.GetString(custRow.HeaderImageColumn, true);
            }
            else if (custRow.ImageColumn != -1)
            {
                img = aRow.GetString(custRow.ImageColumn, true);
            }
            else if (custRow.ImageColumns?.Count > 0)
            {
                foreach(string imgCol in custRow.ImageColumns)
                {
                    // Names are resolved against the column header dataset, and names not found
                    // there are skipped; if none is found, the text stays empty.
                    int colIdx = this.dsColHeaders!.GetColIndex(imgCol);
                    if(colIdx > -1)
                    {
                        if (!string.IsNullOrEmpty(img))
                            img += " ";

						img += aRow.GetString(colIdx, true);
					}
                }
            }
            else
            {
                img = aRow.ToString(true);
            }
            AlfaRefImage refImage = new AlfaRefImage(aRef, img);

            MatrixReportItem item = this.CreateItem(iRow, iCol, refImage, aRow);
            if(this.reportDef is KanbanReportDataWorkbenchDef)
            {
                item.BorderColor = Color.Black;
            }

            this.GetCell(iRow, iCol).Hint = item.Image; // merely used for creation of stereotype images
            // val becomes this header's axis key. It is the image text for pseudo references and
            // the reference's string otherwise, replaced by the header value column's value when
            // the column info names one. Content rows must produce the same string in their
            // position column to land under this header.
            string val = img;
            if (aRef.ClassId != pseudoClassId)
                val = aRef.ToString();
            AlfaValue? refVal = null;
            if (custRow != null && custRow.HeaderValueColumn != -1)
            {
                refVal = aRow[custRow.HeaderValueColumn];
                val = refVal.ToString();
            }
            // Tag holds the header value only when a header value column exists; otherwise it is
            // null.
            item.Tag = refVal;

            // Kanban reports read marker columns from the header datasets. Items with a real
            // reference get indicator pictures, role or attribute references, and enumeration
            // pictures and colours; items with a pseudo reference get enumeration, status or
            // object state colours. Each column is looked up by name, and a missing column skips
            // that step.
            if(this.reportDef is KanbanReportDataWorkbenchDef)
            {
				if (!AlfaReference.IsNullOrEmpty(item.Reference) && item.Reference.ClassId != pseudoClassId)
				{
                    // is a kanban item
					item.Tag = null;
					// row item
					if (this.dsColHeaders != null)
					{
						int indicatorIdx = this.dsColHeaders.GetColIndex("__IsIndicator__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set indicator info
							indicatorIdx = this.dsColHeaders.GetColIndex("__IndicatorPicture__");
							if (indicatorIdx >= 0)
							{
								string indicatorPic = aRow.GetString(indicatorIdx, true);
								if (!string.IsNullOrEmpty(indicatorPic))
								{
									item.Picture = indicatorPic;
								}
							}
						}
						indicatorIdx = this.dsColHeaders.GetColIndex("__IsRole__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set role info
							indicatorIdx = this.dsColHeaders.GetColIndex("__RoleTypeRef__");
							if (indicatorIdx >= 0)
							{
								AlfaReference roleRef = aRow.GetReference(indicatorIdx);
								item.RelItemRef = roleRef;
							}
						}
						// Within one block, a generic attribute reference replaces a role
						// reference set just before, and an enumeration picture replaces an
						// indicator picture.
						indicatorIdx = this.dsColHeaders.GetColIndex("__IsGA__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set ga info
							indicatorIdx = this.dsColHeaders.GetColIndex("__GenericAttributeRef__");
							if (indicatorIdx >= 0)
							{
								AlfaReference gaRef = aRow.GetReference(indicatorIdx);
								item.RelItemRef = gaRef;
							}
							indicatorIdx = this.dsColHeaders.GetColIndex("__IsEnum__");
							if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
							{
								// set the ga value
								indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemPicture__");
								if (indicatorIdx >= 0)
								{
									item.Picture = aRow.GetString(indicatorIdx, true);
								}
								indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemBgColor__");
								if (indicatorIdx >= 0)
								{
									item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
								}
							}
						}
					}

					// column item
					if (this.dsRowHeaders != null)
					{
						// This block runs after the column-header block, so its values replace
						// those set above for the same item.
						int indicatorIdx = this.dsRowHeaders.GetColIndex("__IsIndicator__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set indicator info
							indicatorIdx = this.dsRowHeaders.GetColIndex("__IndicatorPicture__");
							if (indicatorIdx >= 0)
							{
								string indicatorPic = aRow.GetString(indicatorIdx, true);
								if (!string.IsNullOrEmpty(indicatorPic))
								{
									item.Picture = indicatorPic;
								}
							}
						}
						indicatorIdx = this.dsRowHeaders.GetColIndex("__IsRole__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set role info
							indicatorIdx = this.dsRowHeaders.GetColIndex("__RoleTypeRef__");
							if (indicatorIdx >= 0)
							{
								AlfaReference roleRef = aRow.GetReference(indicatorIdx);
								item.RelItemRef = roleRef;
							}
						}
						indicatorIdx = this.dsRowHeaders.GetColIndex("__IsGA__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set ga info
							indicatorIdx = this.dsRowHeaders.GetColIndex("__GenericAttributeRef__");
							if (indicatorIdx >= 0)
							{
								AlfaReference gaRef = aRow.GetReference(indicatorIdx);
								item.RelItemRef = gaRef;
							}
							indicatorIdx = this.dsRowHeaders.GetColIndex("__IsEnum__");
							if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
							{
								// set the ga value
								indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemPicture__");
								if (indicatorIdx >= 0)
								{
									item.Picture = aRow.GetString(indicatorIdx, true);
								}
								indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemBgColor__");
								if (indicatorIdx >= 0)
								{
									item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
								}
							}
						}
					}
				}
				else
				{
                    // decorational item
					if (this.dsColHeaders != null)
					{
						int indicatorIdx = this.dsColHeaders.GetColIndex("__IsEnum__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set the ga value
							indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemPicture__");
							if (indicatorIdx >= 0)
							{
								item.Picture = aRow.GetString(indicatorIdx, true);
							}
							indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemBgColor__");
							if (indicatorIdx >= 0)
							{
								item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
						}
						// Later checks overwrite earlier ones: a status or object state background
						// replaces an enumeration background.
						indicatorIdx = this.dsColHeaders.GetColIndex("__IsStatus__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemBgColor__");
							if (indicatorIdx >= 0)
							{
								item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
							indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemFgColor__");
							if (indicatorIdx >= 0)
							{
								item.ForeColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
						}
						indicatorIdx = this.dsColHeaders.GetColIndex("__IsObjectState__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							indicatorIdx = this.dsColHeaders.GetColIndex("__EnumItemBgColor__");
							if (indicatorIdx >= 0)
							{
								item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
						}
					}

					if (this.dsRowHeaders != null)
					{
						int indicatorIdx = this.dsRowHeaders.GetColIndex("__IsEnum__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							// set the ga value
							indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemPicture__");
							if (indicatorIdx >= 0)
							{
								item.Picture = aRow.GetString(indicatorIdx, true);
							}
							indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemBgColor__");
							if (indicatorIdx >= 0)
							{
								item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
						}
						indicatorIdx = this.dsRowHeaders.GetColIndex("__IsStatus__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemBgColor__");
							if (indicatorIdx >= 0)
							{
								item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
							indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemFgColor__");
							if (indicatorIdx >= 0)
							{
								item.ForeColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
						}
						indicatorIdx = this.dsRowHeaders.GetColIndex("__IsObjectState__");
						if (indicatorIdx >= 0 && aRow.GetBool(indicatorIdx))
						{
							indicatorIdx = this.dsRowHeaders.GetColIndex("__EnumItemBgColor__");
							if (indicatorIdx >= 0)
							{
								item.BackColor = ColorTranslator.FromHtml(aRow.GetString(indicatorIdx, true));
							}
						}
					}
				}
			}

            // Only leaves pass true here, so the key lists hold leaf keys and never parent
            // headers.
            if (bAddXObj)
            {
                this.xObjects.Adjoin(val);
            }
            if (bAddYObj)
            {
                this.yObjects.Adjoin(val);
            }

            return item;
        }

        /// <summary>
        /// Expands all rows of ds, appends every row without child rows to endRows in dataset
        /// order, and reports whether ds is a tree. A null or empty dataset adds nothing and
        /// returns false.
        /// </summary>
        private bool GetEndRows(AlfaDataSet ds, AlfaDataSetRowArray endRows)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return false;
            }
            ds.ExpandAllRows();
            foreach (AlfaDataSetRow row in ds.Rows!)
            {
                if (row.Rows == null || row.Rows.Count == 0)
                {
                    endRows.Add(row);
                }
            }
            return ds.IsTree;
        }

		/// <summary>
		/// The three hooks below run in this order on each non-empty cell dataset in
		/// position-column mode, before the image columns are chosen.
		/// </summary>
		protected virtual void FilterCellItemsDataSet(AlfaDataSet ds)
        {

        }

		protected virtual void HandleRefImageArrayCells(AlfaDataSet ds)
        {

        }

		protected virtual void HandleCellItemsDataSet(AlfaDataSet ds)
        {

        }

		/// <summary>
		/// Creates the content items, with a picture factory that lives only for this call. In
		/// explicit mode every cell query runs once for each pair of column key and row key;
		/// otherwise each cell query runs once, and every result row is placed by the values in its
		/// position columns.
		/// </summary>
		protected virtual void CreateContentCellItems()
        {
            this._pictureFactory = new PictureFactory(this.Cntx.ModelSource, 100L * 1024 * 1024);
            using(this._pictureFactory)
            {
                MatrixReportItem? item = null;
                NameValueCollection sqlParams = new NameValueCollection();
                if(this.reportDef!.CellReference == MatrixDiagramReportDef.CellReferenceType.Explicit)
                {
                    // With 10 column keys, 5 row keys and 2 cell queries this runs 100 queries.
                    // Every result row goes into the cell for that pair, offset by the header
                    // size.
                    for (int i = 0; i < xObjects.Count; i++)
                    {
                        string x = xObjects[i];
                        for (int j = 0; j < yObjects.Count; j++)
                        {
                            string y = yObjects[j];
                            sqlParams[":ROWREF"] = y.ToString();
                            sqlParams[":COLUMNREF"] = x.ToString();
                            for (int m = 0; m < reportDef.CellQueries.Count; m++)
                            {
                                AlfaSearchEntry entry = (AlfaSearchEntry)reportDef.CellQueries[m];
                                AlfaDataSet ds = this.GetDataSet(entry, sqlParams, this.reportDef);
                                if (!AlfaDataSet.IsNullOrEmpty(ds))
                                {
                                    int pictureColIndex = this.reportDef.PictureColName.HasContent() ? ds.GetColIndex(this.reportDef.PictureColName) : -1;
                                    for (int n = 0; n < ds.Count; n++)
                                    {
                                        AlfaDataSetRow dsRow = ds[n];
                                        item = this.CreateItem(j + this.headerSize.Height, i + this.headerSize.Width, ds.GetRefImage(n, " "), dsRow , pictureColIndex);
                                        SetItemCategories(item, dsRow);
                                        item.CanDrag = CanDragContentItem;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Stops without content when the definition gives no usable position index or
                    // column.
                    if(!CheckCellDefinition())
                    {
                        return;
                    }
                    // we got the columns and rows to place the images on
                    int colIdx = reportDef.ColumnRefIndex - 1;
                    // Definition indexes are 1-based; an unset index of 0 becomes -1, which later
                    // yields an empty key.
                    int rowIdx = reportDef.RowRefIndex - 1;
                    for (int m = 0; m < reportDef.CellQueries.Count; m++)
                    {
                        AlfaSearchEntry entry = (AlfaSearchEntry)reportDef.CellQueries[m];
                        AlfaDataSet ds = this.GetDataSet(entry, sqlParams, this.reportDef);
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            this.FilterCellItemsDataSet(ds);
                            this.HandleRefImageArrayCells(ds);
                            this.HandleCellItemsDataSet(ds);
                            CustomReportColumnInfo? info = ds.Tag as CustomReportColumnInfo;
                            int pictureColIndex = -1;

                            // On a data workbench, a kanban definition's image columns are turned
                            // into the first visible property column names and stored on the
                            // dataset's column info, which limits the image text below.
                            if (this.pObject.View.IsDataWorkbench)
                            {
                                if (this.reportDef is KanbanReportDataWorkbenchDef kanbanDef)
                                {
                                    AlfaStrArray visibleColNames = new AlfaStrArray();
                                    for (int k = 0; k < (kanbanDef.ImageColumns?.Count ?? 0); k++)
                                    {
                                        string colName = kanbanDef.DataWorkbench.GetFirstVisiblePropertyColName(kanbanDef.ImageColumns![k], null);
                                        if (!string.IsNullOrEmpty(colName))
                                        {
                                            visibleColNames.Add(colName);
                                        }
                                    }
                                    info!.ImageColumns = visibleColNames;
                                }
                            }

                            // When CheckCellDefinition fell back to named columns, the positions
                            // come from the column info built for this dataset.
                            if(!this.bUseColumnIndex)
                            {
                                colIdx = info!.ColumnRefColumn;
                                rowIdx = info!.RowRefColumn;
                            }
                            // Only the upper bound is checked; -1 is still allowed and means that
                            // axis has no position column.
                            if (colIdx < ds.Columns.Count && rowIdx < ds.Columns.Count)
                            {
                                int heightMultiplierColIndex = -1;
                                if (!string.IsNullOrWhiteSpace(this.reportDef.HeightMultiplierColName))
                                    heightMultiplierColIndex = ds.GetColIndex(this.reportDef.HeightMultiplierColName);

                                if (!this.pObject.View.IsDataWorkbench)
                                {
                                    pictureColIndex = this.reportDef.PictureColName.HasContent() ? ds.GetColIndex(this.reportDef.PictureColName) : -1;
                                }
                                // The image text uses the single image column when one is set.
                                // Otherwise it uses every column except the position, height and
                                // picture columns, limited to the listed image columns when a list
                                // exists. Example: columns Name, Col, Row and Height, with Col and
                                // Row as positions and Height as the height column, leave only
                                // Name.
                                AlfaStrArray imgCols = new AlfaStrArray();
                                if (info!.ImageColumn != -1)
                                {
                                    imgCols.Add(ds.Columns[info.ImageColumn]);
                                }
                                else
                                {
                                    AlfaStrArray? limitedColumnNames = null;
                                    if (info!.ImageColumns?.Count > 0)
                                    {
                                        limitedColumnNames = info!.ImageColumns;
                                    }
                                    for (int i = 0; i < ds.Columns.Count; i++)
                                    {
                                        if (i != colIdx &&
                                            i != rowIdx &&
                                            i != heightMultiplierColIndex &&
                                            i != pictureColIndex)
                                        {
                                            string imgCol = ds.Columns[i];
                                            if(limitedColumnNames == null || limitedColumnNames.Contains(imgCol))
                                                imgCols.Add(ds.Columns[i]);
                                        }
                                    }
                                }
                                string strImgCols = imgCols.ToCommaString();
                                for (int n = 0; n < ds.Count; n++)
                                {
                                    // A missing position column leaves the key empty, so the row
                                    // can only match an axis whose key is the empty string.
                                    string xStr = "";
                                    if (colIdx >= 0)
                                    {
                                        xStr = ds[n][colIdx].ToString();
                                    }
                                    string yStr = "";
                                    if (rowIdx >= 0)
                                    {
                                        yStr = ds[n][rowIdx].ToString();
                                    }
                                    // x is the data row offset, found through the row keys; y is
                                    // the data column offset, found through the column keys.
                                    int x = this.yObjects.GetIndex(yStr);
                                    int y = this.xObjects.GetIndex(xStr);
                                    // Without a partial definition, a row whose values are not on
                                    // both axes is dropped. With one, only rows missing both are
                                    // dropped, and a missing side falls back to offset 0, the
                                    // first data row or column.
                                    if(!this.PartialDefinitionEnabled)
                                    {
                                        if (x == -1)
                                        {
                                            continue;
                                        }
                                        if (y == -1) // -1 means the column value could not be found in the row header of the matrix because some filter is hiding it
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (x == -1 && y == -1)
                                        {
                                            continue;
                                        }
                                        if(x == -1)
                                        {
                                            x = 0;
                                        }
                                        if (y == -1)
                                        {
                                            y = 0;
                                        }
                                    }
                                    AlfaRefImage refImage = ds.GetRefImage(n, strImgCols, " ");
                                    AlfaDataSetRow row = ds[n];
                                    item = this.CreateItem(x + this.headerSize.Height, y + this.headerSize.Width, refImage, row, pictureColIndex);
                                    SetItemCategories(item, row);
                                    item.CanDrag = CanDragContentItem;
                                    // The height multiplier is taken only when it lies between 0
                                    // and 100 inclusive; other values keep the item's current
                                    // multiplier.
                                    if (heightMultiplierColIndex >= 0)
                                    {
                                        double heightMultiplier = ds[n].GetReal(heightMultiplierColIndex);
                                        if (heightMultiplier >= 0.0d && heightMultiplier <= 100.0d)
                                        {
                                            item.HeightMultiplier = heightMultiplier;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Cleared after disposal, so no later CreateItem call can reach a disposed factory;
            // the other callers pass no picture index anyway.
            this._pictureFactory = null;
        }

        /// <summary>
        /// Appends the fixed category SEMOBJ and the row's category to the item's category list.
        /// </summary>
        void SetItemCategories(MatrixReportItem anItem, AlfaDataSetRow aRow )
        {
            anItem.AddCategories("SEMOBJ", aRow.Category);
		}

        /// <summary>
        /// Merges equal items in adjacent data cells of one row into a single spanning item. For
        /// each item with ColSpan of at least 1, the cells to its right are scanned until one has
        /// no equal item. Each twin found is moved to the same list index as the item, marked with
        /// ColSpan 0, and counted into the item's ColSpan.
        /// </summary>
        public void JoinTwinItems()
        {
            for (int row = headerSize.Height; row < matrixSize.Height; row++)
            {
                // The last column is not a starting point, because nothing lies to its right.
                for (int col = headerSize.Width; col < matrixSize.Width - 1; col++)
                {
                    var items = GetCell(row, col).Items;
                    if (items.Count == 0)
                        continue;

					for (int i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        // Absorbed items (ColSpan 0) and null padding are never starting points or
                        // candidates, so each item is merged into at most one span.
                        if (item == null || item.ColSpan < 1)
                            continue;

						for (int j = col + 1; j < matrixSize.Width; j++)
                        {
                            var otherItems = GetCell(row, j).Items;
                            bool found = false;
                            for (int k = 0; k < otherItems.Count; k++)
                            {
                                var otherItem = otherItems[k];
                                if (otherItem == null || otherItem.ColSpan < 1)
                                    continue;

                                if (ItemsComparer.Equals(item, otherItem))
                                {
									// Index alignment matters because LayoutReport stacks items by
									// index and aligns absorbed items with the item at the same
									// index to their left.
									if (i != k)
									{
										// move the matched items to the left instead
										bool moveLeftOk = true;
										// The twin can move by removal and reinsertion only if
										// every item between its old and new index is a plain
										// single-column item. Example: item at i = 2 and neighbour
										// [T, B, C] with T at k = 0: B and C pass, and T is
										// removed and reinserted, giving [B, C, T]. When k > i the
										// check is empty, and T moves up to index i.
										for (int z = k + 1, n = Math.Min(i, otherItems.Count);
                                             moveLeftOk && z < n;
                                             z++)
										{
											var obj = otherItems[z];
											moveLeftOk = obj != null && obj.ColSpan == 1;
										}
										if (moveLeftOk)
										{
											otherItems.RemoveAt(k);
											// After the removal the list may be shorter than i;
											// null entries pad it so the insert lands exactly at
											// index i.
											if (i > otherItems.Count)
											{
                                                // too far to the right, move the others forward
												for (int z = otherItems.Count; z < i; z++)
												{
                                                    otherItems.Add(null);
                                                }
                                            }

                                            otherItems.Insert(i, otherItem);
										}
                                        else if (i >= otherItems.Count)
                                        {
                                            // need more space to move to the right
                                            for (int z = otherItems.Count; z < i; z++)
                                            {
                                                otherItems.Add(null); // pad with empty
                                            }

                                            // Here the twin's old slot becomes null and the twin
                                            // is appended at index i, so the items in between stay
                                            // where they are.
                                            otherItems[k] = null;
                                            otherItems.Add(otherItem);
                                        }
                                        else
                                        {
											// move the current items recognized as twinned indexes to the right by 1 cell
											int emptyIdx = k;
											// Otherwise the twin's old slot is filled by shifting
											// single-column or empty entries one step left, while
											// spanning or absorbed entries stay put. The entry
											// that was at i takes the last freed slot, and the
											// twin takes index i.
											for (int z = k + 1; z < i; z++)
											{
												var obj = otherItems[z];
												if (obj is null || obj.ColSpan == 1)
												{
													otherItems[emptyIdx] = otherItems[z];
													emptyIdx = z;
												}
											}
											otherItems[emptyIdx] = otherItems[i];
											otherItems[i] = otherItem;
										}
									}
									// The twin stays in its cell for layout, but no diagram node
									// is drawn for it; the spanning item's width covers its cell.
									otherItem.ColSpan = 0;
                                    item.ColSpan++;
                                    found = true;
                                    break;
                                }
                            }
                            // Spans only grow over consecutive cells: the first cell without a
                            // twin ends the scan for this item.
                            if (!found)
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether cell positions can be read, and whether they come from indexes or from
        /// named columns. Without a partial definition both indexes must be at least 1; otherwise
        /// both named columns must be set. With a partial definition one index or one named column
        /// is enough. Example: a partial definition with column index 2 and row index 0 passes
        /// using indexes, and every row gets an empty row key.
        /// </summary>
        bool CheckCellDefinition()
        {
            bool ok = true;
            // Reset on every call, so an earlier fallback to named columns does not carry over.
            this.bUseColumnIndex = true;
            if(!this.PartialDefinitionEnabled)
            {
				if (this.reportDef!.ColumnRefIndex < 1 || this.reportDef!.RowRefIndex < 1)
				{
					ok = false;
					this.bUseColumnIndex = false;
				}
				if (!ok)
				{
					if (!string.IsNullOrWhiteSpace(this.reportDef!.ColumnRefColumn) &&
						!string.IsNullOrWhiteSpace(this.reportDef!.RowRefColumn))
					{
						ok = true;
					}
				}
			}
            else
            {
				if (this.reportDef!.ColumnRefIndex < 1 && this.reportDef!.RowRefIndex < 1)
                {
					ok = false;
					this.bUseColumnIndex = false;
				}
				if (!ok)
				{
					if (!string.IsNullOrWhiteSpace(this.reportDef!.ColumnRefColumn) ||
						!string.IsNullOrWhiteSpace(this.reportDef!.RowRefColumn))
					{
						ok = true;
					}
				}
			}
            return ok;
        }

        /// <summary>
        /// Builds the legend from the definition's colour and indicator rules, adds connection
        /// entries only for matrix objects, and sets a translated note when a cell height caption
        /// is defined.
        /// </summary>
        public void CreateLegend(AlfaPresentationObject anObject)
        {
            AlfaPOLegend legend = anObject.CreateLegend();
            ReportColorRule.AddToLegend(legend, reportDef!.ColorRules);
            ReportIndicatorRule.AddToLegend(legend, reportDef.IndicatorRules);
            if(anObject is AlfaMatrix)
            {
				AlfaMatrix aMatrix = (AlfaMatrix)anObject;
				ReportConnectionRule.AddToLegend(legend, aMatrix.ConnectionItems);
			}
            if(!string.IsNullOrWhiteSpace(reportDef.CellElementHeightCaption))
            {
                var ok = SolTr.Translate("Cell Element Height: ");
                var ock = Tr.TranslateMM(reportDef.CellElementHeightCaption);
                legend.NoteText = ok + ock;
            }
        }

        /// <summary>
        /// Copies grid size, header counts and styling to the matrix, creates one matrix item per
        /// drawn report item, and then the connections. Connections come last because their
        /// endpoints are looked up among the created matrix items.
        /// </summary>
        public void RenderToMatrix(AlfaMatrix aMatrix)
        {
            aMatrix.MatrixSize = matrixSize;
            aMatrix.BColor = reportDef!.BackColor;
            aMatrix.GridColor = reportDef.GridColor;
            aMatrix.ItemWidth = reportDef.ItemSize.Width * 4;
            aMatrix.ItemHeight = reportDef.ItemSize.Height * 4;
            aMatrix.FixedColCount = headerSize.Width;
            aMatrix.FixedRowCount = headerSize.Height;
            aMatrix.ItemInsetMargins = reportDef!.InsetMargins;
            aMatrix.RightIconMargins = reportDef.RightIconMargins;
            aMatrix.IndicatorBarMargins = reportDef.IndicatorBarMargins;
            aMatrix.ItemBorderColor = this.reportDef.BorderColor;

            // Cache kept for this call, so the icon value of each reference is read once even when
            // it appears in many cells.
            Dictionary<AlfaReference, string> instanceIconCache = new Dictionary<AlfaReference, string>();
            for (int i = 0; i < this.cells.Count; i++)
            {
                MatrixReportCell cell = this.cells[i];
                for (int j = 0; j < cell.Items.Count; j++)
                {
                    MatrixReportItem item = cell.Items[j];
                    // Absorbed twins are left out only in data columns after the first; non-null
                    // items in header rows and in columns up to the first data column are always
                    // created.
                    if (item != null && (item.ColSpan >= 1 || (cell.Row < this.headerSize.Height) || (cell.Column <= this.headerSize.Width)))
                    {
                        // don't render on behalf of indented header items
                        RenderSingleItem(aMatrix, cell, item, instanceIconCache);
                    }
                }
            }

            this.RenderItemConnections(aMatrix);
        }

        /// <summary>
        /// Rebuilds the matrix connections from scratch; rule infos whose start or end item is not
        /// found in the matrix are skipped without error.
        /// </summary>
        private void RenderItemConnections(AlfaMatrix aMatrix)
        {
			this.connectionRuleManager.BuildItemsHash(aMatrix);

			aMatrix.ConnectionItems.Clear();

			foreach (ReportConnectionRuleInfo info in this.connectionRuleManager.RulesInfo)
            {
                AlfaMatrixItem? itemFrom = this.connectionRuleManager.FindItemByRef(info.XRefFrom, info.YRefFrom, info.ItemRefFrom);
                AlfaMatrixItem? itemTo = this.connectionRuleManager.FindItemByRef(info.XRefTo, info.YRefTo, info.ItemRefTo);

                if (itemFrom != null && itemTo != null)
                {
                    AlfaConnectionItem link = aMatrix.CreateConnection(itemFrom, itemTo, info.Name);
                    link.LineWidth = info.LineWidth;
                    link.BackColor = info.BackColor;
                    link.DashStyle = info.DashStyle;
                    link.Caption = info.ItemCaption;
                    link.CaptionAlignment = info.CaptionAlignment;
                    link.VerticalPositionFrom = info.VerticalPositionFrom;
                    link.HorizontalPositionFrom = info.HorizontalPositionFrom;
                    link.VerticalPositionTo = info.VerticalPositionTo;
                    link.HorizontalPositionTo = info.HorizontalPositionTo;
                    link.EndCapStyle = DiagramItemBase.ConvertLineCap(info.EndCapStyle);
                    link.StartCapStyle = DiagramItemBase.ConvertLineCap(info.StartCapStyle);
                    link.Reference = info.Reference;
                    link.LegendGroup = info.LegendGroup;
                    link.LegendText = info.LegendText;
                }
            }
        }

        /// <summary>
        /// JoinTwinItems uses this comparer only through Equals.
        /// </summary>
        readonly static IEqualityComparer<MatrixReportItem> ItemsComparer = new MatrixReportItemEqualityComparer();
        class MatrixReportItemEqualityComparer : IEqualityComparer<MatrixReportItem?>
        {
            /// <summary>
            /// Two items are twins when both are null, or when reference, image text and category
            /// match exactly and their height multipliers differ by at most the tolerance. Colours,
            /// spans and pictures are not compared.
            /// </summary>
            public bool Equals(MatrixReportItem? x, MatrixReportItem? y)
            {
                if (x == null || y == null)
                    return x == null && y == null;

                if (!x.Reference.Equals(y.Reference))
                    return false;

                if (!string.Equals(x.Image, y.Image))
                    return false;

                if (!string.Equals(x.Category, y.Category))
                    return false;

                if (Math.Abs(x.HeightMultiplier - y.HeightMultiplier) > MatrixDiagramReport.FloatPrecisionTolerance)
                    return false;

                return true;
            }

            /// <summary>
            /// Combines reference, height multiplier and category; the image text is not included.
            /// </summary>
            public int GetHashCode(MatrixReportItem obj)
            {
                return
                    obj.Reference.GetHashCode() ^
                    obj.HeightMultiplier.GetHashCode() ^
                    (obj.Category ?? string.Empty).GetHashCode();
            }
        }

        /// <summary>
        /// Copies one report item into a new matrix item at its cell and applies fallbacks. Spans
        /// become the end row and column, and pseudo references become empty. A missing border
        /// colour is derived from the background, a missing or very light text colour becomes
        /// black, and the instance icon takes precedence over the item picture.
        /// </summary>
        private void RenderSingleItem(AlfaMatrix aMatrix, MatrixReportCell aCell, MatrixReportItem anItem, Dictionary<AlfaReference, string> instanceIconCache)
        {
            AlfaMatrixItem item = aMatrix.CreateItem(aCell.Row, aCell.Column, new AlfaRefImage(anItem.Reference, anItem.Image));
            item.HeightMultiplier = anItem.HeightMultiplier;
            item.Stereotype = anItem.Stereotype;
            item.Category = anItem.Category;
            item.BColor = anItem.BackColor;
            item.BorderColor = anItem.BorderColor;
            // Example: ColSpan 3 at column 4 ends at column 6; the default span of 1 ends in the
            // same column.
            item.EndCol = aCell.Column + anItem.ColSpan - 1;
            item.EndRow = aCell.Row + anItem.RowSpan - 1;
            item.CanDrag = anItem.CanDrag;
            item.Tag = anItem;
            item.Hint = anItem.Tooltip;
            item.ConcatenateHint = false;
            item.NavigatorView = anItem.View;
            item.PictureImage = anItem.PictureImage;

            if (anItem.Reference.ClassId == pseudoClassId)
            {
                item.Reference = AlfaReference.Empty;
            }

            // The derived border keeps the background's hue with half its luminosity, capped at
            // 75.
            if(anItem.BorderColor == Color.Empty)
            {
                HSLColor hslColor = new HSLColor(anItem.BackColor);
                hslColor.Luminosity = Math.Min(hslColor.Luminosity / 2, 75);
                item.BorderColor = (Color)hslColor;
            }

            item.FColor = anItem.ForeColor == Color.Empty || anItem.IsVeryLightColor(anItem.ForeColor)
                ? Color.Black
                : anItem.ForeColor;

            if(!instanceIconCache.TryGetValue(
                anItem.Reference,
                out string? instanceIcon))
            {
                instanceIcon = this.cntx.GetStrValue(anItem.Reference, "Icon");
                instanceIconCache[anItem.Reference] = instanceIcon;
            }
            if (!String.IsNullOrWhiteSpace(instanceIcon))
            {
                item.Picture = instanceIcon;
            }
            else if (anItem.Picture != "")
            {
                item.Picture = anItem.Picture;
            }

            // Indicators are sorted first, so single mode shows the first one after sorting. In
            // multiple mode the slot is the rule's own index under the ByIndex fill policy, and
            // the list position otherwise.
            if (anItem.Indicators != null && anItem.Indicators.Count > 0)
            {
                anItem.Indicators.Sort();
                if (this.reportDef!.ShowMultipleIndicators)
                {
                    for (int j = 0; j < anItem.Indicators.Count; j++)
                    {
                        IndicatorInfo info = anItem.Indicators[j];
                        int mappedIndex = reportDef.FillPolicy == IndicatorFillPolicy.ByIndex
                            ? info.IndicatorIndex
                            : j;
                        SetIndicator(item, info, mappedIndex);
                    }
                }
                else // single indicator mode, pick the first one
                {
                    IndicatorInfo firstOne = anItem.Indicators[0];
                    SetIndicator(item, firstOne, 0);
                }
            }
            else if (anItem.IndicatorInfo != null) // legacy support
            {
                // A single legacy indicator is copied and always goes to slot 0.
                IndicatorInfo info = new IndicatorInfo(anItem.IndicatorInfo);
                info.IndicatorIndex = 0;
                SetIndicator(item, info, 0);
            }
        }

        /// <summary>
        /// Overwrites the index on the passed object before adding it, so in multiple mode the
        /// item's own indicator list ends up holding the mapped slots too.
        /// </summary>
        private void SetIndicator(AlfaMatrixItem anUserItem, IndicatorInfo indicatorInfo, int aPosition)
        {
            indicatorInfo.IndicatorIndex = aPosition;
            anUserItem.Indicators.Add(indicatorInfo);
        }

        /// <summary>
        /// Always targets position I1. The legacy value text is empty for double.MinValue,
        /// formatted with N2 for fractional values, and plain ToString for whole ones: 2.5 gives
        /// 2.50 and 3 gives 3.
        /// </summary>
        public static AlfaPresentationDiagram.UserItemIndicatorDef GetIndicatorDef(double indicatorVal, string indicatorStr)
        {
            string position = "I1";
            string legacyValue = "";
            if (indicatorVal != double.MinValue)
            {
                if (Math.Floor(indicatorVal) != indicatorVal)
                {
                    // Has decimals
                    legacyValue = indicatorVal.ToString("N2");
                }
                else
                {
                    legacyValue = indicatorVal.ToString();
                }
            }

            return
                new AlfaPresentationDiagram.UserItemIndicatorDef(
                    position,
                    indicatorStr,
                    legacyValue);
        }

        /// <summary>
        /// Draws the grid background and lines, then the items of every cell, and sizes the diagram
        /// to the furthest cell edge plus the right and bottom margins. Example: a furthest right
        /// edge of 301.2 and a right margin of 10 give a width of Math.Ceiling(311.2) = 312.
        /// LayoutReport must have run first.
        /// </summary>
        public void RenderToDiagram(AlfaDiagram aDiagram)
        {
            SizeF max = SizeF.Empty;
            this.RenderGridArea(aDiagram);
            for (int i = 0; i < cells.Count; i++)
            {
                MatrixReportCell cell = cells[i];
                this.RenderCell(cell, aDiagram);
                RectangleF box = new RectangleF(cell.X, cell.Y, cell.Width, cell.Height);
                if (max.Width < box.Right)
                {
                    max.Width = box.Right;
                }
                if (max.Height < box.Bottom)
                {
                    max.Height = box.Bottom;
                }
            }
            aDiagram.Width = (int)Math.Ceiling(max.Width + reportDef!.Margin.Right);
            aDiagram.Height = (int)Math.Ceiling(max.Height + reportDef!.Margin.Bottom);
            aDiagram.PagePresenter = new DiagramPagePresenterLeafNode();
        }

        /// <summary>
        /// Does nothing for an empty grid. Otherwise it draws one background rectangle from cell
        /// (0, 0) to the last cell, one line at the left edge of every column after the first, and
        /// one at the top edge of every row after the first.
        /// </summary>
        private void RenderGridArea(AlfaDiagram aDiagram)
        {
            if (matrixSize.Width <= 0 || matrixSize.Height <= 0)
            {
                return;
            }

            RectangleF bounds = RectangleF.Empty;

            var cell = this.GetCell(0, 0);
            RectangleF rect = cell.Rectangle;
            bounds.Location = rect.Location;
            cell = this.GetCell(matrixSize.Height - 1, matrixSize.Width - 1);
            rect = cell.Rectangle;
            bounds.Width = rect.Right - bounds.X;
            bounds.Height = rect.Bottom - bounds.Y;

            AlfaDiagramNode rectangleItem = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle");
            rectangleItem.Box = new AlfaDRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);

            rectangleItem.PenAttr.Color = this.reportDef!.BorderColor;
            rectangleItem.BackColor = this.reportDef!.BackColor;
            rectangleItem.SetStateFlags(AlfaDiagramObjectState.Selector, true);

            AlfaDPoint p0 = new AlfaDPoint();
            AlfaDPoint p1 = new AlfaDPoint();

            // vert lines
            p0.Y = bounds.Top;
            p1.Y = bounds.Bottom;
            for (int i = 1; i < matrixSize.Width; i++)
            {
                cell = this.GetCell(0, i);
                p0.X = cell.X;
                p1.X = cell.X;
                AlfaDiagramLine l = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                l.PenAttr.Color = this.reportDef!.GridColor;
                l.Points.Add(p0);
                l.Points.Add(p1);
            }
            // horz lines
            p0.X = bounds.Left;
            p1.X = bounds.Right;
            for (int i = 1; i < matrixSize.Height; i++)
            {
                cell = this.GetCell(i, 0);
                p0.Y = cell.Y;
                p1.Y = cell.Y;

                AlfaDiagramLine l = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                l.PenAttr.Color = this.reportDef!.GridColor;
                l.Points.Add(p0);
                l.Points.Add(p1);
            }
        }

        /// <summary>
        /// Only items with ColSpan of at least 1 are drawn, so absorbed twins get no node of their
        /// own; null padding is skipped as well.
        /// </summary>
        private void RenderCell(MatrixReportCell aCell, AlfaDiagram aDiagram)
        {
            for (int j = 0; j < aCell.Items.Count; j++)
            {
                MatrixReportItem mi = aCell.Items[j];
                if (mi != null && mi.ColSpan >= 1)
                {
                    RenderItemToDiagram(aDiagram, mi);
                }
            }
        }

        /// <summary>
        /// Creates a user item node from the item's laid-out rectangle, then lets the item fill in
        /// its content, indicators and height.
        /// </summary>
        private void RenderItemToDiagram(AlfaDiagram aDiagram, MatrixReportItem anItem)
        {
            RectangleF rect = anItem.Rectangle;
            string sourceNode = this.userItemSource;

            var itemRect =
                new AlfaDRect(
                    rect.Left,
                    rect.Top,
                    rect.Width,
                    rect.Height);
            // A border wider than 1 point is drawn inside the rectangle: each edge moves in by
            // half the border width in millimetres. Example: a 2 point border is about 0.71 mm, so
            // width and height each shrink by that amount.
            if (this.reportDef!.ItemBorderWidth > 1.0f)
            {
                // adjust item rect to respect border width
                double borderWidthInMM = DiagramUtility.PointsToMM(this.reportDef.ItemBorderWidth);
                itemRect.Inflate(-borderWidthInMM / 2, -borderWidthInMM / 2);
            }

            AlfaDiagramUserItem item = aDiagram.CreateNode(anItem.Reference, sourceNode, itemRect, false);
            anItem.RenderToDiagramItem(
                item,
                bShowClassIcon: true,
                bShowIndicator: true,
                heightMulti: anItem.HeightMultiplier,
                showIndicatorsStrip: anItem.ShowIndicatorsStrip,
				fillPolicy: this.reportDef!.FillPolicy);
		}

		#region data methods

		/// <summary>
		/// Returns the trimmed query text; an empty result makes GetDataSet return null without
		/// running anything.
		/// </summary>
		protected virtual string PreprocessSearchEntryQuery(AlfaSearchEntry aSearchEntry)
        {
            return aSearchEntry.Query.Trim();
        }

        /// <summary>
        /// When instances are used for retrieving query data, only load instances if the
        /// <paramref name="reportDef"/>'s PictureColName is non-empty and <paramref name="ds"/> doesn't contain that column.
        /// </summary>
        public bool LoadInstancesForReport(MatrixDiagramReportDef reportDef, AlfaDataSet ds)
        {
            // A null definition, which is what the header queries pass through GetDataSet, or a
            // null or empty dataset means no instance load.
            if (reportDef == null)
            {
                return false;
            }
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return false;
            }

			if (string.IsNullOrEmpty(reportDef.PictureColName))
			{
				return true;
			}

			if (ds.Columns.Contains(reportDef.PictureColName))
			{
				return false;
			}

			return true;
        }

		/// <summary>
		/// Binds the collected parameters into the query, runs it through the report executor, and
		/// attaches column info to the result. With a presentation object, the query runs against
		/// the base and context references, and stereotypes and instances are loaded as the query
		/// and definition require. Without one, the query is bound a second time with those
		/// references and run through the other executor method.
		/// </summary>
		public virtual AlfaDataSet? GetDataSet(AlfaSearchEntry aSearchEntry, NameValueCollection sqlParams, MatrixDiagramReportDef? reportDef = null)
        {
            string sqlStr = PreprocessSearchEntryQuery(aSearchEntry);
            if (sqlStr == "")
            {
                return null;
            }
            sqlStr = AlfaSql.GetParametrizedSql(this.Cntx.ModelSource, sqlStr, new AlfaRefArray() { AlfaReference.Empty }, AlfaReference.Empty, sqlParams, bCheckNumericParam: false);

            AlfaReport? localReport = null;
            if (this.pObject != null)
            {
                localReport = this.pObject.View.ViewDef.OwnerTag as AlfaReport;
            }
            CustomReportExecutor aExecutor = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Undefined, localReport);

            AlfaDataSet? ds = null;
            if (this.pObject != null)
            {
                ds = aExecutor.ExecuteQuery(this.pObject, sqlStr, "", this.baseRef, this.contextRef);
                // Only one load runs: stereotypes with instance loading, stereotypes alone, or
                // instances alone.
                bool stereotypes = CommonUtil.RequireRowStereotypes(sqlStr);
                bool loadInstances = this.LoadInstancesForReport(reportDef!, ds);
                if (loadInstances && stereotypes)
                {
                    CommonUtil.SetRowStereotypesFromInstanceLoad(this.Cntx.ModelSource, ds);
                }
                else if (stereotypes)
                {
                    CommonUtil.SetRowStereotypes(this.Cntx.ModelSource, ds);
                }
                else if (loadInstances)
                {
                    CommonUtil.LoadDataSetInstances(this.Cntx.ModelSource, ds);
                }
            }
            else
            {
                sqlStr = AlfaSql.GetParametrizedSql(this.Cntx.ModelSource, sqlStr, this.baseRef, this.contextRef, null!);
                ds = aExecutor.GetDataSetByBriritorQuery(sqlStr);
            }

            this.NormalizeDataSet(ds);
            this.SetColumnInfoToDataSet(ds);
            return ds;
        }

        public void SetColumnInfoToDataSet(AlfaDataSet? ds)
        {
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                ds.ExpandAllRows();
                CustomReportColumnInfo? info = this.CreateBaseColumnInfo(ds!, this.reportDef);

                // we store the custom report info to the row so we 
                // can use it later when we create the matrix items
                // and gather the information like SetAttributesFromRow and SetCategoryFromRow
                ds!.Tag = info;
                // Every row shares the same info object. CreateItem and CreateHeaderItem read it
                // back from UserData, and content placement reads it from Tag.
                foreach (AlfaDataSetRow row in ds.Rows!)
                {
                    row.UserData = info;
                }
            }
        }
        #endregion

        /// <summary>
        /// Styles an item from its class settings, or from the pseudo settings for pseudo
        /// references, then applies the report's border colour, width and rounding. Empty or
        /// transparent setting colours keep the current ones. The settings picture always replaces
        /// the item picture, and a non-blank instance icon replaces both.
        /// </summary>
        private void SetItemAttributes(MatrixReportItem anItem)
        {
            AlfaClassSettings? settings = null;
            if (anItem.Reference.ClassId == pseudoClassId)
            {
                settings = this.PseudoClassSettings;
            }
            else
            {
                string clsName = "";
                if (!anItem.Reference.IsEmpty)
                {
                    // for disjunct queries clsName is null
                    clsName = Cntx.ModelSource.GetClassAndStereotypeName(anItem.Reference, anItem.Stereotype);
                }
                if (clsName != "")
                {
                    settings = Cntx.GetClassSettings(clsName);
                }
            }

            if (settings != null)
            {
                if (settings.BackColor != Color.Empty && settings.BackColor != Color.Transparent)
                {
                    anItem.BackColor = settings.BackColor;
                }
                if (settings.ForeColor != Color.Empty && settings.ForeColor != Color.Transparent)
                {
                    anItem.ForeColor = settings.ForeColor;
                }
                anItem.Picture = settings.Picture;
            }
            anItem.BorderColor = reportDef!.BorderColor;
            var instIcon = cntx.GetStrValue(anItem.Reference, "Icon");
            if (!string.IsNullOrWhiteSpace(instIcon))
            {
                anItem.Picture = instIcon;
            }
            anItem.BorderWidth = reportDef.ItemBorderWidth;
            anItem.Rounded = reportDef.RoundedItems;
        }

        /// <summary>
        /// The colour rules are initialised from the definition and then applied to each cell's
        /// item list in turn; ApplyIndicatorRules follows the same pattern.
        /// </summary>
        void ApplyColorRules()
        {
            crm.InitRules(this.reportDef!.ColorRules);
            for (int i = 0; i < this.cells.Count; i++)
            {
                MatrixReportCell cell = this.cells[i];
                crm.ApplyRules(cell.Items);
            }
        }

        protected void ApplyIndicatorRules()
        {
            irm.InitRules(this.reportDef!.IndicatorRules);
            for (int i = 0; i < this.cells.Count; i++)
            {
                MatrixReportCell cell = this.cells[i];
                irm.ApplyRules(cell.Items);
            }
        }

		/// <summary>
		/// Only registers the rules with the cells; the connections themselves are created later in
		/// RenderItemConnections.
		/// </summary>
		protected void ApplyConnectionRules()
        {
            connectionRuleManager.InitRules(this.reportDef!.ConnectionRules, this.cells);
        }

		/// <summary>
		/// Returns the first item of the matrix cell, or null when the cell is missing or empty.
		/// </summary>
		protected AlfaMatrixItem? FindItem(AlfaMatrix anObject, int iRow, int iCol)
        {
            AlfaMatrixCell? cell = anObject.GetCell(iRow, iCol);
            if (cell == null)
            {
                return null;
            }
            if (cell.Items.Count == 0)
            {
                return null;
            }
            else
            {
                return (AlfaMatrixItem)cell.Items[0];
            }
        }

        // used by invert mappings
        public AlfaMatrixItem? FindItem(AlfaMatrix anObject, int iRow, int iCol, AlfaReference aRef)
        {
            AlfaMatrixCell? cell = anObject.GetCell(iRow, iCol);
            if (cell == null)
            {
                return null;
            }
            if (cell.Items.Count == 0)
            {
                return null;
            }
            // Returns the first item whose reference equals aRef, or null if none does.
            foreach (AlfaMatrixItem item in cell.Items)
            {
                if (item.Reference.Equals(aRef))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the header items for a grid position. Item2 is the nearest item in the header rows
        /// above iCol, searching upward from the lowest header row. Item1 is the nearest item in
        /// the header columns left of iRow, searching from the rightmost header column. Either can
        /// be null.
        /// </summary>
        public Tuple<AlfaMatrixItem, AlfaMatrixItem?>? GetAxisItems(AlfaMatrix anObject, int iRow, int iCol)
        {
            AlfaMatrixItem? xItem = null;
            AlfaMatrixItem? yItem = null;
            AlfaMatrixItem? item;
            if (anObject.FixedRowCount > 0 && iCol >= 0)
            {
                for (int i = anObject.FixedRowCount - 1; i >= 0; i--)
                {
                    item = this.FindItem(anObject, i, iCol);
                    if (item != null)
                    {
                        yItem = item;
                        break;
                    }
                }
            }
            if (anObject.FixedColCount > 0 && iRow >= 0)
            {
                for (int i = anObject.FixedColCount - 1; i >= 0; i--)
                {
                    item = this.FindItem(anObject, iRow, i);
                    if (item != null)
                    {
                        xItem = item;
                        break;
                    }
                }
            }
            return new Tuple<AlfaMatrixItem, AlfaMatrixItem?>(xItem!, yItem);
        }

        /// <summary>
        /// Holds an item's reference, image text, colours and layout rectangle until it is copied
        /// into a matrix item or a diagram node. A new item is white with black text and has no
        /// border colour.
        /// </summary>
        public class MatrixReportItem : DiagramItemBase
        {
            MatrixReportCell? cell;

            public MatrixReportItem()
            {
                this.backColor = Color.White;
                this.foreColor = Color.Black;
                this.borderColor = Color.Empty;
            }

            public MatrixReportItem(MatrixReportCell aCell, AlfaRefImage aRefImage)
            {
                this.cell = aCell;
                this.reference = aRefImage.Reference;
                this.image = aRefImage.Image;
                this.backColor = Color.White;
                this.foreColor = Color.Black;
                this.borderColor = Color.Empty;
            }

            public MatrixReportCell? Cell
            {
                get { return cell; }
            }

            public bool CanDrag { get; set; }

            /// <summary>
            /// ColSpan and RowSpan drive layout and drawing, and ColSpan 0 marks an absorbed twin.
            /// ColRange and RowRange record how many leaf columns or rows a header covers, for
            /// computing parent ranges.
            /// </summary>
            public int ColSpan { get; set; } = 1;
            public int RowSpan { get; set; } = 1;
            public int ColRange { get; set; } = 1;
            public int RowRange { get; set; } = 1;

            /// <summary>
            /// Joins the current category with the new ones using commas and drops entries without
            /// content. Example: category A plus SEMOBJ and B gives A,SEMOBJ,B.
            /// </summary>
            public void AddCategories(params string?[] aCategories)
            {
                var str = string.Join(",", category.ToEnumerable().Concat(aCategories).Where(s => s.HasContent()));
                this.category = str;
            }
        }

        /// <summary>
        /// Typed view over the object array; entries can be null after twin joining pads a list.
        /// </summary>
        public class MatrixReportItemArray : AlfaObjectArray
        {
            public MatrixReportItemArray()
                : base(4)
            {
            }

            public MatrixReportItemArray(int aSize)
                : base(aSize)
            {
            }

            public new MatrixReportItem this[int index]
            {
                get { return (MatrixReportItem)base[index]; }
                set { base[index] = value; }
            }
        }

        /// <summary>
        /// One grid cell: its fixed row and column, its stacked items, and the rectangle that
        /// LayoutReport fills in.
        /// </summary>
        public class MatrixReportCell
        {
            MatrixReportItemArray items = new MatrixReportItemArray();
            int iRow = -1;
            int iCol = -1;
            protected string hint = "";
            protected RectangleF rect = RectangleF.Empty;

            public MatrixReportCell(int aRow, int aCol)
            {
                this.iRow = aRow;
                this.iCol = aCol;
            }

            public int Row
            {
                get { return this.iRow; }
                set { this.iRow = value; }
            }

            public int Column
            {
                get { return this.iCol; }
                set { this.iCol = value; }
            }

            public MatrixReportItemArray Items
            {
                get { return items; }
            }

            public float X
            {
                get { return rect.X; }
                set { rect.X = value; }
            }

            public float Y
            {
                get { return rect.Y; }
                set { rect.Y = value; }
            }

            public float Width
            {
                get { return rect.Width; }
                set { rect.Width = value; }
            }

            public float Height
            {
                get { return rect.Height; }
                set { rect.Height = value; }
            }

            /// <summary>
            /// Set to the image text of the header item placed in this cell.
            /// </summary>
            public string Hint
            {
                get { return hint; }
                set { hint = value; }
            }

            public RectangleF Rectangle
            {
                get { return this.rect; }
                set { this.rect = value; }
            }
        }

        /// <summary>
        /// Typed view over the object array, indexed in row-major order as described for GetCell.
        /// </summary>
        public class MatrixReportCellArray : AlfaObjectArray
        {
            public MatrixReportCellArray() : base(4)
            {
            }
            public MatrixReportCellArray(int aSize) : base(aSize)
            {
            }

            public new MatrixReportCell this[int index] { get { return (MatrixReportCell)base[index]; } set { base[index] = value; } }
        }
    }
}
