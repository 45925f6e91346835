/*
 * Builds a horizontally scrollable tab header out of two panels. The outer panel holds a content
 * panel and a button panel with scroll-left, scroll-right and close buttons. The content panel
 * hosts the ears panel and scrolls it by moving its X location, so ears outside the content bounds
 * are clipped. Item changes made on the outer panel are passed down to the ears panel, and then
 * SetButtons re-reads the content panel's scroll position and item count to enable or disable each
 * button. Resizes run AjustHeaderSpace, which places the button panel at the right and gives the
 * remaining width to the content panel. Ear clicks are relayed out through ButtonDown, and the
 * close button calls TabDelete.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BellaTra
{
    #region TorlafenTCHeaderPanel class

    public class AlfaTCHeaderPanel : Panel
    {
        #region Variables
        /// <summary>
        /// Clipping viewport whose child ears panel is shifted left or right to scroll the tabs.
        /// </summary>
        private AlfaTCHeaderContentPanel content = null;
        /// <summary>
        /// Holds the three header buttons side by side, each TCHeaderButtSize square.
        /// </summary>
        private Panel buttonsPan = null;

        private AlfaTCHeaderButton leftButton = null, rightButton = null, christButton = null;

        private AlfaTabHeaderEventHandler tabDelHandler = null;
        private AlfaTabHeaderMouseEventHandler buttonDownHandler = null;
        #endregion

        #region Constructors
        public AlfaTCHeaderPanel(ImageList buttonsList)
        {
            this.content = new AlfaTCHeaderContentPanel(buttonsList);
            Controls.Add(this.content);

            this.buttonsPan = new Panel();
            Controls.Add(this.buttonsPan);

            FormButtons(buttonsList);

            Height = AlfaTCConstants.TCHeaderDotNetContentHeight;
            this.BackColor = Color.FromArgb(212, 220, 222);

            // Stays three buttons wide even after the close button is removed; AjustHeaderSpace
            // then shifts the panel right so the empty third slot falls past the header's right
            // edge.
            this.buttonsPan.Width = AlfaTCConstants.TCHeaderButtSize * 3;

            AlfaEarsTCHeaderPanel earsPanel = this.content.EarsPanel;
            // Delegate.Combine appends OnEarClicked to any handlers already on EarClick rather
            // than replacing them.
            earsPanel.EarClick = (AlfaEarClickedHandler)System.Delegate.Combine(earsPanel.EarClick, new AlfaEarClickedHandler(OnEarClicked));
        }
        #endregion

        #region Properties
        public AlfaTabAppearanceType AppearanceType
        {
            get { return this.content.EarsPanel.AppearanceType; }
            set { ResetAppearanceType(value); }
        }

        public bool DistribProportionally
        {
            get { return this.content.EarsPanel.DistribProportionally; }
            set { ResetDistribProportionally(value); }
        }

        public bool NeedCloseButton
        {
            // True while the close button is still a child of the button panel.
            get { return this.buttonsPan.Contains(this.christButton); }
            set
            {
                if (this.buttonsPan.Contains(this.christButton) == true)
                {
                    // Removing the button is followed by a layout pass so the button panel and
                    // content width adjust to two buttons.
                    this.buttonsPan.Controls.Remove(this.christButton);
                    AjustHeaderSpace();
                }
            }
        }

        public AlfaTabHeaderEventHandler TabDelete
        {
            get { return this.tabDelHandler; }
            set { this.tabDelHandler = value; }
        }

        public AlfaTabHeaderMouseEventHandler ButtonDown
        {
            get { return this.buttonDownHandler; }
            set { this.buttonDownHandler = value; }
        }
        #endregion

        #region Set methods
        /// <summary>
        /// Reads image pairs 0–1, 2–3 and 4–5 from the list, so it needs at least six images.
        /// Layout is suspended while all three buttons are added and positioned.
        /// </summary>
        private void FormButtons(ImageList buttonsList)
        {
            SuspendLayout();

            this.leftButton = new AlfaTCHeaderButton(buttonsList.Images[0], buttonsList.Images[1]);
            this.buttonsPan.Controls.Add(this.leftButton);

            this.leftButton.Location = new Point(0, 0);
            this.leftButton.Size = new Size(AlfaTCConstants.TCHeaderButtSize, AlfaTCConstants.TCHeaderButtSize);
            this.leftButton.Click += new EventHandler(OnLeftButtClicked);

            this.rightButton = new AlfaTCHeaderButton(buttonsList.Images[2], buttonsList.Images[3]);
            this.buttonsPan.Controls.Add(this.rightButton);

            this.rightButton.Location = new Point(AlfaTCConstants.TCHeaderButtSize, 0);
            this.rightButton.Size = new Size(AlfaTCConstants.TCHeaderButtSize, AlfaTCConstants.TCHeaderButtSize);
            this.rightButton.Click += new EventHandler(OnRightButtClicked);

            this.christButton = new AlfaTCHeaderButton(buttonsList.Images[4], buttonsList.Images[5]);
            this.buttonsPan.Controls.Add(this.christButton);

            this.christButton.Location = new Point(AlfaTCConstants.TCHeaderButtSize * 2, 0);
            this.christButton.Size = new Size(AlfaTCConstants.TCHeaderButtSize, AlfaTCConstants.TCHeaderButtSize);
            this.christButton.Click += new EventHandler(OnChristButtClicked);

            ResumeLayout();
        }

        /// <summary>
        /// A change of Height raises a resize, which re-runs AjustHeaderSpace for the new height.
        /// </summary>
        private void ResetAppearanceType(AlfaTabAppearanceType appType)
        {
            this.content.EarsPanel.AppearanceType = appType;
            if (appType == AlfaTabAppearanceType.eAdvanced)
            {
                Height = AlfaTCConstants.TCHeaderAdvContentHeight;
                this.BackColor = Color.Transparent;
            }
            else
            {
                Height = AlfaTCConstants.TCHeaderDotNetContentHeight;
                this.BackColor = AlfaTCConstants.HeaderBackgroundColor;
            }
        }

        private void ResetDistribProportionally(bool bDistrib)
        {
            // Returns early when the mode is unchanged, so no control is re-added or removed and
            // no layout pass runs.
            if (this.content.EarsPanel.DistribProportionally == bDistrib)
                return;

            if (bDistrib)
            {
                Controls.Add(this.buttonsPan);

                this.content.EarsPanel.DistribProportionally = true;
            }
            else
            {
                Controls.Remove(this.buttonsPan);
                this.content.EarsPanel.DistribProportionally = false;
            }

            AjustHeaderSpace();
        }

        #endregion

        #region Event Handlers

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            AjustHeaderSpace();

            Invalidate();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Example with TCHeaderButtSize 16, Width 200 and the close button present: iDif is 50,
        /// the buttons start at x 150, and the content runs from x 2 with width 146. This leaves a
        /// 2-pixel gap on each side of the buttons. In proportional mode the content instead fills
        /// the width minus a 2-pixel margin on each side.
        /// </summary>
        protected void AjustHeaderSpace()
        {
            SuspendLayout();

            if (this.content.EarsPanel.DistribProportionally)
            {
                this.content.Location = new Point(2, 0);
                this.content.Width = Width - 4;
                this.content.Height = Height;
            }
            else
            {
                int iDif = 0;
                if (NeedCloseButton)
                    iDif = AlfaTCConstants.TCHeaderButtSize * 3 + 2;
                else
                    iDif = AlfaTCConstants.TCHeaderButtSize * 2 + 2;

                // Centres the 16-high button row vertically within the header height.
                this.buttonsPan.Location = new Point(Width - iDif, (Height - AlfaTCConstants.TCHeaderButtSize) / 2);
                this.buttonsPan.Height = AlfaTCConstants.TCHeaderButtSize;

                // When the header is too narrow for the buttons plus margins, the content gets
                // zero width, and its x becomes Width - (iDif + 4), which is zero or negative.
                if (iDif + 4 >= Width)
                {
                    this.content.Location = new Point(Width - (iDif + 4), 0);
                    this.content.Width = 0;
                }
                else
                {
                    this.content.Location = new Point(2, 0);
                    this.content.Width = Width - (iDif + 4);
                }

                this.content.Height = Height;
            }

            SetButtons();

            ResumeLayout();
        }

        /// <summary>
        /// The arrows are named by the direction the view moves: the left arrow moves the ears
        /// panel right to reveal earlier ears, so it is enabled by CanScrollRight, and the right
        /// arrow by CanScrollLeft.
        /// </summary>
        public void SetButtons()
        {
            this.leftButton.Enabled = this.content.CanScrollRight();
            this.rightButton.Enabled = this.content.CanScrollLeft();
            this.christButton.Enabled = this.content.CanClose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;

            // Any appearance other than eDotNet is drawn with the advanced border.
            if (AppearanceType == AlfaTabAppearanceType.eDotNet)
                DrawBoundsDotNet(g);
            else
                DrawBoundsAdv(g);
        }

        private void DrawBoundsDotNet(Graphics g)
        {
            // Draws three bottom rows: a white line, then two rows in the system control colour.
            // Both pens are disposed after use.
            Pen whitePen = new Pen(Color.White, 1);
            Pen bkgPen = new Pen(SystemColors.Control, 1);

            g.DrawLine(whitePen, 0, Height - 3, Width - 1, Height - 3);
            g.DrawLine(bkgPen, 0, Height - 2, Width - 1, Height - 2);
            g.DrawLine(bkgPen, 0, Height - 1, Width - 1, Height - 1);

            whitePen.Dispose();
            bkgPen.Dispose();
        }

        /// <summary>
        /// Draws a line along the second-to-last row from x 2 to Width - 5. Single pixels in graded
        /// colours finish the bottom-left and bottom-right corners.
        /// </summary>
        private void DrawBoundsAdv(Graphics g)
        {
            AlfaTabUtils.DrawLine(g, AlfaTabUtils.Color255, 2, Height - 2, Width - 5, Height - 2);

            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color255, 1, Height - 1);

            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color201, Width - 4, Height - 2);
            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, Width - 3, Height - 2);
            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, Width - 2, Height - 2);

            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color255, Width - 4, Height - 1);
            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color184, Width - 3, Height - 1);
            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color201, Width - 2, Height - 1);
            AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, Width - 1, Height - 1);
        }
        #endregion

        #region Events handlers of buttons
        private void OnLeftButtClicked(Object sender, EventArgs e)
        {
            this.content.ScrollRight();
            SetButtons();
        }

        private void OnRightButtClicked(Object sender, EventArgs e)
        {
            this.content.ScrollLeft();
            SetButtons();
        }

        /// <summary>
        /// The handler may change the item list, so the button states are re-read after it returns.
        /// </summary>
        private void OnChristButtClicked(Object sender, EventArgs e)
        {
            if (this.tabDelHandler != null)
                this.tabDelHandler();

            SetButtons();
        }

        /// <summary>
        /// Passes the ear index, mouse button and point through unchanged; nothing happens when no
        /// ButtonDown handler is set.
        /// </summary>
        private void OnEarClicked(int iEar, MouseButtons aButton, Point aPoint)
        {
            if (this.buttonDownHandler != null)
                this.buttonDownHandler(iEar, aButton, aPoint);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Selecting can move the ears panel to bring the ear into view, so the scroll buttons are
        /// refreshed afterwards.
        /// </summary>
        public void SelectTab(int iTab)
        {
            this.content.SelectEar(iTab);
            SetButtons();
        }

        public int EarAtPoint(Point screenPoint)
        {
            return this.content.EarsPanel.EarAtPoint(screenPoint);
        }

        /// <summary>
        /// Adding an ear can widen the ears panel and change the item count. The scroll and close
        /// button states are re-read, and the content is repainted.
        /// </summary>
        public void AddItem(String aName, String aShowName, Image anImage)
        {
            this.content.AddItem(aName, aShowName, anImage);
            SetButtons();
            this.content.Invalidate();
        }

        public void AddItemAt(String aName, String aShowName, Image anImage, int iPos)
        {
            this.content.AddItemAt(aName, aShowName, anImage, iPos);
            SetButtons();
            this.content.Invalidate();
        }

        public void UpdateItem(int iItem, String aName, String aShowName, Image anImage)
        {
            this.content.UpdateItem(iItem, aName, aShowName, anImage);
            SetButtons();
            this.content.Invalidate();
        }

        public void DeleteItem(int iItem)
        {
            this.content.DeleteItem(iItem);
            SetButtons();
            this.content.Invalidate();
        }
        #endregion
    }

    #endregion

    #region TorlafenTCHeaderContentPanel class

    public class AlfaTCHeaderContentPanel : Panel
    {
        #region Variables
        /// <summary>
        /// Child panel that holds the ears; its Location.X is zero or negative while the ears are
        /// scrolled.
        /// </summary>
        AlfaEarsTCHeaderPanel earsPanel = null;
        #endregion

        #region Constructors
        public AlfaTCHeaderContentPanel(ImageList buttonsList)
        {
            this.earsPanel = new AlfaEarsTCHeaderPanel();
            Controls.Add(this.earsPanel);

            this.earsPanel.Location = new Point(0, 0);

            this.BackColor = Color.Transparent;
        }
        #endregion

        #region Properties
        public AlfaEarsTCHeaderPanel EarsPanel
        {
            get { return this.earsPanel; }
        }
        #endregion

        #region Event Handlers

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // In proportional mode the ears panel is pinned at x 0 and stretched to the content
            // width. Otherwise it keeps its own width so it can be scrolled, and only its height
            // follows the content.
            if (this.earsPanel.DistribProportionally == true)
            {
                this.earsPanel.Location = new Point(0, 0);
                this.earsPanel.Width = Width;
                this.earsPanel.Invalidate();
            }
            this.earsPanel.Height = Height;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;

            if (this.earsPanel.AppearanceType == AlfaTabAppearanceType.eDotNet)
                DrawBottomLineDotNet(g);
            else
                DrawBottomLineAdv(g);
        }

        #endregion

        #region Private methods
        private void DrawBottomLineDotNet(Graphics g)
        {
            Pen whitePen = new Pen(Color.White, 1);
            Pen bkgPen = new Pen(SystemColors.Control, 1);

            g.DrawLine(whitePen, 0, Height - 3, Width - 1, Height - 3);
            g.DrawLine(bkgPen, 0, Height - 2, Width - 1, Height - 2);
            g.DrawLine(bkgPen, 0, Height - 1, Width - 1, Height - 1);

            whitePen.Dispose();
            bkgPen.Dispose();
        }

        private void DrawBottomLineAdv(Graphics g)
        {
            AlfaTabUtils.DrawLine(g, AlfaTabUtils.Color255, 0, Height - 2, Width - 1, Height - 2);
        }
        #endregion

        #region Public methods

        #region Scrolling
        /// <summary>
        /// True when the ears panel's right edge (X + Width) extends past the content's right edge.
        /// </summary>
        public bool CanScrollLeft()
        {
            if (this.earsPanel.Width + this.earsPanel.Location.X > Width)
                return true;

            return false;
        }

        /// <summary>
        /// True when the ears panel has been shifted left of the content's origin.
        /// </summary>
        public bool CanScrollRight()
        {
            if (this.earsPanel.Location.X < 0)
                return true;

            return false;
        }

        /// <summary>
        /// Enabled as long as at least one ear exists.
        /// </summary>
        public bool CanClose()
        {
            if (this.earsPanel.EarsAmmount() > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Moves the ears one step left but not past the point where their right edge meets the
        /// content's right edge. Example with step 20, content width 100, ears width 300 and X
        /// -190: xPos becomes -210, and 300 - 210 = 90 ≤ 100, so X is set to -200.
        /// </summary>
        public void ScrollLeft()
        {
            int xPos = this.earsPanel.Location.X;

            xPos -= AlfaTCConstants.TCHeaderScrollStep;

            if (this.earsPanel.Width + xPos <= Width)
                xPos = Width - this.earsPanel.Width;

            this.earsPanel.Location = new Point(xPos, this.earsPanel.Location.Y);
        }

        /// <summary>
        /// Moves the ears one step right, clamped so their left edge never goes past x 0; for
        /// example X -10 with step 20 gives 0 rather than 10.
        /// </summary>
        public void ScrollRight()
        {
            int xPos = this.earsPanel.Location.X;

            xPos += AlfaTCConstants.TCHeaderScrollStep;

            if (xPos > 0)
                xPos = 0;

            this.earsPanel.Location = new Point(xPos, this.earsPanel.Location.Y);
        }
        #endregion

        /// <summary>
        /// Scrolls only as far as needed to make the selected ear fully visible. Example with
        /// content width 200, ear at x 250 with width 80, and X 0: 0 + 330 &gt; 200, so X becomes
        /// -130, which aligns the ear's right edge with the content's right edge.
        /// </summary>
        public void SelectEar(int anEar)
        {
            Rectangle earRect = this.earsPanel.GetItemRect(anEar);
            this.earsPanel.EarSelected = anEar;

            if (this.earsPanel.Location.X + earRect.X + earRect.Width > Width)
            {
                this.earsPanel.Location = new Point(-(earRect.X + earRect.Width - Width), this.earsPanel.Location.Y);
            }
            else if (this.earsPanel.Location.X + earRect.X < 0)
            {
                this.earsPanel.Location = new Point(-earRect.X, this.earsPanel.Location.Y);
            }
        }

        public void AddItem(String aName, String aShowName, Image anImage)
        {
            this.earsPanel.AddItem(aName, aShowName, anImage);
        }

        public void AddItemAt(String aName, String aShowName, Image anImage, int iPos)
        {
            this.earsPanel.AddItemAt(aName, aShowName, anImage, iPos);
        }

        public void UpdateItem(int iItem, String aName, String aShowName, Image anImage)
        {
            this.earsPanel.UpdateItem(iItem, aName, aShowName, anImage);
        }

        public void DeleteItem(int iItem)
        {
            this.earsPanel.DeleteItem(iItem);
        }
        #endregion
    }

    #endregion
}
