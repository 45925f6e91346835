/*
 * A borderless popup form lists the rows of an AlfaDataSet as check boxes and writes the checked
 * rows back as the data set's selection when the user confirms. The caller assigns DataSet,
 * ParentWidth and ParentLocation before showing the form, because OnLoad reads them through
 * CalculateGeometry to size and place the popup. OnLoad then fills the list in data set order, so
 * list index i always stands for row i. Confirming replaces the data set's selection. Cancel,
 * Escape or losing focus close the form without touching the data set.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using AlfaCore;
using QuanoLix;
using System.ComponentModel;
using AlfaWin;


namespace BellaTra {
  public class AlfaCheckedComboBoxPopUp : Form {
    /// <summary>
    /// Source of the list items and target of the selection written back by ConfirmClick.
    /// </summary>
    private AlfaCore.AlfaDataSet ds;
    private IContainer components;      // Required designer variable.
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnSelectAll;
    private System.Windows.Forms.Button btnClearSelection;
    private System.Windows.Forms.CheckedListBox chdList;
    private System.Windows.Forms.ImageList imageList;
    private AlfaDoubleBufferedPanel panelDown;
    private AlfaDoubleBufferedPanel panelUp;
    private AlfaDoubleBufferedPanel panelLine;
    private AlfaDoubleBufferedPanel panelMain;
    /// <summary>
    /// pLocation and pWidth describe the owning control; CalculateGeometry reads them to size the
    /// popup and to decide where to place it.
    /// </summary>
    private Point pLocation;
    private int pWidth;
    private int screenWidth;
    public Point btnSearchLoc;
    /// <summary>
    /// Holds the data set's selected indexes as they were when DataSet was assigned.
    /// </summary>
    private AlfaIntArray oldIndexes = new AlfaIntArray();
    /// <summary>
    /// Cap on the height computed by CalculateGeometry, which includes the 32 pixels reserved for
    /// the button strip.
    /// </summary>
    private int maxHeight = 200;

    public AlfaCheckedComboBoxPopUp() {
      // Manual placement lets the Location assigned in CalculateGeometry take effect.
      StartPosition = FormStartPosition.Manual;
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      Load += new EventHandler(OnLoad);
      Size = new Size(200, 200);
      DoubleBuffered = true;

      components = new Container();

      ResourceManager resources;
      resources = new ResourceManager(typeof(AlfaCheckedComboBox));
      imageList = new ImageList(this.components);
      imageList.ImageSize = new Size(15, 15);
      // The image stream comes from TorlafenCheckedComboBox's resources and must hold at least two
      // images, because indexes 0 and 1 are used.
      imageList.ImageStream = (ImageListStreamer) (resources.GetObject("imageList.ImageStream"));
      imageList.TransparentColor = Color.Transparent;

      panelUp = new AlfaDoubleBufferedPanel();

      panelUp.Location = new Point(0, 0);
      panelUp.BorderStyle = System.Windows.Forms.BorderStyle.None;
      panelUp.BackColor = Color.FromArgb(249, 248, 247);
      panelUp.Dock = DockStyle.Fill;
      

      btnOk = new Button();
      btnOk.Size = new Size(18, 18);
      btnOk.Name = "btOk";
      btnOk.TabIndex = 1;
      // Image 1 is used for OK and image 0 for Cancel.
      btnOk.Image = imageList.Images[1];
      btnOk.ImageAlign = ContentAlignment.MiddleCenter;
      btnOk.BackColor = panelUp.BackColor;
      btnOk.FlatStyle = FlatStyle.Popup;
      btnOk.UseCompatibleTextRendering = true;
      btnOk.Click += new EventHandler(ConfirmClick);

      btnCancel = new Button();
      btnCancel.Name = "btCancel";
      btnCancel.Size = new Size(18, 18);
      btnCancel.TabIndex = 2;
      btnCancel.Image = imageList.Images[0];
      btnCancel.ImageAlign = ContentAlignment.MiddleCenter;
      btnCancel.BackColor = panelUp.BackColor;
      btnCancel.FlatStyle = FlatStyle.Popup;
      btnCancel.UseCompatibleTextRendering = true;
      btnCancel.Click += new EventHandler(CancelClick);


      btnSelectAll = new System.Windows.Forms.Button();
      btnSelectAll.Name = "btSelectAll";
      btnSelectAll.Text = Tr.Translate("Select All");
      btnSelectAll.Size = new System.Drawing.Size(95, 18);
      btnSelectAll.Location = new Point(5, 5);
      btnSelectAll.TabIndex = 3;
      btnSelectAll.BackColor = panelUp.BackColor;
      btnSelectAll.FlatStyle = FlatStyle.Popup;
      btnSelectAll.UseCompatibleTextRendering = true;
      btnSelectAll.Click += new EventHandler(OnSelectAll);


      btnClearSelection = new System.Windows.Forms.Button();
      btnClearSelection.Name = "btnClearSelection";
      btnClearSelection.Text = Tr.Translate("Clear Selection");
      btnClearSelection.Size = new System.Drawing.Size(105, 18);
      btnClearSelection.Location = new Point(105, 5);
      btnClearSelection.TabIndex = 3;
      btnClearSelection.BackColor = panelUp.BackColor;
      btnClearSelection.FlatStyle = FlatStyle.Popup;
      btnClearSelection.UseCompatibleTextRendering = true;
      btnClearSelection.Click += new EventHandler(OnClearSelection);


      chdList = new CheckedListBox();
      chdList.Location = new Point(0, 0);
      chdList.BorderStyle = System.Windows.Forms.BorderStyle.None;
      chdList.BackColor = System.Drawing.SystemColors.ControlLight;
      chdList.BackColor = Color.FromArgb(249, 248, 247);
      // One click toggles a row's check mark without first selecting the row.
      chdList.CheckOnClick = true;
      chdList.HorizontalScrollbar = false;
      chdList.IntegralHeight = true;
      chdList.TopIndex = 0;
      chdList.SelectedIndex = -1;
      chdList.Dock = DockStyle.Fill;
      
      panelDown = new AlfaDoubleBufferedPanel();
      panelDown.BorderStyle = System.Windows.Forms.BorderStyle.None;
      // Gives the strip 5 pixels above and below the 18-pixel buttons, so its height is 28.
      panelDown.Height = btnOk.Height + 10;
      panelDown.BackColor = Color.FromArgb(249, 248, 247);
      panelDown.Dock = DockStyle.Bottom;
      
      panelLine = new AlfaDoubleBufferedPanel();
      panelLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      panelLine.Height = 1;
      panelLine.Dock = DockStyle.Bottom;

      panelMain = new AlfaDoubleBufferedPanel();
      panelMain.Dock = DockStyle.Fill;
      panelMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      

      panelUp.Controls.Add(chdList);
      panelDown.Controls.Add(btnOk);
      panelDown.Controls.Add(btnCancel);

      panelDown.Controls.Add(btnSelectAll);
      panelDown.Controls.Add(btnClearSelection);


      // Add order matters because WinForms docks from the last-added control. panelDown takes the
      // bottom edge, panelLine sits just above it, and panelUp fills the rest.
      panelMain.Controls.Add(panelUp);
      panelMain.Controls.Add(panelLine);
      panelMain.Controls.Add(panelDown);

      Controls.Add(panelMain);

      // Escape triggers CancelClick through this assignment.
      CancelButton = btnCancel;

    }

    protected override void Dispose(Boolean disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void ConfirmClick(object sender, EventArgs e) {
      // Clears the old selection first, then selects each checked index. If nothing is checked,
      // the data set ends with no rows selected.
      if (ds != null) ds.ClearSelect();
      for (int i = 0; i < chdList.CheckedIndices.Count; i++) {
        ds.Select(chdList.CheckedIndices[i], true);
      }
      DialogResult = DialogResult.OK;
      Close();
    }

    private void CancelClick(object sender, EventArgs e) {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    private void OnSelectAll(object sender, EventArgs e) {
      for (int i = 0; i < chdList.Items.Count; i++) {
        chdList.SetItemCheckState(i, CheckState.Checked);
      }
    }

    private void OnClearSelection(object sender, EventArgs e) {
      for (int i = 0; i < chdList.Items.Count; i++) {
        chdList.SetItemCheckState(i, CheckState.Unchecked);
      }
    }

    /// <summary>
    /// Clicking anywhere outside the popup closes it, so it behaves like a drop-down.
    /// </summary>
    protected override void OnDeactivate(EventArgs e) {
      base.OnDeactivate(e);
      Close();
    }

    private void OnLoad(object sender, EventArgs e) {
      Size size = CalculateGeometry();
      Width = size.Width;
      // OK sits 2.5 button widths from the right edge, and Cancel sits 4 pixels after OK. With
      // Width 266, OK is at x 221 and Cancel is at x 243, ending 5 pixels short of the edge.
      btnOk.Location = new Point(Width - (int) (2.5 * btnOk.Width), 5);
      btnCancel.Location = new Point(btnOk.Location.X + btnOk.Width + 4, 5);
      panelDown.Location = new Point(0, Height - 32);
      for (int i = 0; ds != null && i < ds.Count; i++) {
        // Uses the same text call as CalculateGeometry, so the measured widths match the displayed
        // items.
        string text = ds.GetRefImage(i, " ", true, null).Image;

        if (ds[i].IsSelected) {
          chdList.Items.Add(text, CheckState.Checked);
        }
        else {
          chdList.Items.Add(text, CheckState.Unchecked);
        }
      }
    }

    private Size CalculateGeometry() {
      Graphics g = CreateGraphics();

      int maxWidth = 0;
      int totHeight = 0;
      TextFormatFlags flags = TextFormatFlags.ExpandTabs;

      for (int i = 0; ds != null && i < ds.Count; i++) {
        string text = ds.GetRefImage(i, " ", true, null).Image;

        // An unbounded constraint makes MeasureText return each item's natural single-line size.
        Size tSize = new Size(int.MaxValue, int.MaxValue);
        tSize = TextRenderer.MeasureText(text, chdList.Font, tSize, flags);

        // Convert.ToInt16 throws OverflowException for any measured dimension above 32767.
        int width = Convert.ToInt16(tSize.Width);
        int height = Convert.ToInt16(tSize.Height);

        maxWidth = Math.Max(maxWidth, width);
        // Each row adds its text height plus 2 pixels of spacing.
        totHeight += height + 2;
      }

      // Example: 10 rows of 15 pixels give 10 × 17 + 32 = 202, which the cap reduces to 200.
      totHeight += 32;
      totHeight = Math.Min(totHeight, maxHeight);
      // The width is at least the sum of the four buttons plus 30, which is 105 + 95 + 18 + 18 +
      // 30 = 266. It is also never narrower than the owning control.
      maxWidth = Math.Max(btnClearSelection.Width + btnSelectAll.Width + btnCancel.Width + btnOk.Width + 30, maxWidth);
      maxWidth = Math.Max(pWidth, maxWidth);
     
      // adjust width if not fit in the screen
      screenWidth = Screen.PrimaryScreen.Bounds.Width;
      // A positive or zero diff means the popup would reach or pass the right edge of the primary
      // screen when left-aligned with the owner.
      int diff = pLocation.X + maxWidth - screenWidth;
      if (diff >= 0) {
        // Candidate left edge when the popup is right-aligned with the owner. Example: X = 1700,
        // pWidth = 150 and width 266 give 1584, which is still on screen, so the else branch
        // places the popup there.
        int newPLoc = pLocation.X + pWidth - maxWidth;
        if (newPLoc <= 0) {
          // Both sides overflow, so the width shrinks by the smaller overshoot plus a 20-pixel
          // margin. Example: X = 100, pWidth = 100, width 2000, screen 1920 give diff 180 and
          // newPLoc -1800. The width becomes 1800 at x 100, ending at 1900.
          if (Math.Abs(newPLoc) > diff) {
            maxWidth -= diff + 20;
            Location = new Point(pLocation.X, pLocation.Y + 20);
          }
          else {
            maxWidth -= Math.Abs(newPLoc) + 20;
            Location = new Point(pLocation.X + pWidth - maxWidth, pLocation.Y + 20);
          }
          // A shrunk width can cut off item text, so a horizontal scrollbar is enabled and 20
          // pixels are added to the height for it.
          chdList.HorizontalScrollbar = true;
          totHeight += 20;
        }
        else {
          Location = new Point(pLocation.X + pWidth - maxWidth, pLocation.Y + 20);
        }
      }

      g.Dispose();

      return new Size(maxWidth, totHeight);
    }

    public AlfaCore.AlfaDataSet DataSet {
      get {
        return ds;
      }
      // Assigning null clears the stored indexes instead of keeping those from an earlier data
      // set.
      set {
        ds = value;
        if (ds != null) {
          oldIndexes = ds.SelectedIndexes;
        }
        else {
          oldIndexes.Clear();
        }
      }
    }

    /// <summary>
    /// Write-only inputs. Set them before the form loads, because CalculateGeometry reads them
    /// during Load.
    /// </summary>
    public int ParentWidth {
      set {
        pWidth = value;
      }
    }

    public Point ParentLocation {
      set {
        pLocation = value;
      }
    }
  }
}
