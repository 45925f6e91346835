/*
 * Compares two lists of definition objects, a left and a right one, by their Name and shows one
 * grid row per name with a result text, last-update dates and a background colour for the state.
 * The constructor indexes both lists by Name into hashtables and then calls Rescan. Rescan pairs
 * left objects with right ones by name, adds right objects that have no left match, and passes
 * each pair to CreateRow, which computes the change info and drops rows hidden by the static
 * MMMergeDlg flags. Selecting a row writes the XML of both objects into the two text boxes.
 * Double-clicking a row on the ViewSchemes page raises OnOpenObjectDetails.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using BellaTra;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace AlfaDesign.MMMerge
{
    public class ObjectsTabPage : UserControl
    {
        string objType = "";
        AlfaGrid mainGrid;
        AlfaGrid attrGrid;
        /// <summary>
        /// After the constructor these are never null, and every element is expected to be an
        /// IDefAttributes.
        /// </summary>
        IList leftArray;
        IList rightArray;
        /// <summary>
        /// Maps Name to the first object with that name in its list; later duplicates are skipped,
        /// so a lookup by name always returns the first one.
        /// </summary>
        Hashtable leftHash = new Hashtable();
        Hashtable rightHash = new Hashtable();

        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer1;
        private Panel mainPanel;
        private Panel attrPanel;
        private SplitContainer splitContainer2;
        private TextBox leftTextBox;
        private TextBox rightTextBox;

        /// <summary>
        /// Raised only from OnDoubleClickRow, and only on the page named "ViewSchemes".
        /// </summary>
        public event MergeHandler OnOpenObjectDetails;

        public ObjectsTabPage(string aName, IList leftArray, IList rightArray)
        {
            InitializeComponent();

            mainGrid = new AlfaGrid();
            mainGrid.Dock = DockStyle.Fill;
            mainPanel.Controls.Add(mainGrid);
            mainGrid.OnSelectRow += new DataSetSelectEventHandler(OnSelectObject);
            mainGrid.OnMasterMouseDblClick += new MasterDblClickEventHandler(OnDoubleClickRow);

            attrGrid = new AlfaGrid();
            attrGrid.Dock = DockStyle.Fill;
            attrPanel.Controls.Add(attrGrid);
            AlfaDataSet ds2 = new AlfaDataSet();
            ds2.AddColumn("Name", AlfaValueType.String, true);
            ds2.AddColumn("LeftValue", AlfaValueType.String, true);
            ds2.AddColumn("RightValue", AlfaValueType.String, true);
            ds2.Info = new AlfaDataSetInfo();
            ds2.Info.CreateColInfo(Tr.Translate("Name"), ds2.GetColIndex("Name"));
            ds2.Info.CreateColInfo(Tr.Translate("Left Value"), ds2.GetColIndex("LeftValue"));
            ds2.Info.CreateColInfo(Tr.Translate("Right Value"), ds2.GetColIndex("RightValue"));
            attrGrid.SetDataSet(ds2);

            this.objType = aName;
            // Name keeps the untranslated aName because OnDoubleClickRow compares it with
            // "ViewSchemes"; only Text is translated.
            this.Name = aName;
            this.Text = Tr.Translate(aName);
            this.leftArray = leftArray;
            this.rightArray = rightArray;
            // Null lists are replaced by empty arrays so the loops and Rescan can read Count
            // without null checks.
            if (this.leftArray == null)
            {
                this.leftArray = new AlfaObjectArray();
            }
            if (this.rightArray == null)
            {
                this.rightArray = new AlfaObjectArray();
            }

            // The cast throws InvalidCastException for an element that is not IDefAttributes. With
            // two objects named "A", only the first is stored.
            for (int i = 0; i < this.leftArray.Count; i++)
            {
                IDefAttributes o = (IDefAttributes)this.leftArray[i];
                if (!leftHash.ContainsKey(o.Name))
                {
                    leftHash.Add(o.Name, this.leftArray[i]);
                }
            }

            for (int i = 0; i < this.rightArray.Count; i++)
            {
                IDefAttributes o = (IDefAttributes)this.rightArray[i];
                if (!rightHash.ContainsKey(o.Name))
                {
                    rightHash.Add(o.Name, this.rightArray[i]);
                }
            }

            // Both hashtables must be filled before this call, because Rescan finds matches
            // through them.
            Rescan();
        }

        /// <summary>
        /// Rebuilds the whole dataset each time, so a repeat call applies the current MMMergeDlg
        /// hide flags.
        /// </summary>
        public void Rescan()
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, true);
            ds.AddColumn("Result", AlfaValueType.String, true);
            ds.AddColumn("LeftUpdate", AlfaValueType.DateTime, true);
            ds.AddColumn("RightUpdate", AlfaValueType.DateTime, true);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
            ds.Info.CreateColInfo(Tr.Translate("Comparison Result"), ds.GetColIndex("Result"));
            ds.Info.CreateColInfo(Tr.Translate("Left Last Update"), ds.GetColIndex("LeftUpdate"));
            ds.Info.CreateColInfo(Tr.Translate("Right Last Update"), ds.GetColIndex("RightUpdate"));

            // Every left object is a candidate row. rObj is null when no right object has the same
            // name.
            for (int i = 0; i < leftArray.Count; i++)
            {
                IDefAttributes lObj = (IDefAttributes)leftArray[i];
                IDefAttributes rObj = (IDefAttributes)rightHash[lObj.Name];
                CreateRow(ds, lObj, rObj);
            }

            // Only right objects without a left match are added here, so matched names are not
            // listed twice. Example: left {A, B} and right {B, C} give rows A (left only), B
            // (both) and C (right only).
            for (int i = 0; i < rightArray.Count; i++)
            {
                IDefAttributes rObj = (IDefAttributes)rightArray[i];
                IDefAttributes lObj = (IDefAttributes)leftHash[rObj.Name];
                if (lObj == null)
                {
                    CreateRow(ds, lObj, rObj);
                }
            }

            // Sorting after both passes mixes right-only rows in among the others by name instead
            // of leaving them at the end.
            ds.SortByColumn("Name");
            mainGrid.SetDataSet(ds);

            AlfaResizeableForm.ForceResize(this);
        }

        /// <summary>
        /// One of the two arguments may be null, depending on which pass of Rescan calls it.
        /// </summary>
        private void CreateRow(AlfaDataSet ds, IDefAttributes leftObj, IDefAttributes rightObj)
        {
            AlfaMMObjectChangesInfo ci = null;
            // Assembly infos are compared with the flag set to false. A result of Identical is
            // then changed to Different when the LastModified values differ.
            if ((leftObj is AlfaMetaModelAssemblyInfo) || (rightObj is AlfaMetaModelAssemblyInfo))
            {
                ci = AlfaMMObjectChangesInfo.Create(leftObj, rightObj, false);
                if (ci.State == AlfaMMObjectChangesInfo.States.Identical)
                {
                    AlfaMetaModelAssemblyInfo lobj = (AlfaMetaModelAssemblyInfo)leftObj;
                    AlfaMetaModelAssemblyInfo robj = (AlfaMetaModelAssemblyInfo)rightObj;
                    if (lobj.LastModified != robj.LastModified)
                    {
                        ci.State = AlfaMMObjectChangesInfo.States.Different;
                    }
                }
            }
            else
            {
                // POConfigurations is cleared on the listed objects themselves before the
                // comparison, so that property plays no part in the result.
                if (leftObj is AlfaViewScheme)
                {
                    ((AlfaViewScheme)leftObj).POConfigurations = null;
                }
                if (rightObj is AlfaViewScheme)
                {
                    ((AlfaViewScheme)rightObj).POConfigurations = null;
                }
                ci = AlfaMMObjectChangesInfo.Create(leftObj, rightObj, true);
            }
            // A hidden state returns before a row exists, so the object does not appear in the
            // grid and cannot be selected.
            if ((MMMergeDlg.HideLeftOnly) && (ci.State == AlfaMMObjectChangesInfo.States.LeftOnly))
            {
                return;
            }
            if ((MMMergeDlg.HideRightOnly) && (ci.State == AlfaMMObjectChangesInfo.States.RightOnly))
            {
                return;
            }
            if ((MMMergeDlg.HideIdentical) && (ci.State == AlfaMMObjectChangesInfo.States.Identical))
            {
                return;
            }

            AlfaDataSetRow row = ds.AddEmptyRow();
            // OnSelectObject reads the Caption from this Tag to find the objects again.
            row.Tag = ci;
            row.Values[ds.GetColIndex("Name")].Set(ci.Caption);
            if (ci.ObjectType == typeof(AlfaMetaModelAssemblyInfo))
            {
                if (leftObj != null)
                {
                    row.Values[ds.GetColIndex("LeftUpdate")].Set(((AlfaMetaModelAssemblyInfo)leftObj).LastModified);
                }
                if (rightObj != null)
                {
                    row.Values[ds.GetColIndex("RightUpdate")].Set(((AlfaMetaModelAssemblyInfo)rightObj).LastModified);
                }
            }
            else
            {
                // Objects that do not implement IIxviDexInfo leave their date cell unset.
                if (leftObj is IIxviDexInfo)
                {
                    row.Values[ds.GetColIndex("LeftUpdate")].Set(((IIxviDexInfo)leftObj).TechInfo.TechLastUpdate);
                }
                if (rightObj is IIxviDexInfo)
                {
                    row.Values[ds.GetColIndex("RightUpdate")].Set(((IIxviDexInfo)rightObj).TechInfo.TechLastUpdate);
                }
            }

            // Kept, on a white background, for any state that is not one of the four cases below.
            string txt = Tr.Translate("Different or Identical");
            Color cr = Color.White;
            switch (ci.State)
            {
                case AlfaMMObjectChangesInfo.States.LeftOnly:
                    cr = Color.Yellow;
                    txt = Tr.Translate("Left Only");
                    break;
                case AlfaMMObjectChangesInfo.States.RightOnly:
                    cr = Color.Yellow;
                    txt = Tr.Translate("Right Only");
                    break;
                case AlfaMMObjectChangesInfo.States.Identical:
                    cr = Color.LightGray;
                    txt = Tr.Translate("Identical");
                    break;
                case AlfaMMObjectChangesInfo.States.Different:
                    cr = Color.Red;
                    txt = Tr.Translate("Different");
                    break;
                default:
                    break;
            }
            row.Values[ds.GetColIndex("Result")].Set(txt);
            // Text stays black and the background colour comes from the state.
            row.RowInfo = new AlfaDataSetRowInfo(Color.Black, cr);
        }

        protected void OnSelectObject(int iRow, int iCol)
        {
            AlfaDataSet ds = mainGrid.DataSet;
            AlfaDataSetRow row = ds.Rows[iRow];
            // When the Tag is not change info, the Tag itself is used as the lookup key.
            object key = row.Tag;
            if (row.Tag is AlfaMMObjectChangesInfo)
            {
                key = ((AlfaMMObjectChangesInfo)row.Tag).Caption;
            }

            // Hashtable returns null for a missing key, so one side can be null;
            // SetAttributeDataSet then leaves that box empty.
            IDefAttributes leftObj = (IDefAttributes)leftHash[key];
            IDefAttributes rightObj = (IDefAttributes)rightHash[key];
            SetAttributeDataSet(leftObj, rightObj);
        }

        private void SetAttributeDataSet(IDefAttributes leftObj, IDefAttributes rightObj)
        {
            // Clearing first means a side missing from the new selection does not keep the
            // previous object's XML.
            this.leftTextBox.Text = "";
            this.rightTextBox.Text = "";
            if (leftObj != null)
            {
                // The object must implement ITorlafenXmlSerializable, or this cast throws.
                this.leftTextBox.Text = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)leftObj);
            }
            if (rightObj != null)
            {
                this.rightTextBox.Text = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)rightObj);
            }
            AlfaResizeableForm.ForceResize(this);
        }

        private void OnDoubleClickRow()
        {
            AlfaDataSet Adata = mainGrid.DataSet;
            AlfaIntArray indexes = Adata.SelectedIndexes;
            // Nothing happens when no row is selected. Otherwise only the first selected index is
            // used.
            if (indexes.Count == 0)
            {
                return;
            }
            AlfaDataSetRow row = Adata.Rows[indexes[0]];
            string aObjectName = Adata.GetString(indexes[0], "Name");

            // The object type is passed as "ViewScheme" with the row's Name cell. Nothing is
            // raised when there are no subscribers.
            if ((this.Name == "ViewSchemes") && (this.OnOpenObjectDetails != null))
            {
                OnOpenObjectDetails("ViewScheme", aObjectName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The top panel holds the main grid. The bottom panel holds a second split with the left
        /// and right XML boxes side by side.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new SplitContainer();
            this.mainPanel = new Panel();
            this.attrPanel = new Panel();
            this.splitContainer2 = new SplitContainer();
            this.leftTextBox = new TextBox();
            this.rightTextBox = new TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.attrPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.mainPanel);
            this.splitContainer1.Panel2.Controls.Add(this.attrPanel);
            this.splitContainer1.Size = new Size(531, 463);
            this.splitContainer1.SplitterDistance = 291;
            this.splitContainer1.TabIndex = 0;
            // 
            // mainPanel
            // 
            this.mainPanel.Dock = DockStyle.Fill;
            this.mainPanel.Location = new Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new Size(531, 291);
            this.mainPanel.TabIndex = 0;
            // 
            // attrPanel
            // 
            this.attrPanel.Controls.Add(this.splitContainer2);
            this.attrPanel.Dock = DockStyle.Fill;
            this.attrPanel.Location = new Point(0, 0);
            this.attrPanel.Name = "attrPanel";
            this.attrPanel.Size = new Size(531, 168);
            this.attrPanel.TabIndex = 0;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.leftTextBox);
            this.splitContainer2.Panel2.Controls.Add(this.rightTextBox);
            this.splitContainer2.Size = new Size(531, 168);
            this.splitContainer2.SplitterDistance = 254;
            this.splitContainer2.TabIndex = 0;
            // 
            // leftTextBox
            // 
            this.leftTextBox.Dock = DockStyle.Fill;
            this.leftTextBox.Location = new Point(0, 0);
            this.leftTextBox.Multiline = true;
            this.leftTextBox.Name = "leftTextBox";
            this.leftTextBox.ScrollBars = ScrollBars.Both;
            this.leftTextBox.Size = new Size(254, 168);
            this.leftTextBox.TabIndex = 1;
            // 
            // rightTextBox
            // 
            this.rightTextBox.Dock = DockStyle.Fill;
            this.rightTextBox.Location = new Point(0, 0);
            this.rightTextBox.Multiline = true;
            this.rightTextBox.Name = "rightTextBox";
            this.rightTextBox.ScrollBars = ScrollBars.Both;
            this.rightTextBox.Size = new Size(273, 168);
            this.rightTextBox.TabIndex = 0;
            // 
            // ObjectsTabPage
            // 
            this.Controls.Add(this.splitContainer1);
            this.Name = "ObjectsTabPage";
            this.Size = new Size(531, 463);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.attrPanel.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
