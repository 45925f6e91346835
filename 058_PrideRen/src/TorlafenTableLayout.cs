/*
 * Lays out child controls on a grid of cells whose dimensions come from the parsed table-layout
 * string. AlfaTableLayoutBase holds the cell matrix, indexed by column then row, along with arrays
 * of row heights and column widths. PlaceControl uses a control's own RowIndex and ColIndex, while
 * PlaceControlFree takes the first empty cell; both trim spans that would leave the grid or meet
 * occupied cells, then mark every covered cell. AlfaTableLayout.Init rebuilds all of this for its
 * AlfaControl: it splits the width into equal columns, places each child, zeroes rows of collapsed
 * sections and removes empty rows. It then sizes the rows, heights and tab indices; nothing in the
 * base class assigns the arrays, so the lookups need Init to have run.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Drawing;

namespace PrideRen
{
    public abstract class AlfaTableLayoutBase
    {
        /// <summary>
        /// Grid dimensions, with Width as the column count and Height as the row count; stays 1 by
        /// 1 when the layout string cannot be parsed.
        /// </summary>
        protected Size size = new Size(1, 1);
        /// <summary>
        /// Row heights and column widths in pixels, filled by Init; a row height of 0 marks a
        /// collapsed row.
        /// </summary>
        protected int[] rows;
        protected int[] columns;
        protected bool bExpanded = true;
        /// <summary>
        /// Indexed [column, row]. Every cell a control covers references that control, and only its
        /// anchor cell, the top-left one at its RowIndex and ColIndex, has IsItemBase set.
        /// </summary>
        protected AlfaTableCell[,] cells;
        /// <summary>
        /// Height given to every row before measuring, and to a measured row where no item is
        /// found.
        /// </summary>
        public const int DefaultRowHeight = 40;


        /// <summary>
        /// A parse failure is logged at debug level and leaves the default 1 by 1 size; the
        /// constructor does not build cells.
        /// </summary>
        public AlfaTableLayoutBase(String aLayoutSize)
        {
            try
            {
                size = AlfaControlDef.ParseTableLayout(aLayoutSize);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
        /// These getters return the fields themselves; the arrays are null until Init builds them.
        /// </summary>
        public Size Size
        {
            get { return size; }
        }

        public int[] Rows
        {
            get { return rows; }
        }

        public int[] Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// There is no bounds check, so indices outside the grid throw from the array access.
        /// </summary>
        public AlfaTableCell GetCell(int aCol, int aRow)
        {
            return cells[aCol, aRow];
        }

        /// <summary>
        /// Scans left from the anchor in the anchor row. Because the anchor is the item's leftmost
        /// column, the first cell checked already differs, so this returns the item directly to the
        /// left, null for an empty cell, or null at column 0.
        /// </summary>
        public IAlfaControlItem GetSiblingLeft(IAlfaControlItem anItem)
        {
            for (int i = anItem.ColIndex - 1; i >= 0; i--)
            {
                IAlfaControlItem item = cells[i, anItem.RowIndex].Item;
                if (item != anItem)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Skips cells the item itself spans and returns the first other cell's item, which is null
        /// for an empty cell; e.g. an item at column 1 with ColSpan 2 skips column 2 and returns
        /// what sits in column 3.
        /// </summary>
        public IAlfaControlItem GetSiblingRight(IAlfaControlItem anItem)
        {
            for (int i = anItem.ColIndex + 1; i < size.Width; i++)
            {
                IAlfaControlItem item = cells[i, anItem.RowIndex].Item;
                if (item != anItem)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// As on the left, the anchor is the item's top row, so this returns whatever is directly
        /// above it, or null in row 0.
        /// </summary>
        public IAlfaControlItem GetSiblingTop(IAlfaControlItem anItem)
        {
            for (int i = anItem.RowIndex - 1; i >= 0; i--)
            {
                IAlfaControlItem item = cells[anItem.ColIndex, i].Item;
                if (item != anItem)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Skips the rows the item spans and returns the first other cell's item below, null for an
        /// empty cell, or null when the grid ends.
        /// </summary>
        public IAlfaControlItem GetSiblingBottom(IAlfaControlItem anItem)
        {
            for (int i = anItem.RowIndex + 1; i < size.Height; i++)
            {
                IAlfaControlItem item = cells[anItem.ColIndex, i].Item;
                if (item != anItem)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// No-op here; AlfaTableLayout overrides it to build the grid.
        /// </summary>
        public virtual void Init()
        {
        }
        /// <summary>
        /// Returns false without changes when the anchor lies outside the grid or its cell is
        /// taken. The spans are read before trimming, and the trimmed values are written back to
        /// aCtrl, so callers see the reduced spans.
        /// </summary>
        public bool PlaceControl(IAlfaControlItem aCtrl)
        {
            int row = aCtrl.RowIndex;
            int col = aCtrl.ColIndex;
            int rowSpan = aCtrl.RowSpan;
            int colSpan = aCtrl.ColSpan;

            if (IsValidRow(row) && IsValidColumn(col))
            {
                AlfaTableCell cell = cells[col, row];
                if (cell.Item != null)
                {
                    return false;
                }

                cell.Item = aCtrl;
                cell.IsItemBase = true;

                // widen control - if needed
                for (int i = 1; i < colSpan; i++)
                {
                    int toCol = col + i;
                    if (!IsValidColumn(toCol))
                    {
                        aCtrl.ColSpan = i;
                        break;
                    }
                    else
                    {
                        cell = cells[toCol, row];
                        if (cell.Item != null)
                        {
                            aCtrl.ColSpan = i;
                            break;
                        }
                    }
                }

                // extend control - if needed
                for (int i = 1; i < rowSpan; i++)
                {
                    int toRow = row + i;
                    if (!IsValidRow(toRow))
                    {
                        aCtrl.RowSpan = i;
                        break;
                    }
                    else
                    {
                        if (!IsRowSegmentFree(toRow, col, aCtrl.ColSpan))
                        {
                            aCtrl.RowSpan = i;
                            break;
                        }
                    }
                }

                // Marks the trimmed rectangle; the anchor cell is set again here, and it keeps the
                // IsItemBase flag set above.
                for (int j = aCtrl.ColIndex; j < aCtrl.ColIndex + aCtrl.ColSpan; j++)
                {
                    for (int k = aCtrl.RowIndex; k < aCtrl.RowIndex + aCtrl.RowSpan; k++)
                    {
                        cells[j, k].Item = aCtrl;
                    }
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Only the anchor has to be empty: the scan runs top to bottom, left to right, and a
        /// control too large for its spot is narrowed. For example, ColSpan 3 landing at column 1
        /// when column 2 is taken becomes ColSpan 1. The chosen cell overwrites the control's
        /// RowIndex and ColIndex.
        /// </summary>
        public bool PlaceControlFree(IAlfaControlItem aCtrl)
        {
            int rowSpan = aCtrl.RowSpan;
            int colSpan = aCtrl.ColSpan;


            AlfaTableCell cell;
            //Se busca espacio libre en el criterio de tomar las celdas de izquierda a derecha y de arriba hacia abajo 
            for (int row = 0; row < size.Height; row++)
            {
                for (int col = 0; col < size.Width; col++)
                {
                    cell = cells[col, row];
                    if (cell.Item == null)
                    {
                        cell.Item = aCtrl;
                        cell.IsItemBase = true;
                        aCtrl.RowIndex = row;
                        aCtrl.ColIndex = col;

                        // widen control - if needed
                        for (int i = 1; i < colSpan; i++)
                        {
                            int toCol = col + i;
                            if (!IsValidColumn(toCol))
                            {
                                aCtrl.ColSpan = i;
                                break;
                            }
                            cell = cells[toCol, row];
                            if (cell.Item != null)
                            {
                                aCtrl.ColSpan = i;
                                break;
                            }
                        }

                        // extend control - if needed
                        for (int i = 1; i < rowSpan; i++)
                        {
                            int toRow = row + i;
                            if (!IsValidRow(toRow))
                            {
                                aCtrl.RowSpan = (i);
                                break;
                            }
                            else
                            {
                                if (!IsRowSegmentFree(toRow, col, aCtrl.ColSpan))
                                {
                                    aCtrl.RowSpan = (i);
                                    break;
                                }
                            }
                        }

                        //Se marca que esta celda ya está utilizada para el control con el que se trabaja
                        for (int j = aCtrl.ColIndex; j < aCtrl.ColIndex + aCtrl.ColSpan; j++)
                        {
                            for (int k = aCtrl.RowIndex; k < aCtrl.RowIndex + aCtrl.RowSpan; k++)
                            {
                                cells[j, k].Item = aCtrl;
                            }
                        }
                        return true;
                    }
                }
            }
            // With no free cell the control gets -1 indices, which IsValidRow and IsValidColumn
            // reject later.
            aCtrl.RowIndex = -1;
            aCtrl.ColIndex = -1;
            return false;

        }

        public bool IsValidRow(int aRow)
        {
            if ((aRow >= 0) && (aRow < size.Height))
            {
                return true;
            }
            return false;
        }

        public bool IsValidColumn(int aCol)
        {
            if ((aCol >= 0) && (aCol < size.Width))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when every cell in aRow from aCol through aCol + aColSpan - 1 is empty; callers
        /// pass a column span already trimmed to the grid, so the indices stay in range.
        /// </summary>
        private bool IsRowSegmentFree(int aRow, int aCol, int aColSpan)
        {
            for (int j = aCol; j < aCol + aColSpan; j++)
            {
                if (cells[j, aRow].Item != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gathers each distinct control touching the row and measures it at its span times the
        /// column width; e.g. ColSpan 2 with 150-pixel columns is measured at 300. Returns the
        /// tallest height, or int.MinValue when the row holds no control. With the base
        /// MeasureItem, a control spanning several rows adds its full height to each of them.
        /// </summary>
        public virtual int GetRowMaxHeight(int aRow, int aColWidth)
        {
            int max = int.MinValue;
            AlfaObjectArray lst = new AlfaObjectArray();

            //Obtengo la referencia de todos los controles en una fila
            for (int i = 0; i < size.Width; i++)
            {
                AlfaTableCell cell = cells[i, aRow];
                if (cell.Item != null && lst.IndexOfObject(cell.Item) == -1)
                {
                    lst.Add(cell.Item);
                }
            }
            //Me fijo cual es el que mide más, ya que se utilizará esa medida como alto de la fila
            for (int i = 0; i < lst.Count; i++)
            {
                IAlfaControlItem item = (IAlfaControlItem)lst[i];
                int width = item.ColSpan * aColWidth;
                Size s = MeasureItem(item, width);
                max = Math.Max(max, s.Height);
            }
            return max;
        }
        /// <summary>
        /// Largest item Width among the column's cells, or int.MinValue when the column is empty.
        /// </summary>
        public int GetColMaxWidth(int aCol)
        {
            int max = int.MinValue;
            //Calculo cual es el control que se extiende más en la columna
            for (int i = 0; i < size.Height; i++)
            {
                AlfaTableCell cell = cells[aCol, i];
                if (cell.Item != null)
                {
                    max = Math.Max(max, cell.Item.Width);
                }
            }
            return max;
        }

        /// <summary>
        /// The default ignores the width and returns the item's own size; subclasses can measure
        /// content at the width given.
        /// </summary>
        protected virtual Size MeasureItem(IAlfaControlItem anItem, int aWidth)
        {
            return new Size(anItem.Width, anItem.Height);
        }

        /// <summary>
        /// Checks whether the control's span can grow to aNewSpan and throws a PrideRenException
        /// with a translated message when it cannot; the span itself is not changed. A direction
        /// other than 'RowSpan' or 'ColSpan' passes once the common checks succeed.
        /// </summary>
        public void ValidateControlSpan(IAlfaControlItem aControl, String aSpanDirection, int aNewSpan)
        {
            if (aNewSpan < 1)
                throw new PrideRenException(Tr.Translate("Span value is invalid. Must be integer value >= 1"));

            // is cell of Control valid?
            int rowIndex = aControl.RowIndex;
            int colIndex = aControl.ColIndex;

            if (!IsValidRow(rowIndex) || !IsValidColumn(colIndex))
                throw new PrideRenException(Tr.Translate("Invalid Row/Column position inside table."));

            if (cells[colIndex, rowIndex].Item != aControl)
                throw new PrideRenException(Tr.Translate("Cell does not contain the defined control."));

            // is new span valid
            if (aSpanDirection.Equals("RowSpan"))
            {
                // A new span no larger than the current one returns at once.
                if (aNewSpan <= aControl.RowSpan)
                    return;

                // Each added row must exist and, across the current column span, be empty or
                // already hold this control; e.g. growing RowSpan from 1 to 3 at row 4 of a 6-row
                // grid checks rows 5 and 6 and throws at row 6.
                for (int col = 0; col < aControl.ColSpan; col++)
                {
                    int nCol = colIndex + col;
                    for (int row = 1; row < aNewSpan; row++)
                    {
                        int nRow = rowIndex + row;

                        if (!IsValidRow(nRow))
                            throw new PrideRenException(Tr.Translate("Invalid row span. Out of table size."));

                        AlfaTableCell cell = cells[nCol, nRow];
                        if (cell.Item != null && cell.Item != aControl)
                            throw new PrideRenException(Tr.Translate("Invalid row span. Rows are occupied by other objects."));
                    }
                }
            }
            else if (aSpanDirection.Equals("ColSpan"))
            {
                if (aNewSpan <= aControl.ColSpan)
                    return;

                // Each added column must exist and be empty or already hold this control in every
                // row the control covers.
                for (int row = 0; row < aControl.RowSpan; row++)
                {
                    int nRow = rowIndex + row;

                    for (int col = 1; col < aNewSpan; col++)
                    {
                        int nCol = colIndex + col;
                        if (!IsValidColumn(nCol))
                            throw new PrideRenException(Tr.Translate("Invalid column span. Out of table size."));

                        AlfaTableCell cell = cells[nCol, nRow];
                        if (cell.Item != null && cell.Item != aControl)
                            throw new PrideRenException(Tr.Translate("Invalid column span. Columns are occupied by other objects."));
                    }
                }
            }
        }

    }

    /// <summary>
    /// A single grid position; Item is the control covering it and IsItemBase marks that control's
    /// anchor cell.
    /// </summary>
    public class AlfaTableCell
    {
        private int width;
        private int height;
        private IAlfaControlItem item;
        public AlfaTableCell()
        {
        }


        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public IAlfaControlItem Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
            }
        }

        private bool bItemBase;
        public bool IsItemBase
        {
            get
            {
                return bItemBase;
            }
            set
            {
                bItemBase = value;
            }
        }
        private Object webData;
        public Object WebData
        {
            get
            {
                return webData;
            }
            set
            {
                webData = value;
            }
        }
    }

    public class AlfaTableLayout : AlfaTableLayoutBase
    {
        protected AlfaControl control;

        /// <summary>
        /// The base constructor parses the layout string once, and Init parses it again.
        /// </summary>
        public AlfaTableLayout(AlfaControl aControl)
            : base(aControl.ControlDef.TableLayout)
        {
            control = aControl;
        }

        public AlfaControl Control { get => control; set => control = value; }

        /// <summary>
        /// Rebuilds the grid from scratch; any exception is logged at debug level and the catch
        /// leaves whatever was built so far.
        /// </summary>
        public override void Init()
        {
            try
            {
                //Leo las definiciones de layout
                try
                {
                    size = AlfaControlDef.ParseTableLayout(control.ControlDef.TableLayout);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }


                // The arrays are dropped first, so if a later step throws they can stay null.
                cells = null;
                rows = null;
                columns = null;
                //Se resetean las posiciones y coordenadas de los controles 
                //para forzar al reflow del contenedor en la medida de lo posible
                for (int i = 0; i < control.Controls.Count; i++)
                {
                    AlfaControl c = control.Controls[i];
                    c.Width = c.ControlDef.Width;
                    c.Height = c.ControlDef.Height;
                    if (c.Visible && c.ControlDef.IsTableLayoutPanel) c.AutoSize = false;
                }

                // Equal column width after reserving 14 pixels; e.g. a width of 614 with 3 columns
                // gives w = 200 and tw = 600, and the last column gets 600 - 400 = 200.
                int w = (int)Math.Floor((control.Width - 14) * 1.0 / (size.Width * 1.0)); //14px es el ancho total de la barra de scroll
                int tw = w * size.Width;

                //Computo las dimensiones de filas y columnas
                rows = new int[size.Height];
                columns = new int[size.Width];
                cells = new AlfaTableCell[size.Width, size.Height];
                int totaw = 0;
                for (int j = 0; j < size.Width; j++)
                {
                    if (j == (size.Width - 1))
                    {
                        columns[j] = tw - totaw;//Hace que la última columna tome todo el espacio libre disponible en la línea, para que no quede espacio entre la última columna y el scrollbar del div del container y provoque un scrollbar horizontal
                    }
                    else
                    {
                        columns[j] = w;
                    }
                    totaw += w;
                }

                // Rows start at DefaultRowHeight; a row set to 0 below is later skipped by
                // measuring and stays 0.
                for (int i = 0; i < size.Height; i++)
                {
                    rows[i] = DefaultRowHeight;
                }

                //Creo la matriz de celdas
                for (int jy = 0; jy < size.Width; jy++)
                {
                    for (int ix = 0; ix < size.Height; ix++)
                    {
                        cells[jy, ix] = new AlfaTableCell();
                    }
                }

                //Posiciono los controles
                bool bExpanded = true;
                int nColIdx = 0;
                for (int i = 0; i < control.Controls.Count; i++)
                {
                    AlfaControl ctrl = control.Controls[i];
                    // Each child is given the single-column width w and docked to fill before
                    // placement.
                    ctrl.Width = w;
                    ctrl.Dock = "Fill";


                    if (ctrl.ControlDef.Collapsable)
                    {
                        bExpanded = ctrl.IsExpanded;
                        nColIdx = ctrl.RowIndex;
                    }
                    else
                    {
                        if (ctrl.RowIndex != nColIdx)
                        {
                            ctrl.IsExpanded = bExpanded;
                        }
                    }

                    // Falls back to the first free cell when the control's own position is invalid
                    // or taken; if that fails too, RowIndex is -1 and the row zeroing below is
                    // skipped.
                    if (!PlaceControl(ctrl))
                    {
                        PlaceControlFree(ctrl);
                    }

                    //Sólo afecta los controles que no son "collapsables" marcados con el IsExpanded en false
                    //Le pregunto estos datos a los elementos predecesores a ellos ("fatheres") 
                    //determino el alto de la fila en 0 si la grilla está "colapsada" los controles hijos (no son collapsables)
                    if (ctrl.ControlDef.Collapsable != true && ctrl.IsExpanded != true && IsValidRow(ctrl.RowIndex))
                    {
                        rows[ctrl.RowIndex] = 0;
                    }
                }
                // Rows with no control are removed before measuring, which moves the anchors of
                // the controls below them up by one.
                SqueezeEmptyRows();
                int totalHeight = 0;
                for (int j = 0; j < (size.Height); j++)
                {
                    // Zeroed rows stay 0 and add nothing to totalHeight; every other row takes its
                    // tallest item's height, or DefaultRowHeight when GetRowMaxHeight finds none.
                    if (rows[j] != 0)
                    {
                        int rowAlto = GetRowMaxHeight(j, w);
                        if (rowAlto == int.MinValue)
                        {
                            rowAlto = DefaultRowHeight;
                        }
                        rows[j] = rowAlto;
                        totalHeight += rowAlto;
                    }
                }
                // The container's height becomes the sum of all row heights.
                control.Height = totalHeight;

                // Tab order follows the anchor cells row by row, left to right. An item that is
                // both a TorlafenControlDef and a TorlafenControl would take two indices.
                int tabIdx = 0;
                for (int j = 0; j < size.Height; j++)
                {
                    for (int k = 0; k < size.Width; k++)
                    {
                        AlfaTableCell cell = GetCell(k, j);
                        if ((cell != null) && cell.IsItemBase && (cell.Item != null))
                        {
                            if (cell.Item is AlfaControlDef cd)
                            {
                                // control def
                                cd.TabIndex = (tabIdx++);
                            }
                            if (cell.Item is AlfaControl c)
                            {
                                // control
                                c.ControlDef.TabIndex = (tabIdx++);
                                // A control spanning several rows gets the sum of those rows'
                                // heights; e.g. RowSpan 2 over rows of 40 and 0 yields 40.
                                int a = 0;
                                for (int x = 0; x < c.RowSpan; x++)
                                {
                                    a += rows[j + x];
                                }
                                c.Height = a;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
        /// Este método elimina los renglones que no contienen ningún control.
        /// </summary>
        private void SqueezeEmptyRows()
        {

            // Rows are checked bottom-up, so removing a row does not shift any row still to be
            // checked.
            for (int row = size.Height - 1; row >= 0; row--)
            {
                bool empty = true;
                for (int col = 0; col < size.Width; col++)
                {
                    if (cells[col, row].Item != null)
                    {
                        empty = false;
                        break;
                    }
                }
                if (empty)
                {
                    RemoveRow(row);
                }
            }
        }

        /// <summary>
        /// Elimina el renglón especificado y desplaza los renglones posteriores hacia arriba manteniendo
        /// las referencias entre los controles dentro de la tabla, los indicadores por ejemplo.
        /// Una vez movidos actualiza los indexs y las referencias de los controles que inicialmente fueron movidos
        /// </summary>
        /// <param name="aRow"></param>
        private void RemoveRow(int aRow)
        {
            // Does nothing on a grid with no rows.
            if (size.Height == 0)
            {
                return;
            }

            // The new arrays are one row shorter. Rows above aRow are copied unchanged and rows
            // below move up by one; the cell objects themselves are moved, so the Item references
            // in them stay intact.
            AlfaTableCell[,] newCells = new AlfaTableCell[size.Width, size.Height - 1];
            int[] newRows = new int[size.Height - 1];

            for (int j = 0; j < aRow; j++)
            {
                newRows[j] = rows[j];
                for (int k = 0; k < size.Width; k++)
                {
                    AlfaTableCell cell = cells[k, j];
                    newCells[k, j] = cell; //copio cada una de las celdas de las filas superiores
                }
            }

            for (int j = aRow + 1; j < size.Height; j++)
            {
                newRows[j - 1] = rows[j]; //muevo la siguiente fila hacia atrás
                for (int k = 0; k < size.Width; k++)
                {
                    AlfaTableCell cell = cells[k, j];

                    //En todas las celdas que se muevan
                    if ((cell.Item != null) && cell.IsItemBase)
                    {
                        cell.Item.RowIndex -= 1;
                    }
                    //Es necesario actualizar la celda a donde la muevo ya que en el espacio que libera
                    //un renglón con las celdas contenidas no es nuevo, es el mismo lugar pero habiendo
                    //actualizado el anchor de las referencias al control dentro de la tabla
                    newCells[k, j - 1] = cell; //copio cada una de las celdas de las filas inferiores al siguiente rengluón
                }
            }

            // size is a Size struct field, so its Height is changed in place.
            size.Height += -1;
            cells = newCells;
            rows = newRows;
        }
    }
}
