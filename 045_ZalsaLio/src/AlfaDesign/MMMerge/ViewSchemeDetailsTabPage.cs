/*
 * A WinForms control that compares two view schemes item by item. Rescan builds a tree dataset
 * with one group row per category (classes, object views, views, presentation objects, reports).
 * For each category, SetArrays pairs the left and right items by name, and CreateRow adds a
 * colored child row for each pair that the MMMergeDlg hide flags let through. Selecting a child
 * row in the grid shows the XML of the left and right objects in the two text boxes below it. The
 * hide flags are read only while rows are built, so a change to them shows only after Rescan is
 * called again.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;
using System;
using System.Windows.Forms;

namespace AlfaDesign.MMMerge
{
  public class ViewSchemeDetailsTabPage : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// The two schemes being compared; every Rescan reads them again from scratch.
    /// </summary>
    private AlfaViewScheme leftVS;
    private AlfaViewScheme rightVS;

    private AlfaGrid mainGrid;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.Panel mainPanel;
    private System.Windows.Forms.SplitContainer splitContainer2;
    private System.Windows.Forms.Panel leftAttrPanel;
    private System.Windows.Forms.Panel rightAttrPanel;
    private System.Windows.Forms.TextBox leftTextBox;
    private System.Windows.Forms.TextBox rightTextBox;


    /// <summary>
    /// The grid is created here rather than in InitializeComponent, so it must be added to
    /// mainPanel and have its handlers attached before Rescan fills it at the end.
    /// </summary>
    public ViewSchemeDetailsTabPage(AlfaViewScheme leftVS, AlfaViewScheme rightVS)
    {
      this.InitializeComponent();

      this.leftVS = leftVS;
      this.rightVS = rightVS;

      this.mainGrid = new AlfaGrid();
      this.mainGrid.Dock = DockStyle.Fill;
      
      this.mainGrid.OnSelectRow += new DataSetSelectEventHandler(this.OnSelectObject);
      this.mainGrid.OnToggleDataSetRow += new ToggleDataSetRowEventHandler(this.OnToggleDataSetRow);
      
      this.mainPanel.Controls.Add(mainGrid);

      this.Rescan();
    }

    public void Rescan()
    {
      // A new dataset is built on each call, and SetDataSet then replaces whatever the grid showed
      // before.
      AlfaDataSet rootDS = new AlfaDataSet();
      rootDS.IsTree = true;

      rootDS.AddColumn("Name", AlfaValueType.String, true);
      rootDS.AddColumn("Result", AlfaValueType.String, true);
      rootDS.AddColumn("LeftUpdate", AlfaValueType.DateTime, true);
      rootDS.AddColumn("RightUpdate", AlfaValueType.DateTime, true);

      rootDS.Info = new AlfaDataSetInfo();
      rootDS.Info.CreateColInfo(Tr.Translate("Name"), rootDS.GetColIndex("Name"));
      rootDS.Info.CreateColInfo(Tr.Translate("Comparison Result"), rootDS.GetColIndex("Result"));
      rootDS.Info.CreateColInfo(Tr.Translate("Left Last Update"), rootDS.GetColIndex("LeftUpdate"));
      rootDS.Info.CreateColInfo(Tr.Translate("Right Last Update"), rootDS.GetColIndex("RightUpdate"));

      // Group row for the category; CreateRow hangs each item row under it with CreateSubRow.
      AlfaDataSetRow row = rootDS.AddEmptyRow();
      row.Values[rootDS.GetColIndex("Name")].Set("Classes");

      AlfaViewSchemeItemArray leftArr = this.leftVS.Classes.GetAsArray();
      AlfaViewSchemeItemArray rightArr = this.rightVS.Classes.GetAsArray();
      SetArrays(rootDS, row, leftArr, rightArr);

      row = rootDS.AddEmptyRow();
      row.Values[rootDS.GetColIndex("Name")].Set("Object Views");

      leftArr = this.leftVS.Items.GetAllObjectViews();
      rightArr = this.rightVS.Items.GetAllObjectViews();
      SetArrays(rootDS, row, leftArr, rightArr);

      row = rootDS.AddEmptyRow();
      row.Values[rootDS.GetColIndex("Name")].Set("Views");

      leftArr = this.leftVS.Items.GetAllViews();
      rightArr = this.rightVS.Items.GetAllViews();
      SetArrays(rootDS, row, leftArr, rightArr);

      row = rootDS.AddEmptyRow();
      row.Values[rootDS.GetColIndex("Name")].Set("Presentation Objects");

      leftArr = this.leftVS.Items.GetAllPresentationObjects();
      rightArr = this.rightVS.Items.GetAllPresentationObjects();
      SetArrays(rootDS, row, leftArr, rightArr);

      row = rootDS.AddEmptyRow();
      row.Values[rootDS.GetColIndex("Name")].Set("Reports");

      leftArr = this.leftVS.Items.GetAllReports();
      rightArr = this.rightVS.Items.GetAllReports();
      SetArrays(rootDS, row, leftArr, rightArr);

      this.mainGrid.SetDataSet(rootDS);

      // Re-layout after the grid content has changed.
      AlfaResizeableForm.ForceResize(this);
    }

    private void SetArrays(AlfaDataSet ds, AlfaDataSetRow grRow, AlfaViewSchemeItemArray leftArray, AlfaViewSchemeItemArray rightArray)
    {
      AlfaStrArray nameArr = new AlfaStrArray();
      
      for (int i = 0; i < leftArray.Count; i++) {
        nameArr.Add(leftArray[i].Name);
      }

      for (int i = 0; i < rightArray.Count; i++) {
        nameArr.Add(rightArray[i].Name);
      }

      nameArr.RemoveDuplications();
      nameArr.Sort();

      // Left pass: each left item is paired with the right item of the same name, or with null
      // when the right side has none. The null check in the right pass relies on the name lookup
      // returning null for an absent name.
      for (int i = 0; i < leftArray.Count; i++) {
        AlfaViewSchemeItem leftObj = leftArray[i];
        AlfaViewSchemeItem rightObj = rightArray[leftObj.Name];
        CreateRow(ds, grRow, leftObj, rightObj);
      }

      // Right pass adds only right items with no left namesake, so an item on both sides gets a
      // single row. For example, left {A, B} and right {B, C} give rows A (left only), B
      // (compared) and C (right only).
      for (int i = 0; i < rightArray.Count; i++) {
        AlfaViewSchemeItem rightObj = rightArray[i];
        AlfaViewSchemeItem leftObj = leftArray[rightObj.Name];
        if (leftObj == null)
          CreateRow(ds, grRow, leftObj, rightObj);
      }

      // Called after each category is filled, so it runs once per group during a Rescan.
      ds.SortByColumn("Name");
    }

    private void CreateRow(AlfaDataSet ds, AlfaDataSetRow grRow, AlfaViewSchemeItem leftObj, AlfaViewSchemeItem rightObj)
    {
      // The comparison state decides whether the row is hidden, and it also sets the row's text
      // and color.
      AlfaMMObjectChangesInfo changesInfo = AlfaMMObjectChangesInfo.Create(leftObj, rightObj, true);

      if (MMMergeDlg.HideLeftOnly && changesInfo.State == AlfaMMObjectChangesInfo.States.LeftOnly)
        return;

      if (MMMergeDlg.HideRightOnly && changesInfo.State == AlfaMMObjectChangesInfo.States.RightOnly)
        return;

      if (MMMergeDlg.HideIdentical && changesInfo.State == AlfaMMObjectChangesInfo.States.Identical)
        return;
      
      // The Tag keeps the comparison info so that OnSelectObject can recover both objects from the
      // selected row.
      AlfaDataSetRow row = grRow.CreateSubRow();
      row.Tag = changesInfo;
      row.Values[ds.GetColIndex("Name")].Set(changesInfo.Caption);

      // A null object fails the type test, so the missing side of a one-sided pair leaves its
      // update cell empty.
      if (leftObj is IIxviDexInfo)
        row.Values[ds.GetColIndex("LeftUpdate")].Set(((IIxviDexInfo)leftObj).TechInfo.TechLastUpdate);
      if (rightObj is IIxviDexInfo)
        row.Values[ds.GetColIndex("RightUpdate")].Set(((IIxviDexInfo)rightObj).TechInfo.TechLastUpdate);


      // This default text is kept for any state not listed below. Error changes only the text and
      // keeps the white background.
      string str = Tr.Translate("Different or Identical");
      System.Drawing.Color bgColor = System.Drawing.Color.White;
      switch (changesInfo.State) {
        case AlfaMMObjectChangesInfo.States.LeftOnly:
          bgColor = System.Drawing.Color.Yellow;
          str = Tr.Translate("Left Only");
          break;
        case AlfaMMObjectChangesInfo.States.RightOnly:
          bgColor = System.Drawing.Color.Yellow;
          str = Tr.Translate("Right Only");
          break;
        case AlfaMMObjectChangesInfo.States.Identical:
          bgColor = System.Drawing.Color.LightGray;
          str = Tr.Translate("Identical");
          break;
        case AlfaMMObjectChangesInfo.States.Different:
          bgColor = System.Drawing.Color.Red;
          str = Tr.Translate("Different");
          break;
        case AlfaMMObjectChangesInfo.States.Error:
          str = Tr.Translate("Error");
          break;
      }

      row.Values[ds.GetColIndex("Result")].Set(str);
      row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, bgColor);
    }

    /// <summary>
    /// The grid reports the toggle, and the toggle itself is done on its dataset.
    /// </summary>
    protected void OnToggleDataSetRow(int iRow)
    {
      if (this.mainGrid != null && this.mainGrid.DataSet != null)
        this.mainGrid.DataSet.ToggleRow(iRow);
    }
    
    protected void OnSelectObject(int iRow, int iCol)
    {
      this.leftTextBox.Text = "";
      this.rightTextBox.Text = "";

      // A negative index means no row is selected, so both boxes stay empty.
      if (iRow < 0)
        return;

      AlfaDataSetRow row = this.mainGrid.DataSet.Rows[iRow];
      // Group rows carry no comparison info, so selecting one leaves both boxes empty.
      if (row.Tag is not AlfaMMObjectChangesInfo)
        return;

      AlfaMMObjectChangesInfo changesInfo = (AlfaMMObjectChangesInfo)row.Tag;

      this.leftTextBox.Text = "";
      this.rightTextBox.Text = "";

      // The cast throws InvalidCastException if the object does not implement
      // IAlfaXmlSerializable.
      if (changesInfo.LeftObject != null)
        this.leftTextBox.Text = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)changesInfo.LeftObject);

      if (changesInfo.RightObject != null)
        this.rightTextBox.Text = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)changesInfo.RightObject);

      AlfaResizeableForm.ForceResize(this);
    }


    /// <summary>
    /// Releases the designer components container along with the control.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Layout: the top pane of a horizontal split holds mainPanel, which takes the grid. The bottom
    /// pane is split again into left and right multiline text boxes for the selected objects' XML.
    /// </summary>
    private void InitializeComponent() {
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.mainPanel = new System.Windows.Forms.Panel();
      this.splitContainer2 = new System.Windows.Forms.SplitContainer();
      this.leftAttrPanel = new System.Windows.Forms.Panel();
      this.rightAttrPanel = new System.Windows.Forms.Panel();
      this.leftTextBox = new System.Windows.Forms.TextBox();
      this.rightTextBox = new System.Windows.Forms.TextBox();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
      this.splitContainer2.Panel1.SuspendLayout();
      this.splitContainer2.Panel2.SuspendLayout();
      this.splitContainer2.SuspendLayout();
      this.leftAttrPanel.SuspendLayout();
      this.rightAttrPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.mainPanel);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
      this.splitContainer1.Size = new System.Drawing.Size(565, 471);
      this.splitContainer1.SplitterDistance = 317;
      this.splitContainer1.TabIndex = 0;
      // 
      // mainPanel
      // 
      this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mainPanel.Location = new System.Drawing.Point(0, 0);
      this.mainPanel.Name = "mainPanel";
      this.mainPanel.Size = new System.Drawing.Size(565, 317);
      this.mainPanel.TabIndex = 0;
      // 
      // splitContainer2
      // 
      this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer2.Location = new System.Drawing.Point(0, 0);
      this.splitContainer2.Name = "splitContainer2";
      // 
      // splitContainer2.Panel1
      // 
      this.splitContainer2.Panel1.Controls.Add(this.leftAttrPanel);
      // 
      // splitContainer2.Panel2
      // 
      this.splitContainer2.Panel2.Controls.Add(this.rightAttrPanel);
      this.splitContainer2.Size = new System.Drawing.Size(565, 150);
      this.splitContainer2.SplitterDistance = 272;
      this.splitContainer2.TabIndex = 0;
      // 
      // leftAttrPanel
      // 
      this.leftAttrPanel.Controls.Add(this.leftTextBox);
      this.leftAttrPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.leftAttrPanel.Location = new System.Drawing.Point(0, 0);
      this.leftAttrPanel.Name = "leftAttrPanel";
      this.leftAttrPanel.Size = new System.Drawing.Size(272, 150);
      this.leftAttrPanel.TabIndex = 0;
      // 
      // rightAttrPanel
      // 
      this.rightAttrPanel.Controls.Add(this.rightTextBox);
      this.rightAttrPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rightAttrPanel.Location = new System.Drawing.Point(0, 0);
      this.rightAttrPanel.Name = "rightAttrPanel";
      this.rightAttrPanel.Size = new System.Drawing.Size(289, 150);
      this.rightAttrPanel.TabIndex = 1;
      // 
      // leftTextBox
      // 
      this.leftTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.leftTextBox.Location = new System.Drawing.Point(0, 0);
      this.leftTextBox.Multiline = true;
      this.leftTextBox.Name = "leftTextBox";
      this.leftTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.leftTextBox.Size = new System.Drawing.Size(272, 150);
      this.leftTextBox.TabIndex = 0;
      // 
      // rightTextBox
      // 
      this.rightTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rightTextBox.Location = new System.Drawing.Point(0, 0);
      this.rightTextBox.Multiline = true;
      this.rightTextBox.Name = "rightTextBox";
      this.rightTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.rightTextBox.Size = new System.Drawing.Size(289, 150);
      this.rightTextBox.TabIndex = 1;
      // 
      // ViewSchemeDetailsTabPage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.splitContainer1);
      this.Name = "ViewSchemeDetailsTabPage";
      this.Size = new System.Drawing.Size(565, 471);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.splitContainer2.Panel1.ResumeLayout(false);
      this.splitContainer2.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
      this.splitContainer2.ResumeLayout(false);
      this.leftAttrPanel.ResumeLayout(false);
      this.leftAttrPanel.PerformLayout();
      this.rightAttrPanel.ResumeLayout(false);
      this.rightAttrPanel.PerformLayout();
      this.ResumeLayout(false);

    }
  }
}
