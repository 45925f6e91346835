namespace BellaTra
{
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class AlfaGrid
    {
        #region WinForms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaGrid));
            this.mainPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.gridPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.gridPanel2 = new BellaTra.AlfaDoubleBufferedPanel();
            this.dataPanel2 = new BellaTra.AlfaDoubleBufferedPanel();
            this.headerPanel2 = new BellaTra.AlfaDoubleBufferedPanel();
            this.gridPanel1 = new BellaTra.AlfaDoubleBufferedPanel();
            this.dataPanel1 = new BellaTra.AlfaDoubleBufferedPanel();
            this.headerPanel1 = new BellaTra.AlfaDoubleBufferedPanel();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.vScrollPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.vScrollBottomPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.leftPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.adminPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.adminDataPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.adminHeaderPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.countPanel = new BellaTra.AlfaDoubleBufferedPanel();
            this.countLabel = new System.Windows.Forms.Label();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.sortImageList = new System.Windows.Forms.ImageList(this.components);
            this.headerImages = new System.Windows.Forms.ImageList(this.components);
            this.mainPanel.SuspendLayout();
            this.gridPanel.SuspendLayout();
            this.gridPanel2.SuspendLayout();
            this.gridPanel1.SuspendLayout();
            this.vScrollPanel.SuspendLayout();
            this.leftPanel.SuspendLayout();
            this.adminPanel.SuspendLayout();
            this.countPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.Color.Transparent;
            this.mainPanel.Controls.Add(this.gridPanel);
            this.mainPanel.Controls.Add(this.hScrollBar);
            this.mainPanel.Controls.Add(this.vScrollPanel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(59, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(680, 482);
            this.mainPanel.TabIndex = 1;
            // 
            // gridPanel
            // 
            this.gridPanel.BackColor = System.Drawing.Color.Transparent;
            this.gridPanel.Controls.Add(this.gridPanel2);
            this.gridPanel.Controls.Add(this.gridPanel1);
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(0, 0);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new System.Drawing.Size(664, 466);
            this.gridPanel.TabIndex = 1;
            // 
            // gridPanel2
            // 
            this.gridPanel2.BackColor = System.Drawing.Color.Transparent;
            this.gridPanel2.Controls.Add(this.dataPanel2);
            this.gridPanel2.Controls.Add(this.headerPanel2);
            this.gridPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel2.Location = new System.Drawing.Point(40, 0);
            this.gridPanel2.Name = "gridPanel2";
            this.gridPanel2.Size = new System.Drawing.Size(624, 466);
            this.gridPanel2.TabIndex = 2;
            // 
            // dataPanel2
            // 
            this.dataPanel2.BackColor = System.Drawing.Color.Transparent;
            this.dataPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataPanel2.Location = new System.Drawing.Point(0, 34);
            this.dataPanel2.Name = "dataPanel2";
            this.dataPanel2.Size = new System.Drawing.Size(624, 432);
            this.dataPanel2.TabIndex = 0;
            this.dataPanel2.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this.dataPanel2.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintData);
            this.dataPanel2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.dataPanel2.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnMouseDoubleClick);
            this.dataPanel2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.dataPanel2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.dataPanel2.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // headerPanel2
            // 
            this.headerPanel2.BackColor = System.Drawing.Color.Transparent;
            this.headerPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel2.Location = new System.Drawing.Point(0, 0);
            this.headerPanel2.Name = "headerPanel2";
            this.headerPanel2.Size = new System.Drawing.Size(624, 34);
            this.headerPanel2.TabIndex = 2;
            this.headerPanel2.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintDataHeader);
            this.headerPanel2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.headerPanel2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.headerPanel2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // gridPanel1
            // 
            this.gridPanel1.BackColor = System.Drawing.Color.Transparent;
            this.gridPanel1.Controls.Add(this.dataPanel1);
            this.gridPanel1.Controls.Add(this.headerPanel1);
            this.gridPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.gridPanel1.Location = new System.Drawing.Point(0, 0);
            this.gridPanel1.Name = "gridPanel1";
            this.gridPanel1.Size = new System.Drawing.Size(40, 466);
            this.gridPanel1.TabIndex = 2;
            // 
            // dataPanel1
            // 
            this.dataPanel1.BackColor = System.Drawing.Color.Transparent;
            this.dataPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataPanel1.Location = new System.Drawing.Point(0, 34);
            this.dataPanel1.Name = "dataPanel1";
            this.dataPanel1.Size = new System.Drawing.Size(40, 432);
            this.dataPanel1.TabIndex = 0;
            this.dataPanel1.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this.dataPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintFixColData);
            this.dataPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.dataPanel1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnMouseDoubleClick);
            this.dataPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.dataPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.dataPanel1.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // headerPanel1
            // 
            this.headerPanel1.BackColor = System.Drawing.Color.Transparent;
            this.headerPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel1.Location = new System.Drawing.Point(0, 0);
            this.headerPanel1.Name = "headerPanel1";
            this.headerPanel1.Size = new System.Drawing.Size(40, 34);
            this.headerPanel1.TabIndex = 2;
            this.headerPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintFixColHeader);
            this.headerPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.headerPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.headerPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // hScrollBar
            // 
            this.hScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hScrollBar.Enabled = false;
            this.hScrollBar.Location = new System.Drawing.Point(0, 466);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(664, 16);
            this.hScrollBar.TabIndex = 4;
            this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScrollHor);
            // 
            // vScrollPanel
            // 
            this.vScrollPanel.Controls.Add(this.vScrollBar);
            this.vScrollPanel.Controls.Add(this.vScrollBottomPanel);
            this.vScrollPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScrollPanel.Location = new System.Drawing.Point(664, 0);
            this.vScrollPanel.Name = "vScrollPanel";
            this.vScrollPanel.Size = new System.Drawing.Size(16, 482);
            this.vScrollPanel.TabIndex = 3;
            // 
            // vScrollBar
            // 
            this.vScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vScrollBar.Enabled = false;
            this.vScrollBar.Location = new System.Drawing.Point(0, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(16, 466);
            this.vScrollBar.TabIndex = 0;
            this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScrollVer);
            // 
            // vScrollBottomPanel
            // 
            this.vScrollBottomPanel.BackColor = System.Drawing.SystemColors.Control;
            this.vScrollBottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vScrollBottomPanel.Location = new System.Drawing.Point(0, 466);
            this.vScrollBottomPanel.Name = "vScrollBottomPanel";
            this.vScrollBottomPanel.Size = new System.Drawing.Size(16, 16);
            this.vScrollBottomPanel.TabIndex = 1;
            // 
            // leftPanel
            // 
            this.leftPanel.BackColor = System.Drawing.Color.Transparent;
            this.leftPanel.Controls.Add(this.adminPanel);
            this.leftPanel.Controls.Add(this.countPanel);
            this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftPanel.Location = new System.Drawing.Point(0, 0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(59, 482);
            this.leftPanel.TabIndex = 1;
            // 
            // adminPanel
            // 
            this.adminPanel.BackColor = System.Drawing.Color.Transparent;
            this.adminPanel.Controls.Add(this.adminDataPanel);
            this.adminPanel.Controls.Add(this.adminHeaderPanel);
            this.adminPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.adminPanel.Location = new System.Drawing.Point(0, 0);
            this.adminPanel.Name = "adminPanel";
            this.adminPanel.Size = new System.Drawing.Size(59, 466);
            this.adminPanel.TabIndex = 1;
            // 
            // adminDataPanel
            // 
            this.adminDataPanel.BackColor = System.Drawing.Color.Transparent;
            this.adminDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.adminDataPanel.Location = new System.Drawing.Point(0, 34);
            this.adminDataPanel.Name = "adminDataPanel";
            this.adminDataPanel.Size = new System.Drawing.Size(59, 432);
            this.adminDataPanel.TabIndex = 1;
            this.adminDataPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintAdminData);
            this.adminDataPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
            // 
            // adminHeaderPanel
            // 
            this.adminHeaderPanel.BackColor = System.Drawing.Color.Transparent;
            this.adminHeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.adminHeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.adminHeaderPanel.Name = "adminHeaderPanel";
            this.adminHeaderPanel.Size = new System.Drawing.Size(59, 34);
            this.adminHeaderPanel.TabIndex = 0;
            this.adminHeaderPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintAdminHeader);
            this.adminHeaderPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnClickAdminHeader);
            // 
            // countPanel
            // 
            this.countPanel.BackColor = System.Drawing.Color.Transparent;
            this.countPanel.Controls.Add(this.countLabel);
            this.countPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.countPanel.Location = new System.Drawing.Point(0, 466);
            this.countPanel.Name = "countPanel";
            this.countPanel.Size = new System.Drawing.Size(59, 16);
            this.countPanel.TabIndex = 2;
            this.countPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintCountPanel);
            // 
            // countLabel
            // 
            this.countLabel.BackColor = System.Drawing.Color.Transparent;
            this.countLabel.Location = new System.Drawing.Point(0, 1);
            this.countLabel.Name = "countLabel";
            this.countLabel.Size = new System.Drawing.Size(20, 14);
            this.countLabel.TabIndex = 0;
            this.countLabel.Text = "1000";
            this.countLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "AlfaGridComboBox.bmp");
            this.imageList.Images.SetKeyName(5, "CheckCombo.gif");
            this.imageList.Images.SetKeyName(6, "EditSearch.gif");
            this.imageList.Images.SetKeyName(7, "ellipsis.gif");
            this.imageList.Images.SetKeyName(8, "addNew16.GIF");
            this.imageList.Images.SetKeyName(9, "BtnColor.gif");
            // 
            // sortImageList
            // 
            this.sortImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("sortImageList.ImageStream")));
            this.sortImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.sortImageList.Images.SetKeyName(0, "SortDown.png");
            this.sortImageList.Images.SetKeyName(1, "SortUp.png");
            // 
            // headerImages
            // 
            this.headerImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("headerImages.ImageStream")));
            this.headerImages.TransparentColor = System.Drawing.Color.Transparent;
            this.headerImages.Images.SetKeyName(0, "ColMinus.png");
            this.headerImages.Images.SetKeyName(1, "ColPlus.png");
            // 
            // TorlafenGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.leftPanel);
            this.Name = "AlfaGrid";
            this.Size = new System.Drawing.Size(739, 482);
            this.Leave += new System.EventHandler(this.OnLeave);
            this.mainPanel.ResumeLayout(false);
            this.gridPanel.ResumeLayout(false);
            this.gridPanel2.ResumeLayout(false);
            this.gridPanel1.ResumeLayout(false);
            this.vScrollPanel.ResumeLayout(false);
            this.leftPanel.ResumeLayout(false);
            this.adminPanel.ResumeLayout(false);
            this.countPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
