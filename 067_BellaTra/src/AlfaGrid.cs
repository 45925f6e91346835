/*
 * A Windows Forms user control that shows an AlfaDataSet as a grid, with fixed columns on the left
 * (gridPanel1), a scrolling column area (gridPanel2), header panels above them and a left panel
 * for tree boxes or row numbers. Setting DataSet resets selection and cached state, builds column
 * info from the data set, and decides which panels are visible. DoResize then calls
 * CreateGridLayout, which lays the columns out with AlfaGridDataSetLayouter, sizes the headers and
 * resets the scroll bars; afterwards DoResize restores the scroll position. The selection flags
 * are linked through the GridSelMode and AllowSort setters. Dispose releases the GDI objects and
 * unsubscribes from a static resize event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Threading;

using QuanoLix;
using AlfaCore;

namespace BellaTra {
	/// <summary>
	/// Использует вывод нескольких фиксированных левых столбцов.
	/// </summary>
	public partial class AlfaGrid : System.Windows.Forms.UserControl {
		public const int ALFAGRID_CLOSEEDITOR = 1124;		//WM_USER + 100 ALFAGRID_CLOSEEDITOR
        
		#region Events

		public event MasterClickEventHandler OnMasterMouseClick;
		public event MasterDblClickEventHandler OnMasterMouseDblClick;

		public event MouseEventHandler OnMouseRightClick;


        public event DataSetSelectEventHandler OnSelectRow;
		public event DataSetSelectEventHandler OnSelectCell;
		public event ToggleDataSetRowEventHandler OnToggleDataSetRow;
		public event DataSetNavigateToUrlEventHandler OnDataSetNavigateToUrl;
		public event DataSetNavigateToObjectEventHandler OnDataSetNavigateToObject;
		public event DataSetStartDragEventHandler OnStartDrag;
		public event DataSetHotSpotEventHandler OnClickHotSpot;
		public event DataColSelectEventHandler OnDataColSelect;
		public event CellchangedEventHandler OnCellChanged;
		public event SetDataSetTreeLevelEventHandler OnSetDataSetTreeLevel;
		public event ActionKeyDownEventHandler OnActionKeyDown;
		public event OnButtonClickHandler OnRowButtonClick;
		
		#endregion

		/// <summary>
		/// buttonSpace and buttonSize feed GetButtonsColumnWidth, which sizes the row-button column
		/// in pixels.
		/// </summary>
		protected const int buttonSpace = 4;
		protected const int buttonSize = 22;
		#region fields

		private int defRowHeight = 18;
		private int defColWidth = 100;
		private bool bInit = true;			// Инициализация Guid и стилей строк начального состава (без бегунка)

		private Hashtable rowHeightTable = new Hashtable();

		private RowOverInfo rowOverInfo = new RowOverInfo();
		protected AlfaDataSetColInfoArray endColumns = new AlfaDataSetColInfoArray();

		private bool bAllowDrag;

		private int treeBoxOffset = 2;
		private Size treeBoxSize = new Size(12, 12);

		private int maxHotSpots = 100000;			// Максимальное число гиперссылок

		private int xScroll;						// Горизонтальная прокрутка
		protected int yScroll;						// Вертикальная прокрутка

		private int resizeWidth = 1;				// Ширина перетаскивания

		private Pen gridPen;
		private Pen resizePen;
		private SolidBrush textBrush;
		private SolidBrush selectonBgBrush;

		protected AlfaDataSet ds;
		protected StringFormat stringFormat;
		private bool bShowTree;
		private Font treeFont;

		private GridHotSpot[] cellHotSpots;				// Ячейки с гиперссылками
		private GridHotSpot[] hrCellHotSpots;
		private GridHotSpot[] colHeaderHotSpots;

		private bool bMultiSelect = true;
		/// <summary>
		/// (-1, -1) marks that no cell has focus; DataSet resets it to this value.
		/// </summary>
		protected Point focusCell = new Point(-1, -1);

		private bool bAllowSort = true;
		
		protected GridHit curHit;

		private int bottomRow;
		/// <summary>
		/// -1 is the value held until a caller sets a limit; this code only stores it.
		/// </summary>
		private int maxRowsShow = -1;								// Для сохранения пропорций строн

		private GridSelectionMode gridSelMode = GridSelectionMode.Horizontal;
		private DataSetGridStyle gridStyle = DataSetGridStyle.Full;
		/// <summary>
		/// Counter shared across InitRowHeightTable calls, so RowIDs handed out keep increasing for
		/// the life of the control.
		/// </summary>
		private int rowId;										// Оригинальный ID строки в базе

		private bool bAllowResize = true;							// Размер растягивается до конца

		private bool bAllowCellSelection = false;
		private bool bAllowHeaderSelection = false;
		
		private bool bAllowReoder = false;

		protected Rectangle dragBox = Rectangle.Empty;				// Размеры перетаскиваемого объекта
        protected int dragRow = -1;
		
		private ToolTip toolTip;									// Подсказка по контексту

		private bool isColumnSelected = false;
		protected int edtTextMaxSize = 10240000;					// Максмальный размер редактируемой колонки (MSSQL-text)
		protected int edtStringMaxSize = 32000;						// Максмальный размер редактируемой колонки (MSSQL - nvarchar(max))
		protected int charWidth = 6;								// Средняя ширина буквы

        protected AlfaObjectArray clipboard = new AlfaObjectArray();// Буфер обмена
		
		private Panel SelectedPanel;
		
		private bool bCreateLayout = false;							// Отображать ошибки при верстке
		/// <summary>
		/// -1 means no row is selected; DoResize restores the scroll position instead of scrolling
		/// to a row when it is -1.
		/// </summary>
		protected int lastSelectedRow = -1;
		protected int selectionBaseRow = -1;
		
		protected Rectangle clientRect = new Rectangle(0, 0, 0, 0);
		
		protected GridCalendar inplaceCalendar;						// Все возможные инпут-контролы столбцов
		protected GridEdit inplaceEdit;
		protected GridComboBox inplaceCombobox;
		protected GridButton inplaceButton;
        protected GridColorControl inplaceColorControl;
        protected GridSearchControl objectSelector;
        protected Control focusControl;
		
		protected AlfaContextMenu currentContextMenu;				// Контекстное меню
		
		private Image errorHintBmp;
		
		private Image plusBmp;
		private Image minusBmp;
			
		private int headerRowsHeight;
		private int buttonsColWidth;
		#endregion

		#region windws FORM designer fields

		private System.ComponentModel.IContainer components;
		private AlfaDoubleBufferedPanel gridPanel;
		private AlfaDoubleBufferedPanel gridPanel1;
		private AlfaDoubleBufferedPanel gridPanel2;

		private AlfaDoubleBufferedPanel headerPanel1;
		private AlfaDoubleBufferedPanel headerPanel2;
		private AlfaDoubleBufferedPanel dataPanel1;
		private AlfaDoubleBufferedPanel dataPanel2;

		private AlfaDoubleBufferedPanel mainPanel;

		private AlfaDoubleBufferedPanel vScrollBottomPanel;
		private AlfaDoubleBufferedPanel vScrollPanel;

		private System.Windows.Forms.VScrollBar vScrollBar;
		private System.Windows.Forms.HScrollBar hScrollBar;

		private AlfaDoubleBufferedPanel leftPanel;
		private AlfaDoubleBufferedPanel countPanel;
		private System.Windows.Forms.Label countLabel;
		
		private AlfaDoubleBufferedPanel adminPanel;
		private AlfaDoubleBufferedPanel adminDataPanel;
		private AlfaDoubleBufferedPanel adminHeaderPanel;
		
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ImageList sortImageList;
		
		private System.Windows.Forms.ImageList headerImages;

        #endregion

        public AlfaGrid() {
			// A clone is taken because InitGDIObjects changes alignment and trimming, and those
			// changes must not touch the shared static GenericTypographic instance; it must exist
			// before InitGDIObjects runs.
			stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();

			//  This call is required by the Windows Form Designer.
			InitializeComponent();
			
			InitGDIObjects();
			InitPanels();
			InitInplaceControls();
			
            QueryContinueDrag += OnQueryContinueDrag;

			DoubleBuffered = true;
			AllowDrop = false;
			
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.Selectable, true);

			gridStyle = AlfaGuiScheme.CurrentScheme.DSGridStyle;
			
            // Static event: the control stays referenced by AlfaResizeableForm until Dispose
            // removes this handler.
            AlfaResizeableForm.ResizeRequired += OnResizeRequired;

			// ReadImageFromResource already logs and returns null on failure, so after this block
			// any of the three bitmaps may be null.
			try {
				errorHintBmp = ReadImageFromResource("BellaTra.Resources.DataSetError.gif");
				plusBmp = ReadImageFromResource("BellaTra.Resources.plus.png");
				minusBmp = ReadImageFromResource("BellaTra.Resources.minus.png");
				
			} catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
            }
		}

        protected override void Dispose(bool disposing) {
			if (disposing) {
				// Without this unsubscription the static event would keep the disposed control
				// alive and keep calling DoResize on it.
				AlfaResizeableForm.ResizeRequired -= OnResizeRequired;
				
				if (components != null) {
					components.Dispose();
				}
				
				if (imageList != null) {
					imageList.Dispose();
				}

                
				// Each field is set to null after disposal so a second Dispose call skips objects
				// that are already released.
				if (gridPen != null) {
					gridPen.Dispose();
					gridPen = null;
				}
				
                if (resizePen != null) {
					resizePen.Dispose();
					resizePen = null;
				}
				
                if (textBrush != null) {
					textBrush.Dispose();
					textBrush = null;
				}

				if (treeFont != null) {
					treeFont.Dispose();
					treeFont = null;
				}
				
				if (selectonBgBrush != null) {
					selectonBgBrush.Dispose();
					selectonBgBrush = null;
				}
				
				if (toolTip != null) {
					toolTip.RemoveAll();
					toolTip.Dispose();
					toolTip = null;
				}
			
				if (errorHintBmp != null) {
					errorHintBmp.Dispose();
					errorHintBmp = null;
				}
			
				if (plusBmp != null) {
					plusBmp.Dispose();
					plusBmp = null;
				}
			
				if (minusBmp != null) {
					minusBmp.Dispose();
					minusBmp = null;
				}
        
				if (stringFormat != null) {
					stringFormat.Dispose();
					stringFormat = null;
				}
        
			}
			
			base.Dispose(disposing);
		}

		protected void OnResizeRequired(object sender, EventArgs eventargs) {
			if (bAllowResize) {
				DoResize();
			}
		}

		protected override void WndProc(ref Message m) {
			switch (m.Msg) {
				// For this message the result is set to 1 and base processing is skipped.
				case 0x0087:
					m.Result = (IntPtr)Int32.Parse("1");
					return;
					
				case ALFAGRID_CLOSEEDITOR:
					// Both message parameters are passed straight on as the two EndEdit arguments,
					// and the message is not passed to the base class.
					EndEdit(m.WParam.ToInt32(), m.LParam.ToInt32());
					return;
			}
			
			base.WndProc(ref m);
		}
		
		public void DoResize() {
			// Scroll offsets are saved first because CreateGridLayout reaches InitVerScroll, which
			// resets yScroll and the vertical bar to 0.
			int nYScroll = yScroll;
			int nXScroll = xScroll;
			
			CreateGridLayout();
			if (lastSelectedRow != -1) {
				ScrollRowInView(lastSelectedRow);
			} else {
				SetScroll(nXScroll, nYScroll);
			}
			
			
			InitHotSpots();
			// The focus moves to column 0 of the row given by yScroll as it stands after the
			// restore, and only when there are both rows and columns.
			if (!AlfaDataSet.IsNullOrEmpty(ds) && endColumns.Count != 0) {
				focusCell = new Point(0, yScroll);
			}
			Invalidate(true);
		}
		
		private Bitmap ReadImageFromResource(string aFullResourceName) {
			Assembly assembly = typeof(AlfaGrid).Assembly;
			string[] resourceNames = assembly.GetManifestResourceNames();
			Stream resourceStream = null;
			try {
				for (int i = 0; i < resourceNames.Length; i++) {
					string resName = resourceNames[i];
					// The name must match exactly; on no match the loop ends and null is returned.
					if (resName == aFullResourceName) {
						resourceStream = assembly.GetManifestResourceStream(resName);
						Image image = Image.FromStream(resourceStream);
						// Copying into a new Bitmap lets the resource stream be closed in finally,
						// since a GDI+ image built by FromStream needs its stream while it is
						// alive. White pixels become transparent.
						Bitmap bmp = new Bitmap(image);
						bmp.MakeTransparent(Color.White);
						image.Dispose();
						return bmp;
					}
				}
				return null;
			} catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
				return null;
			} finally {
				if (resourceStream != null) {
					resourceStream.Close();
				}
			}        
		}

		public bool AllowResize {
			get { return bAllowResize; }
			set { bAllowResize = value; }
		}
		
		public bool Init {
			get { return bInit; }
			set { bInit = value; }
		}

		public int DefRowHeight {
			get { return defRowHeight; }
			set { defRowHeight = value; }
		}

		public int DefColWidth {
			get { return defColWidth; }
			set { defColWidth = value; }
		}

		public int LastSelectedRow {
			get { return lastSelectedRow; }
			set { lastSelectedRow = value; }
		}

		/// <summary>
		/// Both counts fall back to 0 when no data set (or, for FixedColCount, no Info) is
		/// attached.
		/// </summary>
		public int RowCount {
			get {
				if (ds == null) {
					return 0;
				}
				return ds.Count;
			}
		}
		
		public int FixedColCount {
			get {
				if (ds == null) {
					return 0;
				}
				if (ds.Info == null) {
					return 0;
				}
				return ds.Info.FixedColCount;
			}
		}
		
		public int ColCount {
			get { return endColumns.Count; }
		}

		public Point FocusCell {
			get { return focusCell; }
		}

		public bool MutiSelect {
			get { return bMultiSelect; }
			set { bMultiSelect = value; }
		}
		
		public bool AllowCellSelection {
			get { return bAllowCellSelection; }
			set { bAllowCellSelection = value; }
		}

		public bool AllowHeaderSelection {
			get { return bAllowHeaderSelection; }
			set { bAllowHeaderSelection = value; }
		}
		
		public DataSetGridStyle GridStyle {
			get { return gridStyle; }
			set { gridStyle = value; }
		}
		
		public bool AllowDrag {
			get { return bAllowDrag; }
			set { bAllowDrag = value; }
		}

		public bool AllowReoder {
			get { return bAllowReoder; }
			set {
				// Enabling also turns on drag and drop, but false does not turn them off again.
				bAllowReoder = value;
				if (value) {
					SetAllowDrop(true);
					AllowDrag = true;
				}
			}
		}

		public bool IsColumnSelected {
			get { return isColumnSelected; }
		}

		public bool AllowSort {
			get { return bAllowSort; }
			set {
				// Trace for true: GridSelMode = Horizontal runs that setter, which calls AllowSort
				// = false and stores false; only then is bAllowSort set to true, so the assignment
				// after the call is what makes true stick.
				if (value) {
					GridSelMode = GridSelectionMode.Horizontal;
				}
				bAllowSort = value;
			}
		}

		public int MaxRowsShow {
			get { return maxRowsShow; }
			set { maxRowsShow = value; }
		}

		public GridSelectionMode GridSelMode {
			get { return gridSelMode; }
			set {
				gridSelMode = value;
				// None and Vertical give single-select cell and header selection; Horizontal gives
				// multi-row selection with cell and header selection off. All three turn sorting
				// and reordering off.
				switch (value) {
                    case GridSelectionMode.None: {
							AllowCellSelection = true;
							AllowSort = false;
							AllowReoder = false;
							AllowHeaderSelection = true;
							MutiSelect = false;
							break;
						}
                    case GridSelectionMode.Vertical:
						{
							AllowCellSelection = true;
							AllowSort = false;
							AllowReoder = false;
							AllowHeaderSelection = true;
							MutiSelect = false;
							break;
						}
					case GridSelectionMode.Horizontal:
						{
							AllowCellSelection = false;
							AllowSort = false;
							AllowReoder = false;
							AllowHeaderSelection = false;
							MutiSelect = true;
							break;
						}
				}
			}
		}

		/// <summary>
		/// Write-only alias that stores into the same field as MaxRowsShow.
		/// </summary>
		public int MaxRowsToShow {
			set { maxRowsShow = value; }
		}

		public void RefreshLayout() {
			InitHotSpots();
		}

		#region GRID SCROLL

		public int VertScrollPos {
			get {
				return vScrollBar.Value;
			}
		}
		
		public int HorzScrollPos {
			get {
				return hScrollBar.Value;
			}
		}
		
		public void SetScroll(int xScroll, int yScroll) {
			// A value is applied only when the bar is visible and the value lies within
			// Minimum..Maximum; anything else is ignored. The scroll handlers are then called
			// directly with ThumbPosition so the grid follows the bar.
			if (hScrollBar.Visible && xScroll >= hScrollBar.Minimum && xScroll <= hScrollBar.Maximum) {
				hScrollBar.Value = xScroll;
				OnScrollHor(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, xScroll));
			}
			
			if (vScrollBar.Visible && yScroll >= vScrollBar.Minimum && yScroll <= vScrollBar.Maximum) {
				vScrollBar.Value = yScroll;
				OnScrollVer(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, yScroll));
			}
		}

		#endregion

		public AlfaDataSet DataSet {
			get { return ds; }
			set {
				// Selection anchors, focus, clipboard, tooltips and per-row and column caches all
				// belong to the old data set, so they are cleared before the new one is stored.
				lastSelectedRow = -1;
				selectionBaseRow = -1;
                
				SuspendLayout();
				try {
				
				clipboard.Clear();
				
				bMultiSelect = true;
				// The fields are written directly instead of through the properties, so the
				// GridSelMode side effects are not triggered here.
				if (GridSelMode == GridSelectionMode.Horizontal) {
					bAllowCellSelection = false;
					bAllowHeaderSelection = false;
				} else {
					bAllowCellSelection = true;
					bAllowHeaderSelection = true;
					bMultiSelect = false;
				}
				
				focusCell = new Point(-1, -1);
			
				bottomRow = 0;
				curHit = null;

				endColumns = new AlfaDataSetColInfoArray();
				rowHeightTable = new Hashtable();
				
				if (toolTip != null) {
					toolTip.RemoveAll();
				}
				
				ds = value;

				bool bVisible = true;
				if (value == null) {
					bVisible = false;
				}

				leftPanel.Visible = bVisible;
				mainPanel.Visible = bVisible;
				
				// This return, and the one for zero columns, still run the finally block, so
				// layout is resumed and the control made visible.
				if (value == null) {
					// пустой датасет - пропускаем формирование грида
					return;
				}
				
				bCreateLayout = !ds.LayoutPerformed();
				
				if (ds.Info != null) {
					defRowHeight = ds.Info.RowHeight;
					// Settings from Info override selection and reordering only in Horizontal
					// mode; other modes keep the cell-selection defaults set above.
					if (GridSelMode == GridSelectionMode.Horizontal) {
						bAllowCellSelection = ds.Info.AllowCellSelection;
						bAllowHeaderSelection = ds.Info.AllowHeaderSelection;
						bAllowReoder = ds.Info.AllowReorder;
						if (bAllowReoder) {
							bAllowDrag = true;
							SetAllowDrop(true);
						}
					}
				} 
				
				CreateColumnsInfo();
				int iColCount = ColCount;
				if (iColCount == 0) {
					leftPanel.Visible = false;
					mainPanel.Visible = false;
					return;
				}
				
				InitRowHeightTable();
				InitLeftPanel();
																		
				// When every column is fixed, the scrolling area is hidden; when none are fixed,
				// the fixed area is hidden.
				if (iColCount == FixedColCount) {
					gridPanel2.Visible = false;
				} else {
					gridPanel2.Visible = true;
				}
				
				if (FixedColCount == 0) {
					gridPanel1.Visible = false;
				} else {
					gridPanel1.Visible = true;
				}

				countLabel.Text = ds.Count.ToString();
				
				}
				finally {
					ResumeLayout(true);
					Visible = true;
				} 
			}
		}

		public void CreateGridLayout() {
			if (ds != null) {
				CalculateColumnsHeader();
			}
			
			InitScrolls();

			// The fixed panel width is the sum of the first FixedColCount column widths, e.g. 100
			// + 80 = 180 pixels for two fixed columns.
			int iWidth = 0;
			for (int i = 0; i < FixedColCount; i++)
				iWidth += endColumns[i].Rectangle.Width;
			gridPanel1.Width = iWidth;

			InitHotSpots();
			UpdateInplaceControlPosition();
		}

		public void SetDataSet(AlfaDataSet ds) {
			Init = true;			// Первичная инициализация Guid'ов и шаблонов
			DataSet = ds;			// соблюдать последовательность 1-2!!
			Init = false;			// 1

			lastSelectedRow = -1;
		}

		public void SetAllowDrop(bool bAllowDrop) {
			// OLE drag and drop needs a single-threaded apartment, so on any other thread the
			// request is turned into false rather than enabled.
			if (bAllowDrop && (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)) {
				bAllowDrop = false;
			}
			
			AllowDrop = bAllowDrop;
		}

		#region INTERNAL METHODS

		/// <summary>
		/// Высчитывает ширину и высоту для ячеек столбца
		/// </summary>
		private void CalculateColumnsHeader() {
			// This runs before the Info check, so header row heights are refreshed even when no
			// column info exists.
			headerRowsHeight = GetHeaderRowsHeight();
			
			if (ds.Info == null) return;
			
			buttonsColWidth = GetButtonsColumnWidth();
			ds.ClearLayout();
			
			Graphics g = CreateGraphics();

			try {
				// Layout width is what remains of mainPanel after the vertical scroll bar and the
				// row-button column.
				int iMainPanelWidth = mainPanel.Width - vScrollBar.Width - buttonsColWidth;
				AlfaGridDataSetLayouter layouter = new AlfaGridDataSetLayouter(ds);
				layouter.CreateLayout(g, this.Font, this.Font, iMainPanelWidth, false);                            
			} finally {
				g.Dispose();
			}
			
			int headerTotalHeight = GetHeaderTotalHeight();
			headerPanel1.Height = headerTotalHeight; 
			headerPanel2.Height = headerTotalHeight;
			adminHeaderPanel.Height = headerTotalHeight;
		}
		
		private int GetButtonsColumnWidth() {
			if  (ds != null && ds.Info != null && ds.Info.RowButtons.Count > 0) {
                // n buttons need n widths plus n + 1 gaps plus one more gap; for 2 buttons that is
                // 2*22 + 3*4 + 4 = 60 pixels.
                return (ds.Info.RowButtons.Count * buttonSize) + ((ds.Info.RowButtons.Count + 1)*buttonSpace) + buttonSpace;
			} else {
				return 0;
			}
		}
		
		private void InitPanels() {
			BackColor = AlfaGuiScheme.CurrentScheme.DSBackColor1;
			countPanel.BackColor = AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1;
		}
		
		private void InitGDIObjects() {
			gridPen = new Pen(AlfaGuiScheme.CurrentScheme.DSGridColor);
            resizePen= new Pen(Color.Black);
			this.Font = AlfaGuiScheme.CurrentScheme.DSFont.CreateFont(GraphicsUnit.Pixel);
			treeFont = new Font("MS Sans Serif", 6f);

			textBrush = new SolidBrush(Color.Black);
			selectonBgBrush = new SolidBrush(Color.Yellow);
			
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Near;
			stringFormat.Trimming = StringTrimming.Character;
			
			// Average character width is taken as half the font height, e.g. 8 pixels for a
			// 16-pixel font.
			charWidth = (int)(Font.GetHeight() * 0.5f);
			toolTip = new ToolTip();
		}
		
		private void InitInplaceControls() {
		}
		
		protected Panel GetDataPanel() {
			// When all columns are fixed, gridPanel2 is hidden, so data lives in the fixed area's
			// panel.
			if (FixedColCount == ColCount) {
				return dataPanel1;
			} else {
				return dataPanel2;
			}
		}
		
		private void InitLeftPanel() {
			int width = GetAdminPanelWidth();
			if (width == 0) {
				leftPanel.Visible = false;
				return;
			}
			
			leftPanel.Width = width;
			adminPanel.Visible = true;
			countLabel.Width = width;
		}
		
		/// <summary>
		/// Инициализирует таблицу с размерами строк в столбце (показывать ли ошибку вычислений в ячейке)
		/// </summary>
		protected void InitRowHeightTable() {
			// Only rows whose Height differs from 1 are stored, keyed by row index with the Height
			// as value; rows missing from the table keep the default.
			rowHeightTable = new Hashtable();
			
			if (ds == null) return;
			
			for (int i = 0; i < ds.Count; i++)	{
				
				// Выдаем уникальный Id для каждой строки
				
				if (ds[i].Height != 1) {
					rowHeightTable.Add(i, ds[i].Height);
					if (ds[i].RowID == -1) {
						ds[i].RowID = rowId++;
					}
				}
			}
		}
		
		private int GetAdminPanelWidth() {
			bShowTree = false;
			
			// Tree mode wins over row numbers: width is TreeLevel boxes of 12 pixels plus a
			// 2-pixel offset, e.g. level 3 gives 38.
			if (ds.Count > 0 && ds.IsTree && ds.Info != null) {
				bShowTree = true;
				return (ds.Info.TreeLevel * treeBoxSize.Width + treeBoxOffset);
			} else {
				if (ds.Info != null && ds.Info.ShowRowNumbers) {
					Graphics g = CreateGraphics();
					// An extra "0" is appended so the measured width is one digit wider than the
					// row count, e.g. 250 rows measures "2500".
					SizeF numberSize = TextRenderer.MeasureText(g, ds.Count.ToString() + "0", this.Font);
					g.Dispose();
					return (int) numberSize.Width;
				}
			}

			return 0;
		}
		
		private void SetColumnsHeight() {
		}
		
		private int GetHeaderTotalHeight() {
			if (ds == null  || ds.Info == null || ds.Info.Columns.Count == 0) {
				return 0;
			}
			
			// Header height follows the first column down through its first sub-column at each
			// level, then adds the header rows; e.g. 20 + 18 plus two header rows of height 1 at
			// 18 pixels gives 74.
			AlfaDataSetColInfo col = ds.Info.Columns[0];
			int height = col.Rectangle.Height;
			while (col.Columns.Count > 0) {
				height += col.Columns[0].Rectangle.Height;
				col = col.Columns[0];
			}
			
			for (int i = 0; i < ds.HeaderRows.Count; i++) {
				height += ds.HeaderRows[i].Height * defRowHeight;
			}
			
			return height;
		}
		
		private int GetHeaderRowsHeight() {
			if (ds == null  || ds.Info == null || ds.Info.Columns.Count == 0) {
				return 0;
			}
			
			int height = 0;
			for (int i = 0; i < ds.HeaderRows.Count; i++) {
				height += ds.HeaderRows[i].Height * defRowHeight;
			}
			
			return height;
		}
		
		private void CreateColumnsInfo() {
			if (ds == null) {
                return;
            }
			
			if (ds.Info == null) {
                ds.Info = new AlfaDataSetInfo();
            }
			
			// Existing column info only gets defaults filled in; otherwise one column per data
			// column is created at defColWidth. In both cases i % 2 alternates the two header
			// color schemes.
			if (ds.Info.Columns.Count > 0) {
				for (int i = 0; i < ds.Info.Columns.Count; i++) {
					SetColInfoDefaultAttributes(ds.Info.Columns[i], i % 2);
				}
			} else {
				for(int i = 0; i < ds.Columns.Count; i++) {
					AlfaDataSetColInfo colInfo = new AlfaDataSetColInfo(ds.Columns[i], i, defColWidth);
					colInfo.BgColor = AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1;
					colInfo.FgColor = AlfaGuiScheme.CurrentScheme.DSHeaderForeColor1;
					colInfo.TextFont = Font;
					colInfo.CaptionAlignment = QuanoLix.HorizontalAlignment.Center;
                    colInfo.Alignment = QuanoLix.HorizontalAlignment.Auto;
					colInfo.CaptionFont = Font;
					
					SetColInfoDefaultAttributes(colInfo, i % 2);
					ds.Info.Columns.Add(colInfo);
				}
			}
			
			// endColumns is what ColCount, the fixed-width sum and the scroll checks read, so it
			// must be rebuilt here after the columns change.
			endColumns = ds.Info.GetEndColumns();
		}
		
		private void SetColInfoDefaultAttributes(AlfaDataSetColInfo aColInfo, int aNum) {
			// Transparent is treated as unset, so any explicit color from the data set is kept.
			if (aColInfo.BgColor == Color.Transparent) {
				if (aNum == 0) {
					aColInfo.BgColor = AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1;
				} else {
					aColInfo.BgColor = AlfaGuiScheme.CurrentScheme.DSHeaderBackColor2;
				}
			}
			
			if (aColInfo.FgColor == Color.Transparent) {
				if (aNum == 0) {
					aColInfo.FgColor = AlfaGuiScheme.CurrentScheme.DSHeaderForeColor1;
				} else {
					aColInfo.FgColor = AlfaGuiScheme.CurrentScheme.DSHeaderForeColor2;
				}
			}
			
            if (aColInfo.CaptionFont == null) {
				aColInfo.CaptionFont = Font;
			}
			
			if (aColInfo.TextFont == null) {
				aColInfo.TextFont = Font;
			}
			
			if (aColInfo.Columns != null) {
				for(int i = 0; i < aColInfo.Columns.Count; i++) { 
					// The 0/1 alternation restarts at each nesting level, so sub-columns alternate
					// among themselves.
					SetColInfoDefaultAttributes(aColInfo.Columns[i], i % 2);
				}
			}
		}
		#endregion
	
		#region GRID SCROLLBARS

		private void InitScrolls() {
			InitVerScroll();
			InitHorScroll();
		}

		protected void InitVerScroll() {
			vScrollPanel.Visible = true;
			vScrollBar.Enabled = true;
			yScroll = 0;
			vScrollBar.Value = 0;
			vScrollBar.Maximum = 0;

			// With no rows or no columns the bar stays visible but disabled, with Maximum 0.
			if (RowCount == 0 || endColumns.Count == 0) {
				vScrollBar.Enabled = false;
				return;
			}
			
			Panel dataPanel = GetDataPanel();
			if (dataPanel.Height <= 0) {
				vScrollBar.Enabled = false;
				vScrollPanel.Visible = false;
				return;
			}
			
			int k = GetVirtualRowsCount(0, RowCount - 1) * defRowHeight;

			k = 0;

			// Row heights are summed from the last row upward until they exceed the panel height;
			// if all rows fit, the bar is disabled.
			for (int i = ds.Count - 1; i >= 0; i--) {
				k += GetRowHeight(i);
				bottomRow = i + 2;
				
				if (k > dataPanel.Height) {
					break;
				}
			}
			
			if (k <= dataPanel.Height) {
				vScrollBar.Enabled = false;
				return;
			}
			
			vScrollBar.Minimum = 0;
			// The scroll range is counted in rows, not pixels; LargeChange is the number of
			// default-height rows that fit, e.g. 200 / 18 gives 11.
			vScrollBar.Maximum = ds.Count;
			
			int largeRows = (int) Math.Floor((double) dataPanel.Height / defRowHeight);
			
			vScrollBar.LargeChange = largeRows;
		}
		
		#endregion

		#region Панель скролл-бра
		
		private void EnableHorScrollBar(bool bFlag) {
			// The bottom panel next to the horizontal bar is shown and hidden together with it.
			hScrollBar.Enabled = bFlag;
			hScrollBar.Visible = bFlag;
			vScrollBottomPanel.Visible = bFlag;
		}
	
		#endregion
	}
}
