/*
 * Provides a side panel that collapses to a narrow header strip or expands to show a content area,
 * whose width the user drags with a splitter on the right edge. Children added through Controls go
 * into an inner content panel. When ContentHeight makes that panel taller than its container, the
 * scroll buttons move it up or down by ScrollStep. Collapse and Expand change the width, the
 * splitter width and the button images together. Splitter drags go through ContentSize, so its
 * minimum still applies, and the scroll buttons are re-enabled or disabled after each position or
 * size change.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra
{
	public class AlfaCollapsableControl : Panel
	{
		/// <summary>
		/// Width of the content area when expanded, not counting the splitter; the ContentSize
		/// setter keeps it at least signSize * 3.
		/// </summary>
		private int contentSize = 100;
		private int contentHeight = 0;
        private int signSize = 16;
        private int splitterSize = 3;
        /// <summary>
        /// Zero means ScrollStep falls back to a quarter of the container height.
        /// </summary>
        private int scrollStep = 0;
        private Panel pnSign;
        private Panel pnContent;
        private Panel pnContentContainer;
		private Panel pnSplitter;
        private AlfaTCHeaderButton btnCollapse;
        private AlfaTCHeaderButton btnScrollDown;
        private AlfaTCHeaderButton btnScrollUp;
        private Cursor saveCursor = null;
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imlCollControlButtons;
        /// <summary>
        /// Screen X of the drag point, moved forward by each width change that is actually applied.
        /// </summary>
        private int prevPos;
        private bool collapsed = true;

		public AlfaCollapsableControl()
		{
			InitializeComponent();
			SuspendLayout();
            // Docked controls added later claim the edges first: the splitter takes the right
            // edge, the header strip and the 1-pixel line sit on top, and the container fills the
            // rest.
            pnContentContainer = new Panel();
            pnContentContainer.Dock = DockStyle.Fill;
			base.Controls.Add(pnContentContainer);
			pnContent = new Panel();
			pnContent.Dock = DockStyle.Fill;
			pnContentContainer.Controls.Add(pnContent);
			Panel pn = new Panel();
			pn.Dock = DockStyle.Top;
			pn.BackColor = Color.LightGray;
			pn.Height = 1;
			base.Controls.Add(pn);
            pnSign = new Panel();
            pnSign.Dock = DockStyle.Top;
            pnSign.Height = signSize;
            base.Controls.Add(pnSign);
            pnSplitter = new Panel();
            pnSplitter.Dock = DockStyle.Right;
            // Zero width hides the splitter while collapsed; Expand gives it splitterSize.
            pnSplitter.Width = 0;
            pnSplitter.BackColor = SystemColors.Control;
            pnSplitter.MouseDown += OnSplitterMouseDown;
            pnSplitter.MouseUp += OnSplitterMouseUp;
            pnSplitter.MouseMove += OnSplitterMouseMove;
            pnSplitter.Cursor = Cursors.VSplit;
            base.Controls.Add(pnSplitter);

            // Image pair 2/3 is the collapsed look and 4/5 the expanded look; Collapse and Expand
            // switch between them.
            btnCollapse = new AlfaTCHeaderButton(imlCollControlButtons.Images[2], imlCollControlButtons.Images[3]);
            btnCollapse.Dock = DockStyle.Right;
            btnCollapse.Size = new Size(16, 16);
            btnCollapse.Click += new EventHandler(OnCollButtonClick);
            pnSign.Controls.Add(btnCollapse);

            btnScrollDown = new AlfaTCHeaderButton(imlCollControlButtons.Images[6], imlCollControlButtons.Images[7]);
            btnScrollDown.Dock = DockStyle.Bottom;
            btnScrollDown.Size = new Size(16, 16);
            btnScrollDown.Click += new EventHandler(OnScrollDownButtonClick);
            pnSign.Controls.Add(btnScrollDown);

            btnScrollUp = new AlfaTCHeaderButton(imlCollControlButtons.Images[8], imlCollControlButtons.Images[9]);
            btnScrollUp.Dock = DockStyle.Bottom;
            btnScrollUp.Size = new Size(16, 16);
            btnScrollUp.Click += new EventHandler(OnScrollUpButtonClick);
            pnSign.Controls.Add(btnScrollUp);

			Width = signSize;
			ResumeLayout(true);
			EnableScrollButtons();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region InitializeComponent
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaCollapsableControl));
            this.imlCollControlButtons = new System.Windows.Forms.ImageList(this.components);
            // 
            // imlCollControlButtons
            // 
            this.imlCollControlButtons.ImageSize = new System.Drawing.Size(10, 10);
            this.imlCollControlButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlCollControlButtons.ImageStream")));
            this.imlCollControlButtons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // TorlafenCollapsableControl
            // 
            this.BackColor = System.Drawing.SystemColors.Control;

		}
		#endregion

		/// <summary>
		/// Hides Panel.Controls so callers fill pnContent, which is why the constructor uses
		/// base.Controls for its own panels.
		/// </summary>
		public System.Windows.Forms.Control.ControlCollection Controls
		{
			get
			{
				return pnContent.Controls;
			}
		}

		public int ContentSize
		{
			get
			{
				return contentSize;
			}
			set
			{
				contentSize = value;
				// Example: setting 30 stores 48, and if expanded the width becomes 48 + 3 = 51.
				// While collapsed only the stored value changes, and Expand applies it later.
				if (contentSize < signSize * 3)
				{
					contentSize = signSize * 3;
				}
				if (!collapsed)
				{
					Width = contentSize + splitterSize;
					pnContent.Width = contentSize;
				}	
			}
		}

		public int ContentHeight
		{
			get
			{
				return contentHeight;
            }
            set
            {
                contentHeight = value;
                // Zero lets the content fill the container, with nothing to scroll. Any other
                // value fixes the height, moves the panel back to the top and matches the
                // container width.
                if (value == 0)
                {
                    pnContent.Dock = DockStyle.Fill;
                }
                else
                {
                    pnContent.Dock = DockStyle.None;
                    pnContent.Location = new Point(0, 0);
                    pnContent.Height = value;
                    pnContent.Width = pnContentContainer.Width;
                }
                EnableScrollButtons();
            }
        }

        public int ScrollStep
        {
            get
            {
                if (scrollStep > 0)
                {
                    return scrollStep;
                }
                // Example: a 200-pixel container gives a step of 50.
                return pnContentContainer.Height/4;
            }
            set
            {
                scrollStep = value;
            }
        }

        public void OnCollButtonClick(Object sender, System.EventArgs e)
        {
            if (collapsed)
            {
                Expand();
            }
            else
            {
                Collapse();
            }
        }

        public void OnScrollDownButtonClick(Object sender, System.EventArgs e)
        {
            Point point = pnContent.Location;
            int h = pnContent.Height;
            int h2 = pnContentContainer.Height;
            // Moves up only while part of the content hangs below the container. With Y = 0,
            // height 500 and container 200 the overhang is 300, so Y becomes -50.
            if (point.Y + h - h2 > 0)
            {
                point.Y -= ScrollStep;
                pnContent.Location = point;
            }
            EnableScrollButtons();
            return;
        }

        public void OnScrollUpButtonClick(Object sender, System.EventArgs e)
        {
            Point point = pnContent.Location;
            if (point.Y < 0)
            {
                point.Y += ScrollStep;
                // Stops at the top: Y = -30 with a step of 50 would reach 20, so it is set to 0.
                if (point.Y > 0)
                {
                    point.Y = 0;
                }
                pnContent.Location = point;
            }
            EnableScrollButtons();
            return;
        }

        public void OnSplitterMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            saveCursor = Cursor.Current;
            // Uses screen coordinates because the splitter moves as the control widens; capture
            // keeps move events coming when the pointer leaves the splitter.
            prevPos = pnSplitter.PointToScreen(new Point(e.X, e.Y)).X;
            Cursor.Current = Cursors.VSplit;
            pnSplitter.Capture = true;
        }

        public void OnSplitterMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            pnSplitter.Capture = false;
            Cursor.Current = saveCursor;
        }

        public void OnSplitterMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (pnSplitter.Capture)
            {
                TryToResize(pnSplitter.PointToScreen(new Point(e.X, e.Y)).X);
            }
        }

        private void EnableScrollButtons()
        {
            Point point = pnContent.Location;
            int h = pnContent.Height;
            int h2 = pnContentContainer.Height;
            // n is how far the content reaches below the container. Down is enabled only when n is
            // positive, and up only when the content is scrolled above the top.
            int n = point.Y + h - h2;
            btnScrollDown.Enabled = ((contentSize > 0) && (n > 0));
            btnScrollUp.Enabled = ((contentSize > 0) && (point.Y < 0));
        }

        private void TryToResize(int desiredPos)
        {
            // size is how far the pointer moved since the last applied position; a zero move does
            // nothing.
            int size = desiredPos - prevPos;
            if (size == 0)
            {
                return;
            }
            int newSize = contentSize + size;
            if (newSize < signSize)
            {
                newSize = signSize;
            }
            // The upper limit leaves room up to the parent's right edge for the header and
            // splitter; for example, parent width 200 and Left 0 allow at most 200 - 16 - 3 = 181.
            Object parent = this.Parent;
            int parentWidth = 0;
            parentWidth = ((Control)parent).Width - Left;
            parentWidth = parentWidth - signSize - splitterSize;
            if (newSize > parentWidth)
            {
                newSize = parentWidth;
            }
            int oldSize = contentSize;
            // The setter may raise the value to its minimum of 48, so prevPos moves by the change
            // actually applied, not by the pointer move, and later moves stay measured from the
            // real edge.
            ContentSize = newSize;
            prevPos = prevPos + (contentSize - oldSize);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Point point = pnContent.Location;
            int h = pnContent.Height;
            int h2 = pnContentContainer.Height;
            // After the control grows, moves scrolled content back down in whole steps while at
            // least a full step of empty space shows below it. Example: a 400-pixel container
            // gives a step of 100; with Y = -200 and height 500, 100 pixels are empty, so Y
            // becomes -100 and the loop stops with 0 empty.
            while (point.Y < 0 && h2 - (point.Y + h) >= ScrollStep)
            {
                point.Y += ScrollStep;
            }
            if (point.Y > 0)
            {
                point.Y = 0;
            }
            pnContent.Location = point;
            pnContent.Width = pnContentContainer.Width;
            EnableScrollButtons();
        }

        public bool Collapsed
        {
            get
			{
				return collapsed;
			}
            set
            {
                // Goes through Expand or Collapse so the width, splitter and images change
                // together.
                if (collapsed != value)
                {
                    if (collapsed)
                    {
                        Expand();
                    }
                    else
                    {
                        Collapse();
                    }
                }
            }
        }

		public void Collapse()
		{
			if (!collapsed)
			{
				collapsed = true;
				pnSplitter.Width = 0;
				Width = signSize;
				btnCollapse.EnabledImage = imlCollControlButtons.Images[2];
				btnCollapse.DisabledImage = imlCollControlButtons.Images[3];
                // Hiding the content leaves only the header strip visible.
                pnContent.Hide();
			}
		}

		public void Expand()
		{
			if (collapsed)
			{
				collapsed = false;
				pnSplitter.Width = splitterSize;
				Width = contentSize + splitterSize;
				btnCollapse.EnabledImage = imlCollControlButtons.Images[4];
				btnCollapse.DisabledImage = imlCollControlButtons.Images[5];
				pnContent.Show();
			}
		}
	}
}
