/*
 * Models one page of a splash screen as a grid of columns and rows, with view controls placed on
 * it, and answers placement questions such as which cells are free, where a control fits and how
 * far it can grow. The constructor takes the table definition from the page definition, or uses
 * the definition itself as the table. It wraps each child definition in a view control and then
 * empties the table's child list, so AddControlDefs must run to write the controls back. No cell
 * map is stored: every occupancy query scans the control list through GetControlByPos, bounded by
 * size. Size changes only through the TableLayout setter, which first checks that the current
 * controls still fit.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using System.Drawing;
using AlfaCore;
using System.Globalization;

namespace PrideRen
{
    public class SplashScreenPage : SplashScreenItem
    {
        public const string DefTableLayout = "6x8";

        AlfaControlDef table;
        string caption = "";
        /// <summary>
        /// Stays 1x1 until the TableLayout setter succeeds, and every grid scan below is bounded by
        /// it.
        /// </summary>
        Size size = new Size(1,1);

        List<SplashScreenViewControl> controls = new List<SplashScreenViewControl>();
        /// <summary>
        /// Receives controls removed through DeleteControl, so callers can still reach them.
        /// </summary>
        List<SplashScreenViewControl> deletedControls = new List<SplashScreenViewControl>();

        public SplashScreenPage(AlfaPresentationSplashScreenBuilder aBuilder, AlfaControlDef aDef) : base(aBuilder)
        {
            // A "Page" definition carries the caption and holds its table as the first child; any
            // other type is taken as the table itself.
            if (aDef.Type == "Page")
            {
                caption = aDef.Caption;
                table = (AlfaControlDef)aDef.Controls[0];
            }
            else { table = aDef; }

            string l = table.TableLayout;
            if (string.IsNullOrEmpty(l)) { l = DefTableLayout; }

            // Applied while controls is still empty, so the minimum-size check in the setter sees
            // only 1x1 at this point.
            TableLayout = l;
            for(int iControl=0; iControl<table.Controls.Count; iControl++)
            {
                AlfaControlDef cDef = table.Controls[iControl];

                AddControl(cDef,null);
            }
            // The definitions now live inside the view controls; AddControlDefs refills this list
            // from them.
            table.Controls.Clear();
        }

        public string Caption
        {
            // A null value throws here, because Trim is called on it.
            set { caption = value.Trim(); }
            get { return caption; }
        }

        public string ShowString
        {
            get {
                string ret = caption.Trim();
                // Unnamed pages get their position in the builder's page list, so the third page
                // shows as "Page_2".
                if(string.IsNullOrEmpty(ret)) { ret =  "Page_" + builder.Pages.IndexOf(this).ToString(CultureInfo.InvariantCulture); }
                return ret;
            }
        }
        public AlfaControlDef Table
        { get { return table; } }
        public string TableLayout
        {
            set
            {
                // The definition takes the new string before the check, so if the check throws,
                // size keeps its previous value while the table holds the rejected layout.
                table.TableLayout = value;
                Size s = AlfaControlDef.ParseTableLayout(table.TableLayout);
                Size min = GetMinSize();
                // For example, a control at Left 4 with ColSpan 3 needs a width of at least 7, so
                // any parsed width below 7 is rejected.
                if ((min.Width > s.Width) || (min.Height > s.Height)) { throw new AlfaException(string.Format(Tr.Translate("The size minimum for the contents is {0}"), min.Height.ToString(CultureInfo.InvariantCulture) + "x" + min.Width.ToString(CultureInfo.InvariantCulture))); }
                size = s;
            }
            get { return table.TableLayout; }
        }
        public List<SplashScreenViewControl> Controls { get { return controls; } }
        public List<SplashScreenViewControl> DeletedControls { get { return deletedControls; } }
        public Size Size { get { return size; } }


        /// <summary>
        /// A void cell is marked by X == -1; only X is tested.
        /// </summary>
        public static bool IsCellVoid(Point c)
        {
            return c.X == -1;
        }
        public static Point CreateVoidCell()
        {
            return new Point(-1, -1);
        }
        public static Size CreateVoidSize()
        {
            return new Size(-1, -1);
        }

        public bool IsSizeVoid(Size s)
        {
            return s.Width == -1;
        }





        /// <summary>
        /// Appends without checking bounds or overlap with other controls.
        /// </summary>
        public SplashScreenViewControl AddControl(AlfaControlDef aDef, AppBookMark aBmk = null)
        {
            SplashScreenViewControl ctrl = new SplashScreenViewControl(this,aDef,aBmk);
            controls.Add(ctrl);

            return ctrl;
        }
        /// <summary>
        /// True when any cell is empty or, failing that, when some control covers more than one
        /// cell.
        /// </summary>
        public bool HasDragDropTargetCells()
        {
            bool ret = !IsCellVoid(GetFirstAvailableCell());
            if (!ret)
            {
                for (int iCtrl = 0; iCtrl < controls.Count; iCtrl++)
                {
                    SplashScreenViewControl ctrl = controls[iCtrl];

                    if (ctrl.ColSpan * ctrl.RowSpan > 1) { ret = true; break; }
                }
            }
            return ret;
        }
        public bool HasResizableControls()
        {
            bool ret = false;
            for (int iCtrl = 0; iCtrl < controls.Count; iCtrl++)
            {
                SplashScreenViewControl ctrl = controls[iCtrl];
                if (CanResizeHor(ctrl) || CanResizeVert(ctrl)) { ret = true; break; }
            }
            return ret;
        }

        /// <summary>
        /// Linear scan that returns the first control in list order whose area contains the cell,
        /// or null for an empty cell.
        /// </summary>
        public SplashScreenViewControl GetControlByPos(int iCol, int iRow)
        {
            SplashScreenViewControl ret = null;

            for (int iCtrl = 0; iCtrl < controls.Count; iCtrl++)
            {
                SplashScreenViewControl ctrl = controls[iCtrl];


                if (ctrl.Contains(iCol, iRow)) { ret = ctrl; break; }
            }
            return ret;
        }
        /// <summary>
        /// A control wider than one column always counts as resizable. Otherwise only the cell just
        /// right of it in its top row is checked: with Left 2 and width 6, column 3 must be empty.
        /// </summary>
        public bool CanResizeHor(SplashScreenViewControl aCtrl)
        {
            bool ret = aCtrl.ColSpan > 1;
            if (!ret)
            {
                int iCol = aCtrl.Left + aCtrl.ColSpan;
                if(iCol < size.Width) { ret = GetControlByPos(iCol, aCtrl.Top) == null; }
            }            
            return ret;
        }
        /// <summary>
        /// Vertical counterpart of CanResizeHor: it checks the cell just below the control in its
        /// left column.
        /// </summary>
        public bool CanResizeVert(SplashScreenViewControl aCtrl)
        {
            bool ret = aCtrl.RowSpan > 1;
            if (!ret)
            {
                int iRow = aCtrl.Top + aCtrl.RowSpan;
                if(iRow < size.Height) { ret =  GetControlByPos(aCtrl.Left, iRow) == null; }
            }
            return ret;
        }

        public Size GetMaxAvailableSize(SplashScreenViewControl controlToIgnore, int iCol, int iRow)
        {
            return CreateVoidSize();
        }
        /// <summary>
        /// Exact, case-sensitive match; returns the first control with that name, or null.
        /// </summary>
        public SplashScreenViewControl GetControlByName(string aName)
        {
            SplashScreenViewControl ret = null;
            for (int iCtrl = 0; iCtrl < controls.Count; iCtrl++)
            {
                SplashScreenViewControl ctrl = controls[iCtrl];
                if (ctrl.Name == aName) { ret = ctrl;break; }
            }
            return ret;
        }


        /// <summary>
        /// Scans row by row, left to right, and stops at the first empty cell; returns the void
        /// cell when the grid is full.
        /// </summary>
        public Point GetFirstAvailableCell()
        {
            Point ret = CreateVoidCell();
            for(int r=0; r<size.Height;r++)
            {
                for(int c=0; c<size.Width;c++)
                {
                    if(GetControlByPos(c,r) == null) { ret = new Point(c, r);break; }
                }
                if (!IsCellVoid(ret)) { break; }
            }
            return ret;
        }
        public List<Point> GetFreeCells()
        {
            List<Point> ret = new List<Point>();

            for (int r = 0; r < size.Height; r++)
            {
                for (int c = 0; c < size.Width; c++)
                {
                    if (GetControlByPos(c, r) == null) 
                    {
                        Point pos = new Point(c, r); 
                        ret.Add(pos);
                    }
                }
            }

            return ret;

        }

        /// <summary>
        /// Counts columns from the control's Left rightwards until a column holds another control
        /// in any of the control's rows. The control's own cells count as free. Example: Left 1,
        /// RowSpan 2, width 6, with row Top+1 of column 3 taken, gives columns 1 and 2, so 2.
        /// </summary>
        public int GetAvailableColSpan(SplashScreenViewControl aCtrl)
        {
            int ret = 1;
            for(int i = aCtrl.Left+1; i<size.Width; i++)
            {
                int n = 0;
                for(int p=aCtrl.Top; p<(aCtrl.Top+aCtrl.RowSpan); p++)
                {
                    SplashScreenViewControl ctrl = GetControlByPos(i,p);
                    if((ctrl != null) && (ctrl != aCtrl) ) { break; }
                    n++;
                }
                if (n < aCtrl.RowSpan) { break; }
                ret++;
            }
            return ret;
        }
        /// <summary>
        /// Same as GetAvailableColSpan, but grows downwards and checks the control's columns in
        /// each row.
        /// </summary>
        public int GetAvailableRowSpan(SplashScreenViewControl aCtrl)
        {
            int ret = 1;
            for (int i = aCtrl.Top + 1; i < size.Height; i++)
            {
                int n = 0;
                for (int p = aCtrl.Left; p < (aCtrl.Left + aCtrl.ColSpan); p++)
                {
                    SplashScreenViewControl ctrl = GetControlByPos(p, i);
                    if ((ctrl != null) && (ctrl != aCtrl)) { break; }
                    n++;
                }
                if (n < aCtrl.ColSpan) { break; }
                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Lists every top-left cell, row by row, where the control would fit at its current span,
        /// ignoring its own cells.
        /// </summary>
        public List<Point> GetAllAvailabelPositions(SplashScreenViewControl aCtrl)
        {
            List<Point> ret = new List<Point>();
            for (int r=0; r<size.Height; r++)
            {
                List<int> cols = GetAvailabelLeftPositions(aCtrl,r);
                for(int i=0; i<cols.Count; i++)
                {
                    int col = cols[i];

                    Point pos = new Point(col, r);
                    ret.Add(pos);
                }

            }
            return ret;
        }
        public List<int> GetAvailabelLeftPositions(SplashScreenViewControl aCtrl, int iRow)
        {
            List<int> ret = new List<int>();
            for(int iCol=0; iCol < size.Width; iCol++)
            {
                if (Fits(aCtrl, iCol, iRow)) { ret.Add(iCol); }
            }
            return ret;
        }
        /// <summary>
        /// Cells covered by aCtrl itself do not block, so its current position always qualifies.
        /// </summary>
        private bool Fits(SplashScreenViewControl aCtrl, int iCol, int iRow)
        {
            bool ret = true;

            // Rejects spans that cross the edge: ColSpan 3 at column 4 with width 6 reaches 7,
            // which is more than 6.
            if (((iCol + aCtrl.ColSpan) > size.Width) || ((iRow + aCtrl.RowSpan) > size.Height)) { ret = false; }
            else
            {
                for (int col = iCol; col < (iCol + aCtrl.ColSpan); col++)
                {
                    for (int row = iRow; row < (iRow + aCtrl.RowSpan); row++)
                    {
                        SplashScreenViewControl ctrl = GetControlByPos(col, row);
                        if ((ctrl != null) && (ctrl != aCtrl))
                        {
                            ret = false;
                            break;
                        }
                    }
                    if (!ret) { break; }
                }

            }

            return ret;
        }
        public bool HasFreeCells()
        {
            return !IsCellVoid(GetFirstAvailableCell());
        }

        /// <summary>
        /// Smallest grid that holds the far edge of every control, never below 1x1.
        /// </summary>
        public Size GetMinSize()
        {
            Size ret = new Size(1, 1);
            for(int iCtrl=0; iCtrl < controls.Count; iCtrl++)
            {
                SplashScreenViewControl ctrl = controls[iCtrl];

                ret.Width = Math.Max(ret.Width, ctrl.Left + ctrl.ColSpan);
                ret.Height = Math.Max(ret.Height, ctrl.Top + ctrl.RowSpan);
            }
            return ret;
        }
        /// <summary>
        /// Rebuilds the table's child list in reading order and renames the definitions vc_0, vc_1
        /// and so on, in sorted order.
        /// </summary>
        public void AddControlDefs()
        {
            table.Controls.Clear();

            Comparison<SplashScreenViewControl> c = new Comparison<SplashScreenViewControl>(CompareControls);
            // List.Sort is not stable, so controls sharing the same Top and Left may come out in
            // any order.
            controls.Sort(c);
            for (int iCtrl = 0; iCtrl < controls.Count; iCtrl++)
            {
                string sNum = iCtrl.ToString(CultureInfo.InvariantCulture);
                                                      
                SplashScreenViewControl ctrl  = controls[iCtrl];

                ctrl.Def.Name = "vc_" + sNum;
                table.Controls.Add(ctrl.Def);
            }
        }
        /// <summary>
        /// Orders by Top first, then by Left.
        /// </summary>
        private int CompareControls(SplashScreenViewControl c1, SplashScreenViewControl c2)
        {
            int ret = 0;
            if(c1.Top != c2.Top) { ret = c1.Top.CompareTo(c2.Top); }
            else { ret = c1.Left.CompareTo(c2.Left); }

            return ret;
        }

        /// <summary>
        /// Moves the control out of the live list, so it no longer blocks cells, and keeps it in
        /// the deleted list.
        /// </summary>
        internal void DeleteControl(SplashScreenViewControl aCtrl)
        {
            controls.Remove(aCtrl);
            deletedControls.Add(aCtrl);
        }

    }
}
