/*
 * Shows a set of page controls behind a hand-drawn tab strip. Every page is kept in Items, but
 * only the current page is placed inside workPanel, so being in workPanel is what marks a tab as
 * selected. Tab widths are measured during painting into itemWidths. Every add, remove or reorder
 * clears that list so the next paint measures again, and the paint, click and visibility routines
 * all repeat the same left-to-right layout arithmetic. Switching pages follows one order:
 * deactivate the outgoing IDesignWindow, replace workPanel's child, then activate the incoming
 * one, while tabIndex changes and TabIndexChanged and Selected are raised.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace BellaTra.SpecialControls;

public class AlfaTabsContainer : UserControl
{
    #region Public Methods

    /// <summary>
    /// Double buffering applies to this control's own surface; the tabs themselves are drawn in
    /// tabPanel's Paint handler.
    /// </summary>
    public AlfaTabsContainer()
    {
        InitializeComponent();
        DoubleBuffered = true;
    }

    #endregion Public Methods

    #region Public Properties

    /// <summary>
    /// Pages in tab order; a page's position here is the index used by itemWidths, the drop-down
    /// menu and the raised events. Call Rescan after changing this list from outside so widths and
    /// menu follow.
    /// </summary>
    public ArrayList Items
    {
        get { return items; }
    }

    /// <summary>
    /// Index of the current tab, -1 before any page is added or after Clear; it is set by the add,
    /// remove, find and visibility routines rather than read back from workPanel.
    /// </summary>
    public int Tab_Index
    {
        get { return tabIndex; }
    }

    #endregion Public Properties

    #region Private Fields

    /// <summary>
    /// Pixel width of each tab, parallel to Items; an empty list means the widths are stale, and
    /// OnPaintTabs refills it on its next run.
    /// </summary>
    private readonly AlfaIntArray itemWidths = [];
    /// <summary>
    /// Padding in pixels added to each caption width, and also the overlap by which the first and
    /// selected tabs reach left.
    /// </summary>
    private readonly int offset = 10;
    private int tabIndex = -1;
    private readonly ArrayList items = new ArrayList();

    #endregion Private Fields

    #region Private Methods

    /// <summary>
    /// Measures each caption in the control font, rounds up and adds offset; a caption measuring
    /// 47.3 px becomes 48 + 10 = 58. Measuring needs a Graphics, so only the paint handler calls
    /// this.
    /// </summary>
    private void CalculateItemWidth(Graphics gr)
    {
        itemWidths.Clear();
        for (var c = 0; c < Items.Count; c++)
        {
            var aCtrl = (Control)Items[c];
            var s = GetDocumentCaption(aCtrl);
            var sz = gr.MeasureString(s, Font);
            var itmSize = new Size((int)Math.Ceiling(sz.Width), (int)Math.Ceiling(sz.Height));
            itemWidths.Add(itmSize.Width + offset);
        }
    }

    #endregion Private Methods

    #region Public Methods

    /// <summary>
    /// Caption used for tab text, menu item names and name lookups; when captions repeat, lookups
    /// resolve to the first such page in Items.
    /// </summary>
    public string GetDocumentCaption(Control aCtrl)
    {
        if (aCtrl is IDesignWindow window) return window.GetDocumentCaption();

        return aCtrl.Name;
    }

    public void Rescan()
    {
        itemWidths.Clear();
        FillDocumentMenu();
        Refresh();
    }

    /// <summary>
    /// AllTabsClose is raised before teardown, so handlers still see the pages. Each IDesignWindow
    /// is deactivated and closed before it is disposed; then the list, widths and menu are emptied
    /// and tabIndex returns to -1.
    /// </summary>
    public void Clear()
    {
        AllTabsClose?.Invoke(this);
        workPanel.Controls.Clear();
        for (var c = 0; c < Items.Count; c++)
        {
            var aCtrl = (Control)Items[c];
            if (aCtrl is IDesignWindow)
            {
                ((IDesignWindow)aCtrl).Deactivate();
                ((IDesignWindow)aCtrl).Close();
            }

            aCtrl.Dispose();
        }

        Items.Clear();
        itemWidths.Clear();
        sbDocuments.DropDownItems.Clear();
        tabIndex = -1;
        TabIndexChanged?.Invoke(this, EventArgs.Empty);

        Refresh();
    }

    /// <summary>
    /// workPanel holds at most the one displayed page, so this is true only for that page.
    /// </summary>
    public bool IsPageSelected(Control aCtrl)
    {
        return workPanel.Controls.IndexOf(aCtrl) != -1;
    }

    /// <summary>
    /// Replays the paint layout to find the named tab's left edge. Only when that edge lies inside
    /// tabPanel does it make the tab current, update tabIndex, raise events and return true;
    /// otherwise it returns false and changes nothing. It depends on itemWidths having been filled
    /// by an earlier paint.
    /// </summary>
    private bool IsPageVisible(string aName)
    {
        var xPos = offset;
        for (var i = 0; i < Items.Count; i++)
        {
            var itemWidth = itemWidths[i];
            var aCtrl = (Control)Items[i];
            var selected = IsPageSelected(aCtrl);

            // The first and selected tabs start offset pixels further left and are offset pixels
            // wider, overlapping their left neighbour; the shift is undone below so the next tab
            // starts at the unshifted right edge.
            if (i == 0 | selected)
            {
                xPos -= offset;
                itemWidth += offset;
            }

            if (GetDocumentCaption(aCtrl) == aName)
            {
                if (xPos < tabPanel.Width)
                {
                    tabIndex = i;
                    TabIndexChanged?.Invoke(this, EventArgs.Empty);
                    Selected?.Invoke(this, new SelectedEventArgs(i, aCtrl));
                    return true;
                }

                return false;
            }

            if (i == 0 | selected)
            {
                xPos += offset;
                itemWidth -= offset;
            }

            xPos += itemWidth;
        }

        return false;
    }

    /// <summary>
    /// Example with offset 10, widths 60 and 80, second tab selected: tab 0 spans 0–70 and leaves
    /// xPos at 70. Tab 1 is shifted to 60 and spans 60–150, overlapping tab 0, and a third tab
    /// would start at 150.
    /// </summary>
    private void OnPaintTabs(object sender, PaintEventArgs e)
    {
        // Widths were cleared by some change since the last paint; they are measured again here
        // because measuring needs this Graphics.
        if (itemWidths.Count == 0) CalculateItemWidth(e.Graphics);
        var xPos = offset;
        // Tabs grow upward from topPanel's bottom edge, with the outline reaching 17 px above it.
        var yPos = topPanel.Height;
        var pnPen = new Pen(Color.Gray);
        var sbBrush = new SolidBrush(Color.FromArgb(51, 51, 51));
        var pnWhite = new Pen(Color.WhiteSmoke);
        var sbWhite = new SolidBrush(Color.WhiteSmoke);
        var format = new StringFormat();
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;
        for (var i = 0; i < Items.Count; i++)
        {
            var itemWidth = itemWidths[i];
            var aCtrl = (Control)Items[i];
            var gPath = new GraphicsPath();
            var itemLabelRect = new Rectangle(xPos + 3, yPos - 15, itemWidth, 14);
            var selected = IsPageSelected(aCtrl);
            // First and selected tabs get a long diagonal left edge that covers the overlap area.
            if (i == 0 | selected)
            {
                xPos -= offset;
                itemWidth += offset;
                gPath.AddLine(xPos, yPos - 1, xPos + 13, yPos - 14);
                gPath.AddLine(xPos + 14, yPos - 15, xPos + 15, yPos - 15);
                gPath.AddLine(xPos + 16, yPos - 16, xPos + 17, yPos - 16);

                gPath.AddLine(xPos + 18, yPos - 17, xPos + itemWidth - 2, yPos - 17);
                gPath.AddLine(xPos + itemWidth - 2, yPos - 17, xPos + itemWidth, yPos - 15);
                gPath.AddLine(xPos + itemWidth, yPos - 15, xPos + itemWidth, yPos - 1);

                // The selected tab's baseline is drawn in white so it appears joined to the page
                // below; other tabs keep the gray line.
                if (!selected)
                    e.Graphics.DrawLine(pnPen, xPos, yPos - 1, xPos + itemWidth, yPos - 1);
                else
                    e.Graphics.DrawLine(pnWhite, xPos, yPos - 1, xPos + itemWidth, yPos - 1);
                // The last tab continues the gray baseline to the right edge of topPanel.
                if (i == Items.Count - 1) e.Graphics.DrawLine(pnPen, xPos + itemWidth, yPos - 1, topPanel.Width, yPos - 1);

                // The label box starts 10 px in, past the diagonal edge.
                itemLabelRect = new Rectangle(xPos + 10, yPos - 15, itemWidth - offset, 14);
                xPos += offset;
                itemWidth -= offset;
            }
            else
            {
                // Other tabs have a vertical left edge with a small bevel at the top.
                gPath.AddLine(xPos, yPos - 1, xPos, yPos - 10);
                gPath.AddLine(xPos, yPos - 10, xPos + 4, yPos - 14);
                gPath.AddLine(xPos + 5, yPos - 15, xPos + 6, yPos - 15);
                gPath.AddLine(xPos + 7, yPos - 16, xPos + 8, yPos - 16);

                gPath.AddLine(xPos + 9, yPos - 17, xPos + itemWidth - 2, yPos - 17);
                gPath.AddLine(xPos + itemWidth - 2, yPos - 17, xPos + itemWidth, yPos - 15);
                gPath.AddLine(xPos + itemWidth, yPos - 15, xPos + itemWidth, yPos - 1);
                e.Graphics.DrawLine(pnPen, xPos, yPos - 1, xPos + itemWidth, yPos - 1);
                if (i == Items.Count - 1) e.Graphics.DrawLine(pnPen, xPos + itemWidth, yPos - 1, topPanel.Width, yPos - 1);
            }

            // A tab starting at or beyond tabPanel's right edge, and every tab after it, is not
            // drawn; OnSelectDocument moves such pages to the front.
            if (xPos >= tabPanel.Width)
            {
                gPath.Dispose();
                break;
            }

            // The fill comes before the outline so the gray border stays on top.
            if (selected) e.Graphics.FillPath(sbWhite, gPath);

            e.Graphics.DrawPath(pnPen, gPath);
            gPath.Dispose();
            var caption = GetDocumentCaption(aCtrl);
            if (selected)
            {
                using var selFont = new Font(Font, FontStyle.Bold);
                e.Graphics.DrawString(caption, selFont, sbBrush, itemLabelRect, format);
            }
            else
            {
                e.Graphics.DrawString(caption, Font, sbBrush, itemLabelRect, format);
            }

            xPos += itemWidth;
        }

        format.Dispose();
        pnPen.Dispose();
        pnWhite.Dispose();
        sbBrush.Dispose();
        sbWhite.Dispose();
    }

    /// <summary>
    /// Hands anObj to the displayed page's own Rescan, then rebuilds this control's widths, menu
    /// and drawing.
    /// </summary>
    public void RescanActiveDocument(object anObj)
    {
        if (workPanel.Controls.Count != 0 && workPanel.Controls[0] is IDesignWindow)
            ((IDesignWindow)workPanel.Controls[0]).Rescan(anObj);
        Rescan();
    }

    /// <summary>
    /// The new page is appended and made current. The events fire before it is shown, so handlers
    /// see the new tabIndex while workPanel still holds the previous page. The new page is
    /// activated only after the repaint.
    /// </summary>
    public void AddPage(Control aCtrl)
    {
        workPanel.SuspendLayout();
        Items.Add(aCtrl);
        tabIndex = items.Count - 1;
        TabIndexChanged?.Invoke(this, EventArgs.Empty);
        Selected?.Invoke(this, new SelectedEventArgs(tabIndex, aCtrl));

        itemWidths.Clear();
        FillDocumentMenu();
        aCtrl.Dock = DockStyle.Fill;
        if (workPanel.Controls.Count != 0)
        {
            var cont = workPanel.Controls[0];
            if (cont is IDesignWindow) ((IDesignWindow)cont).Deactivate();
        }

        // Clearing only takes the previous page out of workPanel; it stays in Items and is not
        // disposed.
        workPanel.Controls.Clear();
        workPanel.Controls.Add(aCtrl);
        workPanel.ResumeLayout(true);

        Refresh();
        if (aCtrl is IDesignWindow) ((IDesignWindow)aCtrl).Activate();
    }

    public void RemovePage(int aTab)
    {
        var aCtrl = (Control)Items[aTab];
        RemovePage(aCtrl);
    }

    /// <summary>
    /// Controls not in Items are ignored. The tab to the left of the removed one becomes current:
    /// removing index 2 of 4 selects index 1, and removing index 0 selects the new index 0. The
    /// removed page is closed and disposed after its successor is shown, so it must not be used
    /// afterwards.
    /// </summary>
    public void RemovePage(Control aCtrl)
    {
        var idx = Items.IndexOf(aCtrl);
        if (idx == -1) return;
        Focus();

        if (workPanel.Controls.Count != 0)
        {
            var cont = workPanel.Controls[0];
            if (cont is IDesignWindow) ((IDesignWindow)cont).Deactivate();
        }

        workPanel.SuspendLayout();
        workPanel.Controls.Clear();

        Items.RemoveAt(idx);
        itemWidths.Clear();

        // When no pages remain, tabIndex keeps its old value and no events are raised.
        if (Items.Count != 0)
        {
            idx--;
            if (idx < 0) idx = 0;
            if (idx >= Items.Count) idx = Items.Count - 1;

            workPanel.Controls.Add((Control)Items[idx]);
            if (Items[idx] is IDesignWindow) ((IDesignWindow)Items[idx]).Activate();
            tabIndex = idx;
            TabIndexChanged?.Invoke(this, EventArgs.Empty);
            Selected?.Invoke(this, new SelectedEventArgs(tabIndex, (Control)Items[idx]));
        }

        workPanel.ResumeLayout(true);
        FillDocumentMenu();
        if (aCtrl is IDesignWindow) ((IDesignWindow)aCtrl).Close();
        aCtrl.Dispose();
        Refresh();
        var tabCaption = GetDocumentCaption(aCtrl);
    }

    /// <summary>
    /// Returns the first page with that caption and makes it current, but does not display it;
    /// SelectPageByName does the display. Selected is raised here only when TabIndexChanged has a
    /// subscriber.
    /// </summary>
    public Control FindPageByName(string aName)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var aCtrl = (Control)Items[i];
            if (GetDocumentCaption(aCtrl) == aName)
            {
                tabIndex = i;
                if (TabIndexChanged != null)
                {
                    TabIndexChanged(this, EventArgs.Empty);
                    Selected?.Invoke(this, new SelectedEventArgs(i, aCtrl));
                }

                return aCtrl;
            }
        }

        return null;
    }

    /// <summary>
    /// Tags are compared with object ==, which is reference equality, so two separately boxed equal
    /// values do not match.
    /// </summary>
    public Control FindPageByTag(object aTag)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var aCtrl = (Control)Items[i];
            if (aCtrl.Tag == aTag)
            {
                tabIndex = i;
                TabIndexChanged?.Invoke(this, EventArgs.Empty);
                Selected?.Invoke(this, new SelectedEventArgs(i, aCtrl));
                return aCtrl;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches by reference; SelectPage uses it to update tabIndex and raise events for a control
    /// it has already shown.
    /// </summary>
    public Control FindPageByObject(object aTag)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var aCtrl = (Control)Items[i];
            if (aCtrl == aTag)
            {
                tabIndex = i;
                TabIndexChanged?.Invoke(this, EventArgs.Empty);
                Selected?.Invoke(this, new SelectedEventArgs(i, aCtrl));
                return aCtrl;
            }
        }

        return null;
    }

    /// <summary>
    /// Unknown names do nothing. The order is: find, which updates the index and raises events,
    /// then deactivate the old page, swap, repaint the strip, focus and activate the new page.
    /// </summary>
    public void SelectPageByName(string aName)
    {
        var aCtrl = FindPageByName(aName);
        if (aCtrl == null) return;
        if (workPanel.Controls.Count != 0)
        {
            var cont = workPanel.Controls[0];
            if (cont is IDesignWindow) ((IDesignWindow)cont).Deactivate();
        }

        aCtrl.Dock = DockStyle.Fill;
        workPanel.SuspendLayout();
        workPanel.Controls.Clear();
        workPanel.Controls.Add(aCtrl);
        workPanel.ResumeLayout(true);
        tabPanel.Refresh();
        aCtrl.Focus();
        if (aCtrl is IDesignWindow) ((IDesignWindow)aCtrl).Activate();
    }

    /// <summary>
    /// The control is not added to Items; if it is absent, it is shown but FindPageByObject leaves
    /// tabIndex unchanged and raises nothing.
    /// </summary>
    public void SelectPage(Control aCtrl)
    {
        aCtrl.Dock = DockStyle.Fill;
        if (workPanel.Controls.Count != 0)
        {
            var cont = workPanel.Controls[0];
            if (cont is IDesignWindow) ((IDesignWindow)cont).Deactivate();
        }

        workPanel.SuspendLayout();
        workPanel.Controls.Clear();
        workPanel.Controls.Add(aCtrl);
        workPanel.ResumeLayout(true);
        tabPanel.Refresh();
        // Called for its effects of updating tabIndex and raising TabIndexChanged and Selected;
        // the returned control is not needed.
        var nxIndex = FindPageByObject(aCtrl);
        aCtrl.Focus();
        if (aCtrl is IDesignWindow) ((IDesignWindow)aCtrl).Activate();
    }

    /// <summary>
    /// An out-of-range aTab throws from the ArrayList indexer before any state changes.
    /// </summary>
    public void SelectPage(int aTab)
    {
        var aCtrl = (Control)Items[aTab];
        aCtrl.Dock = DockStyle.Fill;
        if (workPanel.Controls.Count != 0)
        {
            var cont = workPanel.Controls[0];
            if (cont is IDesignWindow) ((IDesignWindow)cont).Deactivate();
        }

        workPanel.SuspendLayout();
        workPanel.Controls.Clear();
        workPanel.Controls.Add(aCtrl);
        workPanel.ResumeLayout(true);
        tabPanel.Refresh();
        var nxIndex = FindPageByObject(aCtrl);
        aCtrl.Focus();
        if (aCtrl is IDesignWindow) ((IDesignWindow)aCtrl).Activate();
    }

    /// <summary>
    /// The hit test repeats the paint layout, and the earlier tab wins in an overlap: with tab 0 at
    /// 0–70 and a selected tab 1 at 60–150, a click at x = 65 lands on tab 0. Clicks on the
    /// selected tab or past the last tab do nothing.
    /// </summary>
    private void OnPageClick(object sender, MouseEventArgs e)
    {
        var xPos = offset;
        for (var i = 0; i < Items.Count; i++)
        {
            var itemWidth = itemWidths[i];
            var aCtrl = (Control)Items[i];
            var selected = IsPageSelected(aCtrl);
            if (i == 0 | selected)
            {
                xPos -= offset;
                itemWidth += offset;
            }

            if (e.X >= xPos && e.X < xPos + itemWidth)
            {
                if (!selected)
                {
                    SelectPage(aCtrl);
                    Selected?.Invoke(this, new SelectedEventArgs(i, aCtrl));
                }

                return;
            }

            if (i == 0 | selected)
            {
                xPos += offset;
                itemWidth -= offset;
            }

            xPos += itemWidth;
        }
    }

    /// <summary>
    /// Handler shared by topPanel and toolPanel; draws a one-pixel gray line along the bottom of
    /// whichever panel sent it.
    /// </summary>
    private void OnPaintToolPanel(object sender, PaintEventArgs e)
    {
        var pn = (Panel)sender;
        var pnPen = new Pen(Color.Gray);
        e.Graphics.DrawLine(pnPen, 0, pn.Height - 1, pn.Width - 1, pn.Height - 1);
        pnPen.Dispose();
    }

    /// <summary>
    /// Rebuilds the drop-down as a close-all entry, a separator, then one entry per page in Items
    /// order. Each entry's Name is the page caption, which OnSelectDocument uses as its lookup key.
    /// </summary>
    private void FillDocumentMenu()
    {
        sbDocuments.DropDownItems.Clear();
        if (Items.Count == 0) return;

        var mi = new ToolStripMenuItem();
        mi.ForeColor = Color.FromArgb(51, 51, 51);
        mi.Name = "CLOSE_ALL";
        mi.Text = Tr.Translate("Close All Pages");
        mi.AutoToolTip = false;
        mi.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        mi.Click += OnCloseAllDocuments;
        sbDocuments.DropDownItems.Add(mi);

        var msep = new ToolStripSeparator();
        sbDocuments.DropDownItems.Add(msep);

        for (var i = 0; i < Items.Count; i++)
        {
            var aCtrl = (Control)Items[i];
            var caption = GetDocumentCaption(aCtrl);
            mi = new ToolStripMenuItem();
            mi.ForeColor = Color.FromArgb(51, 51, 51);
            mi.Name = caption;
            mi.Text = caption;
            mi.AutoToolTip = false;
            mi.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            mi.Click += OnSelectDocument;
            sbDocuments.DropDownItems.Add(mi);
        }
    }

    /// <summary>
    /// A tab already drawn on screen is just selected. Otherwise the page moves to the front of
    /// Items so it is painted first and therefore visible, and the widths and menu are rebuilt to
    /// match the new order.
    /// </summary>
    protected void OnSelectDocument(object sender, EventArgs e)
    {
        var aName = ((ToolStripMenuItem)sender).Name;

        if (IsPageVisible(aName))
        {
            SelectPageByName(aName);
        }
        else
        {
            var aCtrl = FindPageByName(aName);
            Items.Remove(aCtrl);
            Items.Insert(0, aCtrl);

            itemWidths.Clear();
            FillDocumentMenu();

            SelectPage(aCtrl);
        }

        tabPanel.Refresh();
    }

    /// <summary>
    /// Closes the displayed page, if any. TabClose is raised with its index before RemovePage, so
    /// handlers can still use the page.
    /// </summary>
    private void OnCloseDocument(object sender, EventArgs e)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var aCtrl = (Control)Items[i];
            if (IsPageSelected(aCtrl))
            {
                TabClose?.Invoke(this, new TabCloseEventArgs(i, aCtrl));
                RemovePage(aCtrl);
                return;
            }
        }
    }

    /// <summary>
    /// Deactivates the displayed page first; Clear then deactivates and closes every IDesignWindow
    /// page.
    /// </summary>
    protected void OnCloseAllDocuments(object sender, EventArgs e)
    {
        if (workPanel.Controls.Count != 0 && workPanel.Controls[0] is IDesignWindow)
            ((IDesignWindow)workPanel.Controls[0]).Deactivate();
        Clear();
    }

    #endregion Public Methods

    #region Components

    private IContainer components;
    private Panel topPanel;
    private Panel workPanel;
    private Panel toolPanel;
    private Panel tabPanel;

    /// <summary>
    /// Pages not currently shown are not children of workPanel, so each page in items is disposed
    /// here explicitly.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        if (disposing)
            foreach (Control page in items) page.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// topPanel, 24 px high and docked top, holds tabPanel filling the width left of toolPanel,
    /// which is 38 px wide on the right and holds the documents drop-down and the close button.
    /// workPanel fills the rest and hosts the current page.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(AlfaTabsContainer));
        topPanel = new Panel();
        tabPanel = new Panel();
        toolPanel = new Panel();
        toolStrip1 = new ToolStrip();
        sbDocuments = new ToolStripDropDownButton();
        sbClose = new ToolStripButton();
        workPanel = new Panel();
        topPanel.SuspendLayout();
        toolPanel.SuspendLayout();
        toolStrip1.SuspendLayout();
        SuspendLayout();
        // 
        // topPanel
        // 
        topPanel.BackColor = Color.Gainsboro;
        topPanel.Controls.Add(tabPanel);
        topPanel.Controls.Add(toolPanel);
        topPanel.Dock = DockStyle.Top;
        topPanel.Location = new Point(0, 0);
        topPanel.Margin = new Padding(0);
        topPanel.Name = "topPanel";
        topPanel.Size = new Size(768, 24);
        topPanel.TabIndex = 0;
        topPanel.Paint += OnPaintToolPanel;
        // 
        // tabPanel
        // 
        tabPanel.BackColor = Color.Transparent;
        tabPanel.Dock = DockStyle.Fill;
        tabPanel.Location = new Point(0, 0);
        tabPanel.Margin = new Padding(0);
        tabPanel.Name = "tabPanel";
        tabPanel.Size = new Size(730, 24);
        tabPanel.TabIndex = 0;
        tabPanel.MouseClick += OnPageClick;
        tabPanel.Paint += OnPaintTabs;
        // 
        // toolPanel
        // 
        toolPanel.Controls.Add(toolStrip1);
        toolPanel.Dock = DockStyle.Right;
        toolPanel.Location = new Point(730, 0);
        toolPanel.Margin = new Padding(0);
        toolPanel.Name = "toolPanel";
        toolPanel.Size = new Size(38, 24);
        toolPanel.TabIndex = 1;
        toolPanel.Paint += OnPaintToolPanel;
        // 
        // toolStrip1
        // 
        toolStrip1.BackColor = Color.Transparent;
        toolStrip1.Dock = DockStyle.None;
        toolStrip1.Items.AddRange(new ToolStripItem[] { sbDocuments, sbClose });
        toolStrip1.Location = new Point(-6, 0);
        toolStrip1.Name = "toolStrip1";
        toolStrip1.RenderMode = ToolStripRenderMode.Professional;
        toolStrip1.Size = new Size(46, 25);
        toolStrip1.TabIndex = 0;
        toolStrip1.Text = "";
        // 
        // sbDocuments
        // 
        sbDocuments.DisplayStyle = ToolStripItemDisplayStyle.Image;
        sbDocuments.ImageTransparentColor = Color.Magenta;
        sbDocuments.Name = "sbDocuments";
        sbDocuments.Size = new Size(13, 22);
        sbDocuments.ToolTipText = "Open Documents";
        // 
        // sbClose
        // 
        sbClose.DisplayStyle = ToolStripItemDisplayStyle.Image;
        sbClose.Image = (Image)resources.GetObject("sbClose.Image");
        sbClose.ImageTransparentColor = Color.Magenta;
        sbClose.Name = "sbClose";
        sbClose.Size = new Size(23, 22);
        sbClose.Text = "Close";
        sbClose.ToolTipText = "Close Document";
        sbClose.Click += OnCloseDocument;
        // 
        // workPanel
        // 
        workPanel.BackColor = Color.White;
        workPanel.Dock = DockStyle.Fill;
        workPanel.Location = new Point(0, 24);
        workPanel.Name = "workPanel";
        workPanel.Padding = new Padding(10);
        workPanel.Size = new Size(768, 610);
        workPanel.TabIndex = 1;
        // 
        // TorlafenDesignWindowContainer
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(workPanel);
        Controls.Add(topPanel);
        Name = "AlfaDesignWindowContainer";
        Size = new Size(768, 634);
        topPanel.ResumeLayout(false);
        toolPanel.ResumeLayout(false);
        toolPanel.PerformLayout();
        toolStrip1.ResumeLayout(false);
        toolStrip1.PerformLayout();
        ResumeLayout(false);
    }

    #endregion Components

    #region Event Handling

    /// <summary>
    /// Raised after tabIndex changes, including the reset to -1 in Clear.
    /// </summary>
    public event OnTabIndexChanged TabIndexChanged;

    public delegate void OnTabIndexChanged(object sender, EventArgs e);

    public event OnTabSelected Selected;

    public delegate void OnTabSelected(object sender, SelectedEventArgs e);

    /// <summary>
    /// Raised only from the close button, before the page is removed.
    /// </summary>
    public event OnTabClose TabClose;

    public delegate void OnTabClose(object sender, TabCloseEventArgs e);

    /// <summary>
    /// Raised from Clear before any page is torn down.
    /// </summary>
    public event OnAllTabsClose AllTabsClose;

    public delegate void OnAllTabsClose(object sender);

    private ToolStrip toolStrip1;
    private ToolStripDropDownButton sbDocuments;
    private ToolStripButton sbClose;

    #endregion Event Handling
}

/// <summary>
/// Carries the tab index and page control to Selected handlers. Dispose drops the control reference
/// and resets the index to -1, while the finalizer path, Dispose(false), leaves both fields as they
/// are.
/// </summary>
public class SelectedEventArgs : EventArgs, IDisposable
{
    #region Public Constructors

    public SelectedEventArgs(int tabSelected)
    {
        this.tabSelected = tabSelected;
    }

    public SelectedEventArgs(int tabSelected, Control SelectedControl)
    {
        this.tabSelected = tabSelected;
        aControl = SelectedControl;
    }

    #endregion Public Constructors

    #region Public Properties

    public int TabSelected
    {
        get { return tabSelected; }
    }

    public Control SelectedControl
    {
        get { return aControl; }
    }

    #endregion Public Properties

    #region Private Fields

    private Control aControl;
    private int tabSelected = -1;

    #endregion Private Fields

    #region Protected Methods

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (aControl != null) aControl = null;
            tabSelected = -1;
        }
    }

    #endregion Protected Methods

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~SelectedEventArgs()
    {
        Dispose(false);
    }

    #endregion IDisposable Members
}
