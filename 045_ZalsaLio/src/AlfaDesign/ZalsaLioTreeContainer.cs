/*
 * A user control that keeps an ordered list of page controls, shows exactly one of them at a time
 * in a work area, and draws a strip of tabs above it. Only AlfaDesignExplorer pages get a tab and
 * an entry in the dropdown menu. Tab widths are cached in itemWidths, and every change to the page
 * list clears that cache. The paint handler then remeasures it, while click hit-testing and
 * visibility checks use the same geometry and give up while the cache is stale. The navigation
 * methods pass requests to pages that implement INavigateTreeNode and bring the matching page to
 * the front.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using AlfaWin;
using ZendeLin;
using System.Drawing.Drawing2D;

namespace AlfaDesign
{
    public class AlfaDesignTreeContainer : UserControl
    {
        private IContainer components;

        private Panel topPanel;
        private Panel workPanel;
        private Panel toolPanel;
        private Panel tabPanel;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton sbItems;

        /// <summary>
        /// Ordered page list; it may hold any Control, but tab drawing, hit-testing and the menu
        /// skip every entry that is not an AlfaDesignExplorer.
        /// </summary>
        private ArrayList items = new ArrayList();
        /// <summary>
        /// Width cache parallel to items, one entry per item including the skipped ones; a count
        /// that differs from items.Count means the cache is stale until the next paint rebuilds it.
        /// </summary>
        private AlfaIntArray itemWidths = new AlfaIntArray();

        /// <summary>
        /// Left margin of the tab strip and the amount by which the first and the selected tab
        /// reach left over their neighbour.
        /// </summary>
        private int offset = 10;

        public AlfaDesignTreeContainer()
        {
            InitializeComponent();
            DoubleBuffered = true;
        }

        public ArrayList Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Every selection path clears workPanel before adding one control, so its single child is
        /// the active page and null means nothing is shown.
        /// </summary>
        public Control ActivePage
        {
            get
            {
                if (workPanel.Controls.Count == 0)
                    return null;
                else
                    return workPanel.Controls[0];
            }
        }

        public bool SetFocusToActivePage()
        {
            Control ctrl = ActivePage;
            return ctrl != null && ctrl.Focus();
        }


        public void Clear()
        {
            workPanel.Controls.Clear();

            Items.Clear();
            itemWidths.Clear();

            sbItems.DropDownItems.Clear();
        }

        /// <summary>
        /// Each width is the rounded-up text width of the page Name plus 10 pixels of padding, e.g.
        /// a measured 23.4 becomes 24 and is stored as 34.
        /// </summary>
        private void CalculateItemWidth(Graphics gr)
        {
            itemWidths.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                Control item = (Control)Items[i];

                SizeF sz = gr.MeasureString(item.Name, this.Font);
                Size measSz = new Size((int)Math.Ceiling(sz.Width), (int)Math.Ceiling(sz.Height));
                itemWidths.Add(measSz.Width + 10);
            }
        }

        /// <summary>
        /// Relies on workPanel holding only the active page.
        /// </summary>
        public bool IsPageSelected(Control aCtrl)
        {
            if (workPanel.Controls.IndexOf(aCtrl) != -1)
                return true;
            return false;
        }

        /// <summary>
        /// Walks the same tab geometry as OnPaintTabs and reports whether the named tab starts left
        /// of tabPanel's right edge, which is the same test painting uses to stop. A stale cache
        /// reports false.
        /// </summary>
        private bool IsPageVisible(string aName)
        {
            if (items.Count != itemWidths.Count)
                return false;

            int dx = offset;
            for (int i = 0; i < Items.Count; i++)
            {
                int wd = itemWidths[i];

                Control item = (Control)Items[i];
                if (!(item is AlfaDesignExplorer))
                    continue;
                bool selected = IsPageSelected(item);

                // The first and the selected tab are widened by offset to the left; the shift is
                // undone before advancing so later tabs keep their positions.
                if (i == 0 || selected)
                {
                    dx -= offset;
                    wd += offset;
                }
                if (item.Name == aName)
                {
                    if (dx < tabPanel.Width)
                        return true;
                    else
                        return false;
                }
                if (i == 0 || selected)
                {
                    dx += offset;
                    wd -= offset;
                }
                dx += wd;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the width cache when it is empty, then draws each explorer tab as a path whose
        /// bottom sits on topPanel's lower edge and whose top is 17 pixels higher.
        /// </summary>
        private void OnPaintTabs(object sender, PaintEventArgs e)
        {
            if (itemWidths.Count == 0)
                CalculateItemWidth(e.Graphics);

            int dx = offset;
            int dy = topPanel.Height;

            Pen pen1 = new Pen(Color.Gray);
            SolidBrush brushFontSelected = new SolidBrush(Color.FromArgb(51, 51, 51));
            Pen pen2 = new Pen(Color.WhiteSmoke);
            SolidBrush brush2 = new SolidBrush(Color.WhiteSmoke);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            // A mismatch can still occur when the list is non-empty but the cache holds stale
            // entries; then nothing is drawn.
            if (items.Count != itemWidths.Count)
                return;

            for (int i = 0; i < Items.Count; i++)
            {
                int len = itemWidths[i];
                AlfaDesignExplorer item = Items[i] as AlfaDesignExplorer;

                // Only ZalsaLioExplorer pages are drawn, and only they advance dx.
                if (item != null)
                {
                    GraphicsPath gp = new GraphicsPath();
                    Rectangle measSz = new System.Drawing.Rectangle(dx + 3, dy - 15, len, 14);

                    bool selected = IsPageSelected(item);
                    // Wide tabs get a slanted left edge starting offset pixels earlier, and their
                    // text box is moved right by 10 and narrowed by offset to stay clear of the
                    // slant.
                    if (i == 0 || selected)
                    {
                        dx -= offset;
                        len += offset;

                        gp.AddLine(dx, dy - 1, dx + 13, dy - 14);
                        gp.AddLine(dx + 14, dy - 15, dx + 15, dy - 15);
                        gp.AddLine(dx + 16, dy - 16, dx + 17, dy - 16);
                        gp.AddLine(dx + 18, dy - 17, dx + len - 2, dy - 17);
                        gp.AddLine(dx + len - 2, dy - 17, dx + len, dy - 15);
                        gp.AddLine(dx + len, dy - 15, dx + len, dy - 1);
                        // Under the selected tab the baseline is drawn in the fill colour so the
                        // tab appears open towards the page below.
                        if (!selected)
                            e.Graphics.DrawLine(pen1, dx, dy - 1, dx + len, dy - 1);
                        else
                            e.Graphics.DrawLine(pen2, dx, dy - 1, dx + len, dy - 1);

                        // After the last item the gray baseline is extended to the right end of
                        // the strip.
                        if (i == Items.Count - 1)
                            e.Graphics.DrawLine(pen1, dx + len, dy - 1, topPanel.Width, dy - 1);

                        measSz = new Rectangle(dx + 10, dy - 15, len - offset, 14);
                        dx += offset;
                        len -= offset;
                    }
                    else
                    {
                        gp.AddLine(dx, dy - 1, dx, dy - 10);
                        gp.AddLine(dx, dy - 10, dx + 4, dy - 14);
                        gp.AddLine(dx + 5, dy - 15, dx + 6, dy - 15);
                        gp.AddLine(dx + 7, dy - 16, dx + 8, dy - 16);
                        gp.AddLine(dx + 9, dy - 17, dx + len - 2, dy - 17);
                        gp.AddLine(dx + len - 2, dy - 17, dx + len, dy - 15);
                        gp.AddLine(dx + len, dy - 15, dx + len, dy - 1);
                        e.Graphics.DrawLine(pen1, dx, dy - 1, dx + len, dy - 1);

                        if (i == Items.Count - 1)
                            e.Graphics.DrawLine(pen1, dx + len, dy - 1, topPanel.Width, dy - 1);
                    }

                    // Tabs that would start beyond the visible width are not drawn, and neither
                    // are any after them.
                    if (dx >= tabPanel.Width)
                    {
                        gp.Dispose();
                        break;
                    }

                    if (selected)
                        e.Graphics.FillPath(brush2, gp);

                    e.Graphics.DrawPath(pen1, gp);
                    gp.Dispose();

                    if (selected)
                    {
                        Font f = new Font(this.Font, FontStyle.Bold);
                        e.Graphics.DrawString(Tr.Translate(item.Name), f, brushFontSelected, measSz, sf);
                        f.Dispose();
                    }
                    else
                        e.Graphics.DrawString(Tr.Translate(item.Name), this.Font, brushFontSelected, measSz, sf);

                    dx += len;
                }
            }
            sf.Dispose();
            pen1.Dispose();
            pen2.Dispose();
            brushFontSelected.Dispose();
            brush2.Dispose();
        }

        /// <summary>
        /// Positions at or past the end append. The new page always becomes the active one, and the
        /// cache is cleared so the next paint remeasures.
        /// </summary>
        public void InsertPage(int aPos, Control aCtrl)
        {
            workPanel.SuspendLayout();
            if (aPos >= items.Count)
                Items.Add(aCtrl);
            else
                Items.Insert(aPos, aCtrl);

            itemWidths.Clear();
            FillDocumentMenu();

            aCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            workPanel.Controls.Clear();
            workPanel.Controls.Add(aCtrl);
            workPanel.ResumeLayout(true);
            Refresh();
        }

        /// <summary>
        /// The new page goes to the front, so it gets the leading wide tab and becomes active.
        /// </summary>
        public void AddPage(Control aCtrl)
        {
            workPanel.SuspendLayout();
            Items.Insert(0, aCtrl);

            itemWidths.Clear();
            FillDocumentMenu();

            aCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            workPanel.Controls.Clear();
            workPanel.Controls.Add(aCtrl);
            workPanel.ResumeLayout(true);
            Refresh();
        }

        /// <summary>
        /// Pages not in the list are ignored. After removal the previous neighbour is shown,
        /// whether or not the removed page was active. For example, removing index 2 of four shows
        /// index 1, and removing index 0 shows the new index 0. The removed control is disposed, so
        /// callers must not reuse it.
        /// </summary>
        public void RemovePage(Control aCtrl)
        {
            int pos = Items.IndexOf(aCtrl);
            if (pos == -1)
                return;

            // Moves focus to the container before the page leaves the control tree and is
            // disposed.
            Focus();
            workPanel.SuspendLayout();
            workPanel.Controls.Clear();
            Items.RemoveAt(pos);
            itemWidths.Clear();

            if (Items.Count != 0)
            {
                pos--;
                if (pos < 0)
                    pos = 0;
                if (pos >= Items.Count)
                    pos = Items.Count - 1;
                workPanel.Controls.Add((Control)Items[pos]);
            }

            workPanel.ResumeLayout(true);

            FillDocumentMenu();
            aCtrl.Dispose();
            Refresh();
        }

        /// <summary>
        /// With duplicate names the first match in list order wins.
        /// </summary>
        public Control FindPageByName(string aName)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Control item = (Control)Items[i];
                if (item.Name == aName)
                    return item;
            }
            return null;
        }

        public void SelectPageByName(string aName)
        {
            Control ctrl = FindPageByName(aName);
            if (ctrl != null)
            {
                ctrl.Dock = DockStyle.Fill;
                workPanel.SuspendLayout();
                workPanel.Controls.Clear();
                workPanel.Controls.Add(ctrl);
                workPanel.ResumeLayout(true);
                tabPanel.Refresh();
                ctrl.Focus();
            }
        }

        public void SelectPage(Control aCtrl)
        {
            aCtrl.Dock = DockStyle.Fill;
            workPanel.SuspendLayout();
            workPanel.Controls.Clear();
            workPanel.Controls.Add(aCtrl);
            workPanel.ResumeLayout(true);
            tabPanel.Refresh();
            aCtrl.Focus();
        }

        /// <summary>
        /// The ArrayList indexer throws for an index outside the list.
        /// </summary>
        public void SelectPage(int anIndex)
        {
            workPanel.SuspendLayout();
            workPanel.Controls.Clear();
            workPanel.Controls.Add((Control)Items[anIndex]);
            workPanel.ResumeLayout(true);
            tabPanel.Refresh();
            workPanel.Controls[0].Focus();
        }

        /// <summary>
        /// Hit-tests the click x against the same spans painting uses. Because the first tab
        /// reaches over its neighbour, the earlier tab wins where spans overlap. For example, with
        /// widths 60 and 50 and offset 10, tab 0 spans 0–70 and a selected tab 1 spans 60–120, so a
        /// click at 65 stays on tab 0.
        /// </summary>
        private void OnPageClick(object sender, MouseEventArgs e)
        {
            if (items.Count != itemWidths.Count)
                return;

            int dx = offset;
            for (int i = 0; i < Items.Count; i++)
            {
                int wd = itemWidths[i];
                Control item = (Control)Items[i];
                if (!(item is AlfaDesignExplorer))
                    continue;

                bool selected = IsPageSelected(item);
                if (i == 0 || selected)
                {
                    dx -= offset;
                    wd += offset;
                }

                if (e.X >= dx && e.X < dx + wd)
                {
                    if (!selected)
                        SelectPage(item);
                    break;
                }

                if (i == 0 || selected)
                {
                    dx += offset;
                    wd -= offset;
                }

                dx += wd;
            }
        }

        /// <summary>
        /// Continues the tab baseline under the dropdown area.
        /// </summary>
        private void OnPaintToolPanel(object sender, PaintEventArgs e)
        {
            Panel p1 = (Panel)sender;
            Pen pen1 = new Pen(Color.Gray);
            e.Graphics.DrawLine(pen1, 0, p1.Height - 1, p1.Width - 1, p1.Height - 1);
            pen1.Dispose();
        }


        /// <summary>
        /// Menu item names carry the page Name so OnSelectItem can find the page again, while the
        /// shown text is the translated Caption.
        /// </summary>
        private void FillDocumentMenu()
        {
            sbItems.DropDownItems.Clear();

            if (Items.Count == 0)
                return;

            for (int i = 0; i < Items.Count; i++)
            {
                AlfaDesignExplorer tree = Items[i] as AlfaDesignExplorer;
                if (tree != null)
                {
                    ToolStripMenuItem mi = new ToolStripMenuItem();
                    mi.ForeColor = Color.FromArgb(51, 51, 51);
                    mi.Name = tree.Name;
                    mi.Text = Tr.Translate(tree.Caption);
                    mi.AutoToolTip = false;
                    mi.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    mi.Click += OnSelectItem;
                    sbItems.DropDownItems.Add(mi);
                }
            }
        }

        /// <summary>
        /// Call after page captions change so both the tabs and the menu reflect them.
        /// </summary>
        public void RescanCaptions()
        {
            tabPanel.Refresh();
            FillDocumentMenu();
        }

        /// <summary>
        /// A page whose tab is off-screen is moved to the front of the list, so its tab becomes the
        /// first one and is visible after the repaint.
        /// </summary>
        protected void OnSelectItem(object sender, EventArgs e)
        {
            string name = ((ToolStripMenuItem)sender).Name;
            if (IsPageVisible(name))
            {
                SelectPageByName(name);
            }
            else
            {
                Control item = FindPageByName(name);
                Items.Remove(item);
                Items.Insert(0, item);

                itemWidths.Clear();
                FillDocumentMenu();
                SelectPage(item);
            }
            tabPanel.Refresh();
        }

        #region [ NavigateTreeNode ] ...
        /// <summary>
        /// An empty tree name matches every page. The first page that accepts the request is made
        /// active, and the search stops there.
        /// </summary>
        public bool NavigateTreeNodeByText(string aTreeName, string aNodeText)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Control item = (Control)Items[i];
                if (aTreeName == "" || item.Name == aTreeName)
                {
                    if (item is INavigateTreeNode && ((INavigateTreeNode)item).NavigateTreeNodeByText(aNodeText))
                    {
                        if (!IsPageSelected(item))
                            SelectPage(item);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same search order and selection rule as NavigateTreeNodeByText, matching by tag.
        /// </summary>
        public bool NavigateTreeNodeByTag(string aTreeName, object aNodeTag)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Control item = (Control)Items[i];
                if (aTreeName == "" || item.Name == aTreeName)
                {
                    if (item is INavigateTreeNode && ((INavigateTreeNode)item).NavigateTreeNodeByTag(aNodeTag))
                    {
                        if (!IsPageSelected(item))
                            SelectPage(item);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same search order and selection rule as NavigateTreeNodeByText, following a node path.
        /// </summary>
        public bool NavigateTreeNode(string aTreeName, AlfaStrArray nodePath)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Control item = (Control)Items[i];
                if (aTreeName == "" || item.Name == aTreeName)
                {
                    if (item is INavigateTreeNode && ((INavigateTreeNode)item).NavigateTreeNode(nodePath))
                    {
                        if (!IsPageSelected(item))
                            SelectPage(item);
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region [ Designer generated code ] ...

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 24-pixel top strip with the tab area filling it, an 18-pixel tool area on the
        /// right holding the page dropdown, and the work area filling the rest with 10 pixels of
        /// padding.
        /// </summary>
        private void InitializeComponent()
        {
            this.topPanel = new System.Windows.Forms.Panel();
            this.tabPanel = new System.Windows.Forms.Panel();
            this.toolPanel = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.sbItems = new System.Windows.Forms.ToolStripDropDownButton();
            this.workPanel = new System.Windows.Forms.Panel();
            this.topPanel.SuspendLayout();
            this.toolPanel.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.Gainsboro;
            this.topPanel.Controls.Add(this.tabPanel);
            this.topPanel.Controls.Add(this.toolPanel);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Margin = new System.Windows.Forms.Padding(0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(768, 24);
            this.topPanel.TabIndex = 0;
            // 
            // tabPanel
            // 
            this.tabPanel.BackColor = System.Drawing.Color.Transparent;
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Margin = new System.Windows.Forms.Padding(0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(750, 24);
            this.tabPanel.TabIndex = 0;
            this.tabPanel.MouseClick += OnPageClick;
            this.tabPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintTabs);
            // 
            // toolPanel
            // 
            this.toolPanel.Controls.Add(this.toolStrip1);
            this.toolPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.toolPanel.Location = new System.Drawing.Point(750, 0);
            this.toolPanel.Margin = new System.Windows.Forms.Padding(0);
            this.toolPanel.Name = "toolPanel";
            this.toolPanel.Size = new System.Drawing.Size(18, 24);
            this.toolPanel.TabIndex = 1;
            this.toolPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintToolPanel);
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sbItems});
            this.toolStrip1.Location = new System.Drawing.Point(-6, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip1.Size = new System.Drawing.Size(23, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "";
            // 
            // sbItems
            // 
            this.sbItems.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.sbItems.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sbItems.Name = "sbItems";
            this.sbItems.Size = new System.Drawing.Size(13, 22);
            this.sbItems.ToolTipText = "Open Tree";
            // 
            // workPanel
            // 
            this.workPanel.BackColor = System.Drawing.Color.White;
            this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workPanel.Location = new System.Drawing.Point(0, 24);
            this.workPanel.Name = "workPanel";
            this.workPanel.Padding = new System.Windows.Forms.Padding(10);
            this.workPanel.Size = new System.Drawing.Size(768, 610);
            this.workPanel.TabIndex = 1;
            // 
            // ZalsaLioTreeContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.workPanel);
            this.Controls.Add(this.topPanel);
            this.Name = "ZalsaLioTreeContainer";
            this.Size = new System.Drawing.Size(768, 634);
            this.topPanel.ResumeLayout(false);
            this.toolPanel.ResumeLayout(false);
            this.toolPanel.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
