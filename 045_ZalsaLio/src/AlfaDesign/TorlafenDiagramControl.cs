/*
 * Hosts a diagram editor inside a scrollable WinForms panel. The constructor wires the diagram,
 * its draw state, zoom state and print helper together and registers mouse, key, paint, resize and
 * focus handlers. Keyboard input either runs editing commands or scrolls the view. Focus changes
 * build or remove the shared menu bar, toolbar and toolbox through the design manager. The virtual
 * scroll size comes from the diagram's format size, converted by the draw state. A reference count
 * shares one screen Graphics between nested drawing calls.
 */
namespace AlfaDesign
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    using AlfaCore;
    using QuanoLix;
    using BellaTra;
    using PrideRen;

    using AlfaWin;

    public partial class AlfaDiagramControl : System.Windows.Forms.Panel, IPresentationPanel
    {
        /// <summary>
        /// Holds the menu strip built by CreateDiagramMainMenu; while it is null,
        /// CreateDiagramMenuEnvironment builds the menus even outside design mode.
        /// </summary>
        private System.Windows.Forms.MenuStrip mainMenu;

        protected AlfaDiagramRTE diagramRTE;
        /// <summary>
        /// Both start as the constructor's diagram. The View menu compares diagram with
        /// mainDiagram's Header and Footer. mainDiagram alone backs Modified, undo clearing,
        /// printing and disposal.
        /// </summary>
        protected AlfaDiagram diagram, mainDiagram;
        protected AlfaDiagramOptions options;
        /// <summary>
        /// The draw state is created in the constructor for this control and is the one place
        /// coordinate conversion, graphics and the action type are read from.
        /// </summary>
        protected AlfaDiagramDrawState state;
        protected AlfaDiagramZoomState zoomState;
        /// <summary>
        /// Default is true.
        /// </summary>
        protected bool shapeChanged = false;

        protected bool drawMarkers = true;

        protected AlfaDiagramManager dm;
        protected AlfaWin.AlfaDC dc = new AlfaWin.AlfaDC();

        protected AlfaPropertyGrid propertyGrid;

        // Selected clip info
        protected AlfaDiagramClipInfo clipInfo = null;

        // Header and footer info

        protected AlfaDiagramStateInfo headerInfo = null, footerInfo = null, currInfo = null;

        /// <summary>
        /// Holds the main diagram, its draw state, zoom state and scroll position; the constructor
        /// points currInfo at it.
        /// </summary>
        protected AlfaDiagramStateInfo mainInfo = new AlfaDiagramStateInfo();

        /// <summary>
        /// Print helper; SetVirtualSize uses it to get the paper layout size for title diagrams.
        /// </summary>
        protected AlfaDiagramPrint adp = null;

        protected AlfaDPoint logDownPoint = AlfaDPoint.Empty;
        protected AlfaDPoint logDownGridPoint = AlfaDPoint.Empty;
        protected AlfaDRect selectRect = AlfaDRect.Empty;
        protected System.Drawing.Point currScrollPosition = new System.Drawing.Point(0, 0);

        protected object selectedToolboxObject;

        /// <summary>
        /// Disposed in Dispose by casting each entry to Bitmap, so it should hold only bitmaps.
        /// </summary>
        private System.Collections.ArrayList toolboxImages = new ArrayList(10);
        protected System.Windows.Forms.ToolStripButton selectedToolboxButton;

        /// <summary>
        /// Diagram name captured at construction; ResetDiagramName writes it back.
        /// </summary>
        protected string orgName = "";
        private System.Windows.Forms.ImageList diagramToolbarImagelist;
        private System.ComponentModel.IContainer components;

        public AlfaDiagramControl(AlfaDiagram aDiagram, AlfaDiagramRTE aDiagramRTE)
        {
            // Must run first so the image list and component container exist before menus or
            // Dispose use them.
            this.InitializeComponent();

            this.diagramRTE = aDiagramRTE;

            this.options = this.diagramRTE.Options;
            this.propertyGrid = diagramRTE.DesignManager.PropertyGrid;

            // Design resources are initialised before the engine creates its diagram buttons.
            this.diagramRTE.InitDesignResources();
            aDiagram.Engine.CreateDiagramButtons();

            this.diagram = aDiagram;
            this.mainDiagram = aDiagram;
            this.dm = this.diagramRTE.DiagramManager;
            // The draw state gets its initial pixel units before it is attached to the diagram and
            // before the zoom state wraps it.
            this.state = new AlfaDiagramDrawState(this, this.options, dm.ModelSource.GuiScheme);
            this.state.DesignRenderType = aDiagram.DesignRenderType;
            this.state.SmoothingLength = aDiagram.Attributes.SmoothingLength;

            this.orgName = this.diagram.ItemName;
            this.state.SetInitialState(aDiagram.PixelUnits);

            this.diagram.State = this.state;
            this.zoomState = new AlfaDiagramZoomState(this.state);
            aDiagram.Engine.OnStartDesigner();

            this.mainInfo.Diagram = this.mainDiagram;
            this.mainInfo.State = this.state;
            this.mainInfo.ZoomState = this.zoomState;
            this.mainInfo.CurrScrollPosition = this.currScrollPosition;
            this.currInfo = this.mainInfo;

            // Built before SetVirtualSize, which calls adp.GetPaperLayoutSize for title diagrams.
            this.adp = new AlfaDiagramPrint(mainDiagram, diagramRTE.PrintDoc);

            this.SuspendLayout();

            this.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
            this.Paint += new System.Windows.Forms.PaintEventHandler(OnPaint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(OnMouseMove);
            this.Resize += new System.EventHandler(OnResize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(OnKeyUp);
            this.DoubleClick += new System.EventHandler(OnDoubleClick);
            this.LostFocus += new System.EventHandler(OnLostFocus);
            this.GotFocus += new System.EventHandler(OnGotFocus);

            this.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom |
                System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.BackColor = System.Drawing.Color.White;
            this.SetStyle(System.Windows.Forms.ControlStyles.UserMouse, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.Selectable, true);
            // With UserPaint, Opaque and AllPaintingInWmPaint the background is not erased, so
            // OnPaint has to paint the whole client area. OptimizedDoubleBuffer buffers that
            // painting off screen.
            this.SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            this.AutoScroll = true;

            // The Modified handler is hooked before the first virtual size calculation.
            this.AddDiagramHandlers();

            this.SetVirtualSize();

            // Only diagrams in layout mode get an active undo manager at construction.
            if (aDiagram.LayoutMode == true)
                aDiagram.UndoManager.Activate();

            this.ResumeLayout(false);

            // Registers a clipboard format named "AlfaDiagram" if it is not registered yet; the
            // returned format is discarded.
            System.Windows.Forms.DataFormats.GetFormat("AlfaDiagram");
        }

        /// <summary>
        /// Releases the toolbox bitmaps and the component container. It unhooks the Modified
        /// handler, clears the main diagram's undo managers and disposes the main diagram unless it
        /// is a system diagram.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                int i;

                for (i = 0; i < toolboxImages.Count; i++)
                    ((System.Drawing.Bitmap)toolboxImages[i]).Dispose();

                toolboxImages.Clear();

                if (components != null)
                    components.Dispose();

                this.RemoveDiagramHandlers();

                mainDiagram.ClearUndoManagers();
                if (mainDiagram.IsSystem == false)
                    mainDiagram.Dispose();
            }
            base.Dispose(disposing);
        }

        public void SaveRunTimeSettings()
        {
        }

        public void OnShow()
        {
        }

        /// <summary>
        /// Marks the other diagrams and this one dirty before rescanning. The wait cursor is
        /// restored in finally, so a failing rescan does not leave it showing.
        /// </summary>
        void IPresentationPanel.Rescan()
        {
            diagram.SetDirtyOtherDiagrams();
            diagram.Dirty = true;

            System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                diagram.Rescan();
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = oldCursor;
            }
        }

        public void AddDiagramHandlers()
        {
            diagram.ModifiedEvent += new AlfaDiagramOperationEventHandler(OnDiagramModified);
        }

        public void RemoveDiagramHandlers()
        {
            // Removing a freshly built delegate works because delegate equality compares target
            // and method.
            diagram.ModifiedEvent -= new AlfaDiagramOperationEventHandler(OnDiagramModified);
        }

        public bool Modified
        {
            get { return mainDiagram.Modified; }

            // The design manager is told about the change only when the control has a parent,
            // which is the object passed to DocumentChanged.
            set
            {
                mainDiagram.Modified = value;

                if (this.Parent != null)
                    diagramRTE.DesignManager.DocumentChanged(this.Parent);
            }
        }

        public bool ShowMode
        {
            get { return state.ShowMode; }
            set { state.ShowMode = value; }
        }

        public AlfaDiagram MainDiagram
        {
            get { return mainDiagram; }
        }

        /// <summary>
        /// With these defaults OnResize refits the diagram with the TrackFull index on every resize
        /// until ForceFitToWindow is cleared.
        /// </summary>
        private bool forceFitToWindow = true;
        private int forceFitIndex = AlfaDiagramZoomState.TrackFull;
        public bool ForceFitToWindow
        {
            get { return forceFitToWindow; }
            set { forceFitToWindow = value; }
        }

        public int ForceFitIndex
        {
            get { return forceFitIndex; }
            set { forceFitIndex = value; }
        }

        public void ResetDiagramName()
        {
            mainDiagram.Name = orgName;
        }

        protected override void AdjustFormScrollbars(bool bShow)
        {
            base.AdjustFormScrollbars(bShow);
        }

        public bool VerScrollVisible
        {
            get { return base.VScroll; }
        }

        public bool HorScrollVisible
        {
            get { return base.HScroll; }
        }

        public AlfaPropertyGrid PropertyGrid
        {
            get { return propertyGrid; }
        }


        public AlfaDiagramDrawState State
        {
            get { return state; }
        }

        /// <summary>
        /// Sets AutoScrollMinSize from the diagram format size minus a margin of twice the default
        /// window origin, one origin on each side. SCALE sizes and millimetre or inch sizes are
        /// reduced in logical units and then converted to device units; millimetre and inch sizes
        /// are first converted to millimetres. Any other unit is taken as device size, and only the
        /// margin is converted. Title diagrams use the paper layout size. For example, origin
        /// (20,10) gives a margin of 40x20; with a one-to-one conversion, a 1000x800 format becomes
        /// 960x780.
        /// </summary>
        void SetVirtualSize()
        {
            bool oldVS = base.VScroll;
            bool oldHS = base.HScroll;

            System.Drawing.Point org = state.DefWinOrigin;

            // Margin size
            AlfaDSize marg = new AlfaDSize(org.X * 2, org.Y * 2);

            AlfaDSize size = AlfaDSize.Empty;
            if (diagram.FormatSizeUnit == AlfaDiagramFormatSizeUnit.SCALE)
            {
                if (diagram is AlfaDiagramTitle)
                    size = adp.GetPaperLayoutSize();
                else
                    size = new AlfaDSize(diagram.FormatSize);
                size -= marg;
                size = state.ToDevDoubleSize(size);
            }
            else if (diagram.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Millimeter ||
                     diagram.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Inch)
            {
                if (diagram is AlfaDiagramTitle)
                    size = adp.GetPaperLayoutSize();
                else
                    size = new AlfaDSize(AlfaDiagram.ConvertToMillimeter(diagram.FormatSize, diagram.FormatSizeUnit));

                size -= marg;
                size = state.ToDevDoubleSize(size);
            }
            else
            {
                AlfaDSize margDev = state.ToDevDoubleSize(marg);

                size = new AlfaDSize(diagram.FormatSize);
                size -= margDev;
            }

            // Rounded up so the fractional device size never cuts off the last pixel row or
            // column.
            base.AutoScrollMinSize = AlfaDSize.Ceiling(size);

            // Rulers are refreshed only when the new minimum size shows or hides a scroll bar.
            if (oldVS != base.VScroll || oldHS != base.HScroll)
                UpdateRulers(AlfaDiagramRuler.Both);
        }

        /// <summary>
        /// Recomputes the virtual size, resets the current coordinate system origin to zero and
        /// scrolls to currPos converted to a device point.
        /// </summary>
        void UpdateScrollState(AlfaDPoint currPos)
        {
            SetVirtualSize();

            state.CurrCS.Origin = new AlfaDPoint(0, 0);
            System.Drawing.Point devPoint = state.ToDevPoint(currPos);

            base.AutoScrollPosition = devPoint;
        }
        /// <summary>
        /// The scroll position setter takes positive offsets while the getter returns negative
        /// ones, so currScrollPosition is kept in the negative form and negated here.
        /// </summary>
        void UpdateScrollState()
        {
            SetVirtualSize();
            state.CurrCS.Origin = new AlfaDPoint(currScrollPosition);
            base.AutoScrollPosition = new System.Drawing.Point(-currScrollPosition.X, -currScrollPosition.Y);
        }

        /// <summary>
        /// Only works when the parent is an AlfaDiagramControlPanel. For any other parent the cast
        /// throws, the exception is swallowed and nothing happens.
        /// </summary>
        void UpdateRulers(AlfaDiagramRuler direction)
        {
            if (this.Parent == null)
                return;

            try
            {
                AlfaDiagramControlPanel panel = (AlfaDiagramControlPanel)this.Parent;
                if (panel != null)
                    panel.UpdateRulers(direction);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same parent rule as UpdateRulers: the layout is forwarded only to an
        /// AlfaDiagramControlPanel parent, and any exception is swallowed.
        /// </summary>
        void UpdateDiagramLayout()
        {
            if (this.Parent == null)
                return;

            try
            {
                AlfaDiagramControlPanel panel = (AlfaDiagramControlPanel)this.Parent;
                if (panel != null)
                    panel.UpdateDiagramLayout();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Counts the outstanding GetControlGraphics calls, so nested drawing shares one Graphics
        /// object.
        /// </summary>
        protected int graphicsCounter = 0;
        /// <summary>
        /// The first call creates a Graphics for the control and installs it in the draw state;
        /// later calls only raise the count. Each call must be paired with ReleaseControlGraphics.
        /// </summary>
        protected AlfaGraphics GetControlGraphics()
        {
            if (graphicsCounter == 0)
            {
                AlfaGraphics tempG = new AlfaGraphics(this.CreateGraphics());
                state.SetGraphics(tempG);
            }
            graphicsCounter++;
            return state.Graphics;
        }
        protected void ReleaseControlGraphics()
        {
            // The count is clamped at zero, so an extra release cannot drive it negative. The
            // state's previous graphics is restored before the created Graphics is disposed.
            graphicsCounter--;
            if (graphicsCounter <= 0)
            {
                graphicsCounter = 0;
                AlfaGraphics g = state.Graphics;
                if (g.Graphics != null)
                {
                    this.state.RestoreGraphics();
                    g.Graphics.Dispose();
                }
            }
        }

        void OnResize(object sender, System.EventArgs e)
        {
            // Refitting runs before zoom tracking so tracking sees the fitted zoom; the rulers are
            // updated last for the new client size.
            if (forceFitToWindow == true)
                FitToWindow(forceFitIndex, false);

            if (zoomState.IsZoomTracked() == true)
                TrackWindowZooming(false, false);

            UpdateRulers(AlfaDiagramRuler.Both);
        }

        void OnGotFocus(object sender, System.EventArgs e)
        {
            // Focus drives the shared menus: gaining it builds the menus, toolbox and status, and
            // losing it removes them again.
            CreateDiagramMenuEnvironment();
        }

        void OnLostFocus(object sender, System.EventArgs e)
        {
            RemoveDiagramMenuEnvironment();
        }

        /// <summary>
        /// Modifier keys change the pending position action. Letter keys with Ctrl, plus Delete,
        /// Insert, F5 and the keypad plus and minus keys, run menu commands. Arrow, page, Home and
        /// End keys scroll.
        /// </summary>
        void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            System.Windows.Forms.Keys keys = e.KeyCode;

            switch (keys)
            {
                case System.Windows.Forms.Keys.ShiftKey:
                case System.Windows.Forms.Keys.Alt:
                    // Pressing this modifier while an enabled action is active switches to the
                    // Select position action.
                    if (state.ActionType != AlfaDiagramActionType.EnabledAction)
                        break;
                    SetEnabledAction(StandardDiagramPositionActions.Select);
                    break;

                case System.Windows.Forms.Keys.ControlKey:
                    // Ctrl on its own re-evaluates which action applies at the current mouse
                    // position, converted from screen to client to logical coordinates.
                    if ((e.Shift == true) || (e.Alt == true) || (state.ActionType != AlfaDiagramActionType.EnabledAction))
                        break;
                    System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
                    p = PointToClient(p);
                    AlfaDPoint logPoint = state.ToLogPoint(p);
                    CheckEnabledAction(logPoint);
                    break;

                case System.Windows.Forms.Keys.F5:
                    CmDiagramRescan(null, null);
                    break;

                case System.Windows.Forms.Keys.Delete:
                    // Shift+Delete cuts and plain Delete deletes; Shift+Insert pastes and
                    // Ctrl+Insert copies.
                    if (e.Shift == true)
                        CmCut(null, null);
                    else
                        CmDelete(null, null);
                    break;

                case System.Windows.Forms.Keys.Insert:
                    if (e.Shift == true)
                        CmPaste(null, null);
                    else if (e.Control == true)
                        CmCopy(null, null);
                    break;

                case System.Windows.Forms.Keys.A:
                    if (e.Control == true)
                        CmSelectAll(null, null);
                    break;

                case System.Windows.Forms.Keys.C:
                    if (e.Control == true)
                        CmCopy(null, null);
                    break;

                case System.Windows.Forms.Keys.G:
                    if (e.Control == true)
                        CmDeleteSelectedGraphics(null, null);
                    break;

                case System.Windows.Forms.Keys.V:
                    if (e.Control == true)
                        CmPaste(null, null);
                    break;

                case System.Windows.Forms.Keys.S:
                    if (e.Control == true)
                        CmDiagramSave(null, null);
                    break;

                case System.Windows.Forms.Keys.Z:
                    if (e.Control == true)
                        CmUndo(null, null);
                    break;

                case System.Windows.Forms.Keys.Y:
                    if (e.Control == true)
                        CmRedo(null, null);
                    break;

                case System.Windows.Forms.Keys.Add:
                    CmViewZoomAdd1(null, null);
                    break;

                case System.Windows.Forms.Keys.Subtract:
                    CmViewZoomSubtract1(null, null);
                    break;

                default:
                    {
                        if (IsScrollKey(e) == true)
                        {
                            // Both line steps are five device pixels; a page step is the client
                            // area size.
                            double step = 5;
                            double step2 = 5;

                            System.Drawing.Size lineStep = new System.Drawing.Size((int)step, (int)step2);
                            System.Drawing.Size pageStep = this.ClientRectangle.Size;
                            // np starts at the actual scroll offset, so an axis that a key does
                            // not move keeps its position. op is the stored position made positive
                            // and is the base for each step.
                            System.Drawing.Point np = new System.Drawing.Point(-base.AutoScrollPosition.X, -base.AutoScrollPosition.Y);
                            System.Drawing.Point op = new System.Drawing.Point(-this.currScrollPosition.X, -this.currScrollPosition.Y);

                            switch (e.KeyCode)
                            {
                                case System.Windows.Forms.Keys.Down:
                                    if (base.VScroll == true)
                                    {
                                        // A step past the virtual height jumps to the last full
                                        // page instead. For example, with op.Y 998, height 1000
                                        // and a client height of 300, 998+5 passes 1000, so np.Y
                                        // becomes 700.
                                        np.Y = ((op.Y + lineStep.Height) > base.AutoScrollMinSize.Height ?
                                            base.AutoScrollMinSize.Height - pageStep.Height : (op.Y + lineStep.Height));
                                    }
                                    break;

                                case System.Windows.Forms.Keys.Up:
                                    if (base.VScroll == true)
                                    {
                                        // Upward steps are clamped at zero. For example, op.Y of 3
                                        // with a step of 5 gives 0.
                                        np.Y = ((op.Y - lineStep.Height) < 0 ?
                                            0 : (op.Y - lineStep.Height));
                                    }
                                    break;

                                case System.Windows.Forms.Keys.Right:
                                    if (base.HScroll == true)
                                    {
                                        np.X = ((op.X + lineStep.Width) > base.AutoScrollMinSize.Width ?
                                            base.AutoScrollMinSize.Width - pageStep.Width : (op.X + lineStep.Width));
                                    }
                                    break;

                                case System.Windows.Forms.Keys.Left:
                                    if (base.HScroll == true)
                                    {
                                        np.X = ((op.X - lineStep.Width) < 0 ?
                                            0 : (op.X - lineStep.Width));
                                    }
                                    break;

                                case System.Windows.Forms.Keys.PageDown:
                                    if (base.VScroll == true)
                                    {
                                        np.Y = ((op.Y + pageStep.Height) > base.AutoScrollMinSize.Height ?
                                            base.AutoScrollMinSize.Height - pageStep.Height : (op.Y + pageStep.Height));
                                    }
                                    break;

                                case System.Windows.Forms.Keys.PageUp:
                                    if (base.VScroll == true)
                                    {
                                        np.Y = ((op.Y - pageStep.Height) < 0 ?
                                           0 : (op.Y - pageStep.Height));
                                    }
                                    break;

                                case System.Windows.Forms.Keys.End:
                                    // Ctrl+End goes to the bottom and plain End goes to the right
                                    // edge; with Ctrl held the horizontal branch is skipped, even
                                    // if there is no vertical scroll bar.
                                    if (e.Control == true)
                                    {
                                        if (base.VScroll == true)
                                            np.Y = base.AutoScrollMinSize.Height - pageStep.Height;
                                    }
                                    else if (base.HScroll == true)
                                        np.X = base.AutoScrollMinSize.Width - pageStep.Width;
                                    break;

                                case System.Windows.Forms.Keys.Home:
                                    if (e.Control == true)
                                    {
                                        if (base.VScroll == true)
                                            np.Y = 0;
                                    }
                                    else if (base.HScroll == true)
                                        np.X = 0;

                                    break;
                            }

                            // Applied even when no branch changed np, which re-sets the current
                            // position.
                            base.AutoScrollPosition = new System.Drawing.Point(np.X, np.Y);
                        }
                    }
                    break;
            }
        }

        void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            System.Windows.Forms.Keys keys = e.KeyCode;

            switch (keys)
            {
                case System.Windows.Forms.Keys.ControlKey:
                    // Releasing Ctrl without Shift re-evaluates the enabled action under the
                    // mouse, so the action chosen while Ctrl was held is replaced.
                    if ((e.Shift != true) && (state.ActionType == AlfaDiagramActionType.EnabledAction))
                    {
                        System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
                        p = PointToClient(p);
                        AlfaDPoint logPoint = state.ToLogPoint(p);
                        CheckEnabledAction(logPoint);
                    }
                    break;

                case System.Windows.Forms.Keys.ShiftKey:
                case System.Windows.Forms.Keys.Alt:

                    if (state.ActionType == AlfaDiagramActionType.EnabledAction)
                    {
                        System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
                        p = PointToClient(p);
                        AlfaDPoint logPoint = state.ToLogPoint(p);
                        CheckEnabledAction(logPoint);
                    }
                    break;
            }
        }

        /// <summary>
        /// Calling the base method raises the KeyDown event, which reaches the handler registered
        /// in the constructor; without it no keyboard command would run.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Claims every key as input, so arrow, Tab and other navigation keys reach KeyDown instead
        /// of moving focus.
        /// </summary>
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            return true;
        }

        protected bool IsScrollKey(System.Windows.Forms.KeyEventArgs e)
        {
            bool isScroll = false;
            System.Windows.Forms.Keys keys = e.KeyCode;
            switch (keys)
            {
                case System.Windows.Forms.Keys.Down:
                case System.Windows.Forms.Keys.Up:
                case System.Windows.Forms.Keys.Right:
                case System.Windows.Forms.Keys.Left:
                case System.Windows.Forms.Keys.PageDown:
                case System.Windows.Forms.Keys.PageUp:
                case System.Windows.Forms.Keys.End:
                case System.Windows.Forms.Keys.Home:
                    isScroll = true;
                    break;
            }
            return isScroll;
        }

        /// <summary>
        /// Builds the design toolbar from a template. Zoom buttons are included only outside design
        /// mode. Every template button gets the shared enabler and executor, then Zoom In, Zoom Out
        /// and Fit to Window buttons are appended. The parent form is recorded on each button so
        /// the design manager can later remove the toolbar by form.
        /// </summary>
        internal void CreateDiagramMainMenuToolBar()
        {
            object form = this.Parent;

            AlfaDesignMenuTemplate template = new AlfaDesignMenuTemplate();
            template.ButtonTypes = DesignButtonType.Save | DesignButtonType.EditButtons | DesignButtonType.Print | DesignButtonType.Preview | DesignButtonType.Diagram | DesignButtonType.View;
            if (mainDiagram.DesignMode == false)
                template.ButtonTypes |= DesignButtonType.Zoom;

            ToolStrip toolStrip = template.GetToolStrip();

            int i;
            AlfaDesignToolButton button;

            // Every template item is assumed to be a ZalsaLioToolButton; any other item type makes
            // this cast throw.
            for (i = 0; i < toolStrip.Items.Count; i++)
            {
                button = (AlfaDesignToolButton)toolStrip.Items[i];
                button.DesignWindow = form;
                button.Enabler +=
                    new DesignToolStripItemEnabler(StandardMenuItemEnabler);
                button.Click +=
                    new System.EventHandler(StandardMenuItemExecutor);
            }

            System.Windows.Forms.ImageList.ImageCollection imageList = this.diagramToolbarImagelist.Images;

            AlfaDesignToolButton parentItem = null;

            // zoomIn, zoomOut and fitToWindow index the designer image list, so that list must
            // contain those entries.
            parentItem = new AlfaDesignToolButton("ZoomIn", Tr.Translate("Zoom In"), imageList[zoomIn], form);
            parentItem.Click +=
                new System.EventHandler(CmViewZoomIn);
            toolStrip.Items.Add(parentItem);

            parentItem = new AlfaDesignToolButton("ZoomOut", Tr.Translate("Zoom Out"), imageList[zoomOut], form);
            parentItem.Click +=
                new System.EventHandler(CmViewZoomOut);
            toolStrip.Items.Add(parentItem);

            parentItem = new AlfaDesignToolButton("FitToWindow", Tr.Translate("Fit to Window"), imageList[fitToWindow], form);
            parentItem.Click +=
                new System.EventHandler(CmViewFitToWindow);
            toolStrip.Items.Add(parentItem);

            diagramRTE.DesignManager.AddToolBar1(toolStrip);
        }

        /// <summary>
        /// Builds the toolbar first, then a menu strip from the template. The File menu is replaced
        /// by a Diagram menu outside design mode, Copy as Graphics is added to Edit, and View,
        /// Format and Action menus are appended. The strip is stored in mainMenu before it is
        /// registered.
        /// </summary>
        protected void CreateDiagramMainMenu()
        {
            CreateDiagramMainMenuToolBar();

            object form = this.Parent;

            System.Windows.Forms.ImageList.ImageCollection imageList = this.diagramToolbarImagelist.Images;

            AlfaDesignMenuTemplate template = new AlfaDesignMenuTemplate();
            template.ButtonTypes = 
                DesignButtonType.Diagram | DesignButtonType.EditButtons |
                DesignButtonType.Print | DesignButtonType.Preview | DesignButtonType.Save | DesignButtonType.View |
                DesignButtonType.Zoom;

            MenuStrip menuStrip = template.GetMenuStrip();
            this.mainMenu = menuStrip;

            AlfaDesignMenuItem parentItem = null;

            // Each top-level item and each of its drop-down items must be an AlfaDesignMenuItem,
            // or the cast throws. Only drop-down items get the shared enabler and executor.
            for (int i = 0; i < menuStrip.Items.Count; i++)
            {
                parentItem = (AlfaDesignMenuItem)menuStrip.Items[i];
                parentItem.DesignWindow = form;

                for (int j = 0; j < parentItem.DropDownItems.Count; j++)
                {
                    AlfaDesignMenuItem subItem = (AlfaDesignMenuItem)parentItem.DropDownItems[j];
                    subItem.Enabler +=
                        new DesignToolStripItemEnabler(StandardMenuItemEnabler);
                    subItem.Click +=
                        new System.EventHandler(StandardMenuItemExecutor);
                }
            }

            int index = menuStrip.Items.IndexOfKey("fileMenuItem");
            if (index != -1)
            {
                AlfaDesignMenuItem oldItem = (AlfaDesignMenuItem)menuStrip.Items[index];
                // In design mode the File menu is simply dropped. Otherwise its Save, Print and
                // Preview items are moved into a new Diagram menu at the front, with added Save
                // As, Layout Mode and Print Setup entries.
                menuStrip.Items.RemoveAt(index);
                if (mainDiagram.DesignMode == false)
                {
                    parentItem = new AlfaDesignMenuItem("Diagram", Tr.Translate("Diagram"), form);
                    menuStrip.Items.Insert(0, parentItem);

                    index = oldItem.DropDownItems.IndexOfKey("saveMenuItem");
                    if (index != -1)
                        parentItem.DropDownItems.Add(oldItem.DropDownItems[index]);

                    // Save As
                    AlfaDesignMenuItem subItem = parentItem.CreateSubItem("SaveAs", Tr.Translate("Save As") + "...");
                    subItem.Click += new System.EventHandler(CmSaveAs);
                    subItem.Enabled = true;

                    parentItem.CreateSeparator();

                    // Layout Mode
                    subItem = parentItem.CreateSubItem("LayoutMode", Tr.Translate("Layout Mode"));
                    subItem.Click += new System.EventHandler(CmLayoutMode);
                    subItem.Enabler += new DesignToolStripItemEnabler(CeLayoutMode);

                    parentItem.CreateSeparator();

                    index = oldItem.DropDownItems.IndexOfKey("printMenuItem");
                    if (index != -1)
                        parentItem.DropDownItems.Add(oldItem.DropDownItems[index]);

                    index = oldItem.DropDownItems.IndexOfKey("previewMenuItem");
                    if (index != -1)
                        parentItem.DropDownItems.Add(oldItem.DropDownItems[index]);

                    // Print Setup
                    subItem = parentItem.CreateSubItem("PrintSetup", Tr.Translate("Print Setup") + "...");
                    subItem.Click += new System.EventHandler(CmPrintSetup);
                    subItem.Enabler += new DesignToolStripItemEnabler(CePrintSetup);
                }
            }

            index = menuStrip.Items.IndexOfKey("editMenuItem");
            if (index != -1)
            {
                parentItem = (AlfaDesignMenuItem)menuStrip.Items[index];
                parentItem.CreateSeparator();

                // Copy as Graphics
                AlfaDesignMenuItem subItem = parentItem.CreateSubItem("CopyAsGraphics", Tr.Translate("Copy as Graphics"));
                subItem.Click += new System.EventHandler(CmCopyAsGraphics);
                subItem.Enabler += new DesignToolStripItemEnabler(CeCopyAsGraphics);
            }

            parentItem = new AlfaDesignMenuItem("ViewDiagram", Tr.Translate("View"), form);
            menuStrip.Items.Add(parentItem);

            if (mainDiagram.DesignMode == false)
            {
                // Properties Window
                AlfaDesignMenuItem subItem = parentItem.CreateSubItem("PropertiesWindow", Tr.Translate("Properties Window"));
                subItem.Click += new System.EventHandler(CmViewPropertiesView);
                subItem.Enabler += new DesignToolStripItemEnabler(CeViewPropertiesView);

                // Header Detail
                string name = Tr.Translate("Header");
                // When the control already shows the header, the item is labelled Diagram instead;
                // the footer item below follows the same rule.
                if (diagram == mainDiagram.Header)
                    name = Tr.Translate("Diagram");
                subItem = parentItem.CreateSubItem("Header", name);
                subItem.Click += new System.EventHandler(CmViewHeader);
                subItem.Enabler += new DesignToolStripItemEnabler(CeViewHeader);

                // Footer Detail
                name = Tr.Translate("Footer");
                if (diagram == mainDiagram.Footer)
                    name = Tr.Translate("Diagram");
                subItem = parentItem.CreateSubItem("Footer", name);
                subItem.Click += new System.EventHandler(CmViewFooter);
                subItem.Enabler += new DesignToolStripItemEnabler(CeViewFooter);
                parentItem.CreateSeparator();
            }

            parentItem.CreateSubItem("ZoomIn", Tr.Translate("Zoom In"), imageList[zoomIn]).Click +=
                new System.EventHandler(CmViewZoomIn);
            parentItem.CreateSubItem("ZoomOut", Tr.Translate("Zoom Out"), imageList[zoomOut]).Click +=
                new System.EventHandler(CmViewZoomOut);
            parentItem.CreateSubItem("FitToWindow", Tr.Translate("Fit to Window"), imageList[fitToWindow]).Click +=
                new System.EventHandler(CmViewFitToWindow);
            parentItem.CreateSubItem("Zoom", Tr.Translate("Zoom") + "...").Click +=
                new System.EventHandler(CmViewZoom);

            // Format Menu
            parentItem = new AlfaDesignMenuItem("Format", Tr.Translate("Format"), form);
            menuStrip.Items.Add(parentItem);

            AlfaDesignMenuItem item = parentItem.CreateSubItem("Align", Tr.Translate("Align") + "...");
            item.Click += new System.EventHandler(CmFormatAlign);
            item.Enabler += new DesignToolStripItemEnabler(CeFormatAlign);

            item = parentItem.CreateSubItem("Size", Tr.Translate("Size") + "...");
            item.Click += new System.EventHandler(CmFormatSize);
            item.Enabler += new DesignToolStripItemEnabler(CeFormatSize);

            // Action Menu
            AlfaDesignMenuItem actionItem = new AlfaDesignMenuItem("Action", Tr.Translate("Action"), form);
            menuStrip.Items.Add(actionItem);

            AlfaDesignMenuItem item2 = actionItem.CreateSubItem("Rescan", Tr.Translate("Rescan"));
            item2.Click += new System.EventHandler(CmDiagramRescan);
            item2.Enabled = true;

            // The diagram receives the Action menu after Rescan is added, so anything it adds
            // appears after Rescan.
            diagram.OnActivated(actionItem);

            diagramRTE.DesignManager.AddMenu(menuStrip);
        }

        /// <summary>
        /// Removal is keyed by the parent form, so the parent must be the same one that was
        /// recorded when the menus were built.
        /// </summary>
        protected void RemoveDiagramMainMenu()
        {
            object form = this.Parent;
            diagramRTE.DesignManager.RemoveMenu(form);
            diagramRTE.DesignManager.RemoveToolBar1(form);
        }

        public void CreateDiagramMenuEnvironment()
        {
            // In design mode the menus and toolbox are rebuilt on every focus gain. Otherwise they
            // are built only once, while mainMenu is still null.
            if (mainDiagram.DesignMode == true || mainMenu == null)
            {
                CreateDiagramMainMenu();
                CreateToolboxItems();
            }

            ClearStatusBar();
            DisplayZoomSize();
            UpdatePropertyGrid();
        }

        public void RemoveDiagramMenuEnvironment()
        {
            object form = this.Parent;

            // Menus and toolbox are removed only in design mode, matching the rebuild-on-focus
            // rule above; outside design mode they stay registered.
            if (mainDiagram.DesignMode == true)
            {
                RemoveDiagramMainMenu();
                RemoveToolboxItems();
            }

            ClearStatusBar();
        }

        /// <summary>
        /// Only status fields 3 and 4 are cleared; DisplayZoomSize refills status after
        /// ClearStatusBar runs in CreateDiagramMenuEnvironment.
        /// </summary>
        protected void ClearStatusBar()
        {
            diagramRTE.DesignManager.SetStatusString3("");
            diagramRTE.DesignManager.SetStatusString4("");
        }
    }
}
