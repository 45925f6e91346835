/*
 * Shows a modal form for building an ordered list of class names. A combo box offers candidate
 * names: the children of a SEMANTICCLASS or SYSTEMCLASS model class, or the classes reporting
 * IsPublic, all read from AlfaRunTimeEnv.ModelSource. Choosing a candidate appends it to the list
 * box, and Remove deletes the entries picked there. The host first sets EditValue through
 * AlfaIDEditor, which fills the combo box and copies the stored names into the list box. On an OK
 * close the Closed handler replaces editValue with a new array built from the list box, so the
 * host should read EditValue only after the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// Dialog that edits a list of class names. On OK the edit value becomes a new TorlafenStrArray
    /// in list box order.
    /// </summary>
    public class AlfaDTypeInfoEditor : System.Windows.Forms.Form, AlfaIDEditor
    {
        private System.ComponentModel.Container components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListBox lbxSelection;
        private System.Windows.Forms.ComboBox cmbClasses;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.RadioButton rbSemantic;
        private System.Windows.Forms.RadioButton rbSystem;

        private IWindowsFormsEditorService edSvc;
        private AlfaModelSource ms;
        private PrideRen.AlfaObjDescriptor descriptor = null;
        private PrideRen.AlfaObjPropDescriptor property   = null;
        private System.Windows.Forms.RadioButton rbPublic;
        /// <summary>
        /// Holds the host's object until an OK close swaps in a new AlfaStrArray; after Cancel the
        /// getter hands back the host's own object.
        /// </summary>
        private object editValue = null;

        public AlfaDTypeInfoEditor(AlfaModelSource aMS)
        {
            ms = aMS;
            InitializeComponent();
            // Remove stays disabled until SelectionChanged sees at least one selected entry.
            this.btnRemove.Enabled = false;
            // In expand mode only the radio state is set here; the combo box is filled by the
            // EditValue setter, which calls AddPublicClasses in the same mode.
            if (ms.ExpandManager.IsExpand) {
                rbSystem.Checked = false;
                this.rbSystem.Enabled = false;
                rbSemantic.Checked = false;
                rbPublic.Checked = true;
           }
        }
        public AlfaModelSource ModelSource
        {
            get { return ms;}
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDTypeInfoEditor));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbxSelection = new System.Windows.Forms.ListBox();
            this.cmbClasses = new System.Windows.Forms.ComboBox();
            this.btnRemove = new System.Windows.Forms.Button();
            this.rbSemantic = new System.Windows.Forms.RadioButton();
            this.rbSystem = new System.Windows.Forms.RadioButton();
            this.rbPublic = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(169, 479);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 24);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(263, 479);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // lbxSelection
            // 
            this.lbxSelection.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Left) 
                | AnchorStyles.Right)));
            this.lbxSelection.Location = new System.Drawing.Point(8, 86);
            this.lbxSelection.Name = "lbxSelection";
            this.lbxSelection.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbxSelection.Size = new System.Drawing.Size(332, 342);
            this.lbxSelection.TabIndex = 4;
            this.lbxSelection.SelectedIndexChanged += new System.EventHandler(this.SelectionChanged);
            // 
            // cmbClasses
            // 
            this.cmbClasses.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                | AnchorStyles.Right)));
            this.cmbClasses.Location = new System.Drawing.Point(8, 9);
            this.cmbClasses.Name = "cmbClasses";
            this.cmbClasses.Size = new System.Drawing.Size(332, 21);
            this.cmbClasses.Sorted = true;
            this.cmbClasses.TabIndex = 5;
            this.cmbClasses.SelectedIndexChanged += new System.EventHandler(this.OnAddClass);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(8, 51);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(69, 25);
            this.btnRemove.TabIndex = 6;
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new System.EventHandler(this.OnRemoveClass);
            // 
            // rbSemantic
            // 
            this.rbSemantic.Checked = true;
            this.rbSemantic.Location = new System.Drawing.Point(128, 34);
            this.rbSemantic.Name = "rbSemantic";
            this.rbSemantic.Size = new System.Drawing.Size(154, 26);
            this.rbSemantic.TabIndex = 7;
            this.rbSemantic.TabStop = true;
            this.rbSemantic.Text = "Semantic Classes";
            this.rbSemantic.Click += new System.EventHandler(this.OnSemanticClasses);
            // 
            // rbSystem
            // 
            this.rbSystem.Location = new System.Drawing.Point(128, 60);
            this.rbSystem.Name = "rbSystem";
            this.rbSystem.Size = new System.Drawing.Size(145, 26);
            this.rbSystem.TabIndex = 8;
            this.rbSystem.Text = "System Classes";
            this.rbSystem.Click += new System.EventHandler(this.OnSystemClasses);
            // 
            // rbPublic
            // 
            this.rbPublic.AutoSize = true;
            this.rbPublic.Location = new System.Drawing.Point(251, 39);
            this.rbPublic.Name = "rbPublic";
            this.rbPublic.Size = new System.Drawing.Size(93, 17);
            this.rbPublic.TabIndex = 9;
            this.rbPublic.TabStop = true;
            this.rbPublic.Text = "Public Classes";
            this.rbPublic.UseVisualStyleBackColor = true;
            this.rbPublic.Click += new System.EventHandler(this.OnPublicClasses);
            // 
            // TorlafenDTypeInfoEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(348, 509);
            this.Controls.Add(this.rbPublic);
            this.Controls.Add(this.rbSystem);
            this.Controls.Add(this.rbSemantic);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.cmbClasses);
            this.Controls.Add(this.lbxSelection);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaDTypeInfoEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Classes";
            this.Closed += new System.EventHandler(this.OnClose);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private void OnClose(object sender, System.EventArgs e)
        {
            // Items are copied in display order, so a list box showing "B" then "A" yields an
            // array holding "B" then "A".
            if (this.DialogResult == DialogResult.OK) {
                AlfaStrArray res = new AlfaStrArray();
                res.Clear();
                for (int i = 0; i < lbxSelection.Items.Count; i++) {
                    res.Add(lbxSelection.Items[i].ToString());
                }
                editValue = res;
            }
        }

        private void OnAddClass(object sender, System.EventArgs e)
        {
            // A SelectedIndex of -1 means nothing is chosen, and the guard skips that case.
            if (this.cmbClasses.SelectedIndex >= 0) {
                string clsName = (string) this.cmbClasses.Items[this.cmbClasses.SelectedIndex];
                // FindStringExact ignores case, so with "Foo" already listed, choosing "FOO" adds
                // nothing.
                if (lbxSelection.FindStringExact(clsName) < 0) {
                    lbxSelection.Items.Add(clsName);
                }
            }
        }
        private void SelectionChanged(object sender, System.EventArgs e)
        {
            // With MultiSimple selection, any count above zero enables Remove.
            if (lbxSelection.SelectedIndices.Count == 0) {
                this.btnRemove.Enabled = false;
            }
            else {
               this.btnRemove.Enabled = true; 
            }
        }

        private void OnRemoveClass(object sender, System.EventArgs e)
        {
            // Removal runs from the highest selected index down, because each RemoveAt shifts
            // every later item. With {1,3} selected, removing 3 and then 1 deletes both chosen
            // rows; removing 1 first would move the old item 3 to index 2.
            for (int i = lbxSelection.SelectedIndices.Count - 1; i >= 0; i--) {
                lbxSelection.Items.RemoveAt(lbxSelection.SelectedIndices[i]);
            }
        }

        private void OnSystemClasses(object sender, System.EventArgs e)
        {
            // If SYSTEMCLASS is not found, the combo box keeps its previous list even though the
            // radio button has changed.
            AlfaClass sysClass = AlfaRunTimeEnv.ModelSource.FindClassByName("SYSTEMCLASS");
            if (sysClass == null) {
                return;
            }
            this.cmbClasses.Items.Clear();
            AlfaClassArray cArr = new AlfaClassArray();
            // GetAllChildren fills cArr, and every child is offered, with no visibility check.
            sysClass.GetAllChildren(cArr);
            for (int i = 0; i < cArr.Count; i++) {
                this.cmbClasses.Items.Add(cArr[i].Name);
            }
        }

        private void OnSemanticClasses(object sender, System.EventArgs e)
        {
            AlfaClass semClass = AlfaRunTimeEnv.ModelSource.FindClassByName("SEMANTICCLASS");
            if (semClass == null) {
                return;
            }
            this.cmbClasses.Items.Clear();
            AlfaClassArray cArr = new AlfaClassArray();
            semClass.GetAllChildren(cArr);
            for (int i = 0; i < cArr.Count; i++) {
                // Hidden children are dropped only in expand mode; otherwise every child is
                // listed.
                if (!ms.ExpandManager.IsExpand || cArr[i].Visibility != Visibility.Hidden) {
                    this.cmbClasses.Items.Add(cArr[i].Name);
                }
            }
        }

        bool AlfaIDEditor.ReadOnly 
        {
            get { return false;}
            set { }
        }
        IWindowsFormsEditorService AlfaIDEditor.Service
        {
            get { return edSvc;}
            set { edSvc = value;}
        }

        PrideRen.AlfaObjDescriptor AlfaIDEditor.Descriptor
        {
            get { return descriptor; }
            set { descriptor = value;}
        }


        PrideRen.AlfaObjPropDescriptor AlfaIDEditor.Property
        {
            get { return property; }
            set { property = value;}
        }


        object AlfaIDEditor.EditValue
        {
            get { return editValue; }
            // Expects a non-null TorlafenStrArray; the cast at the end fails on any other type. If
            // SEMANTICCLASS is missing, the setter returns before the stored names reach the list
            // box.
            set { 
                editValue = value;
                AlfaModelSource modelSource = AlfaRunTimeEnv.ModelSource;
                if (ms.ExpandManager.IsExpand) {
                    AddPublicClasses();
                }
                else {
                    AlfaClass cls = modelSource.FindClassByName("SEMANTICCLASS");
                    if (cls == null) {
                        return;
                    }
                    AlfaClassArray cArr = new AlfaClassArray();
                    cls.GetAllChildren(cArr);
                    for (int i = 0; i < cArr.Count; i++) {
                        this.cmbClasses.Items.Add(cArr[i].Name);
                    } 
                }
                AlfaStrArray lbm = (AlfaStrArray) editValue;
                for (int i = 0; i < lbm.Count; i++) {
                    lbxSelection.Items.Add(lbm[i]);
                }

            }
        }
        /// <summary>
        /// Lists only classes flagged IsPublic, read from TorlafenRunTimeEnv.ModelSource.
        /// </summary>
        private void AddPublicClasses()
        {
            this.cmbClasses.Items.Clear();
            // This local ms hides the field, so the names come from the runtime model source
            // rather than the one given to the constructor.
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
            for (int i = 0; i < ms.Classes.Count; i++) {
                if (ms.Classes[i].IsPublic()) {
                    this.cmbClasses.Items.Add(ms.Classes[i].Name);
                }
            }
        }

        private void OnPublicClasses(object sender, System.EventArgs e)
        {
            AddPublicClasses();
        }



    } // class TorlafenDTypeInfoEditor 
} // namespace ZalsaLio
