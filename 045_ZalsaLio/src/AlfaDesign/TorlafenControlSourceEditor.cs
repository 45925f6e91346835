/*
 * Shows a modal WinForms dialog, used through the AlfaIDEditor interface, where the user picks a
 * control's source: a business function or explorer, a page view, a configured report or a data
 * workbench. Setting EditValue enables or disables the source-type radio buttons for the view
 * being edited, fills cmbSources through one of four loader handlers and preselects the current
 * value. Each loader clears the combo box and refills it with ControlSourceItem wrappers. When the
 * dialog closes with OK, OnClose turns the chosen item back into a string held in editValue. The
 * view-dependent filtering only takes effect if Descriptor is set before EditValue, since every
 * lookup reads the view from it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AlfaCore;
using AlfaCore.DataWorkbench;
using QuanoLix;
using PrideRen;
using ZendeLin;
using BellaTra;

namespace AlfaDesign {
    public class AlfaControlSourceEditor : Form,AlfaIDEditor {
        private Container components;
        private Button btnOk;
        private Button btnCancel;
        private ComboBox cmbSources;
        private IWindowsFormsEditorService edSvc;
        /// <summary>
        /// Model source passed to the constructor; used for ExpandManager and object-view lookups,
        /// while the list loaders read AlfaRunTimeEnv.ModelSource instead.
        /// </summary>
        private AlfaModelSource ms;
        private AlfaObjDescriptor descriptor;
        private AlfaObjPropDescriptor property;
        private GroupBox grpbxSourceType;
        private RadioButton rbReports;
        private RadioButton rbPO;
        private RadioButton rbViews;
        private Label lblSourceObject;
        private RadioButton rbWb;
        /// <summary>
        /// Holds the incoming value and, after an OK close, the resulting source string; the setter
        /// and SelectCurrentValue cast it to string.
        /// </summary>
        private Object editValue;

        public AlfaControlSourceEditor(AlfaModelSource aMS) {
            ms = aMS;
            InitializeComponent();
        }

        public AlfaModelSource ModelSource {
            get { return ms; }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// rbReports and rbPO load their lists on CheckedChanged, which also fires when code sets
        /// Checked or when a button loses its check. rbViews and rbWb load only on Click, so
        /// setting their Checked in code loads nothing and EditValue calls their loaders itself.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaControlSourceEditor));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmbSources = new System.Windows.Forms.ComboBox();
            this.grpbxSourceType = new System.Windows.Forms.GroupBox();
            this.rbReports = new System.Windows.Forms.RadioButton();
            this.rbPO = new System.Windows.Forms.RadioButton();
            this.rbViews = new System.Windows.Forms.RadioButton();
            this.lblSourceObject = new System.Windows.Forms.Label();
            this.rbWb = new System.Windows.Forms.RadioButton();
            this.grpbxSourceType.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(279, 190);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(81, 24);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnCancel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(378, 190);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(81, 24);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.cmbSources.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.cmbSources.Location = new System.Drawing.Point(12, 163);
            this.cmbSources.Name = "cmbSources";
            this.cmbSources.Size = new System.Drawing.Size(447, 21);
            this.cmbSources.TabIndex = 5;
            // 
            // grpbxSourceType
            // 
            this.grpbxSourceType.Controls.Add(this.rbWb);
            this.grpbxSourceType.Controls.Add(this.rbReports);
            this.grpbxSourceType.Controls.Add(this.rbPO);
            this.grpbxSourceType.Controls.Add(this.rbViews);
            this.grpbxSourceType.Location = new System.Drawing.Point(12, 8);
            this.grpbxSourceType.Name = "grpbxSourceType";
            this.grpbxSourceType.Size = new System.Drawing.Size(447, 125);
            this.grpbxSourceType.TabIndex = 10;
            this.grpbxSourceType.TabStop = false;
            this.grpbxSourceType.Text = "Source Type";
            // 
            // rbReports
            // 
            this.rbReports.AutoSize = true;
            this.rbReports.Location = new System.Drawing.Point(22, 46);
            this.rbReports.Name = "rbReports";
            this.rbReports.Size = new System.Drawing.Size(116, 17);
            this.rbReports.TabIndex = 12;
            this.rbReports.Text = "Configured Reports";
            this.rbReports.UseVisualStyleBackColor = true;
            this.rbReports.CheckedChanged += new EventHandler(OnReports);
            // 
            // rbPO
            // 
            this.rbPO.Checked = true;
            this.rbPO.Location = new System.Drawing.Point(22, 19);
            this.rbPO.Name = "rbPO";
            this.rbPO.Size = new System.Drawing.Size(228, 23);
            this.rbPO.TabIndex = 11;
            this.rbPO.TabStop = true;
            this.rbPO.Text = "Business Functions/Explorers";
            this.rbPO.CheckedChanged += new EventHandler(OnPresentationObjects);
            // 
            // rbViews
            // 
            this.rbViews.Location = new System.Drawing.Point(22, 67);
            this.rbViews.Name = "rbViews";
            this.rbViews.Size = new System.Drawing.Size(154, 26);
            this.rbViews.TabIndex = 10;
            this.rbViews.Text = "Page Views";
            this.rbViews.Click += new EventHandler(OnViews);
            // 
            // lblSourceObject
            // 
            this.lblSourceObject.AutoSize = true;
            this.lblSourceObject.Location = new System.Drawing.Point(15, 143);
            this.lblSourceObject.Name = "lblSourceObject";
            this.lblSourceObject.Size = new System.Drawing.Size(75, 13);
            this.lblSourceObject.TabIndex = 11;
            this.lblSourceObject.Text = "Source Object";
            // 
            // rbWb
            // 
            this.rbWb.Location = new System.Drawing.Point(22, 93);
            this.rbWb.Name = "rbWb";
            this.rbWb.Size = new System.Drawing.Size(154, 26);
            this.rbWb.TabIndex = 13;
            this.rbWb.Text = "Data Workbenches";
            this.rbWb.Click += new EventHandler(OnWorkbenches);
            // 
            // TorlafenControlSourceEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(471, 224);
            this.Controls.Add(this.lblSourceObject);
            this.Controls.Add(this.grpbxSourceType);
            this.Controls.Add(this.cmbSources);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaControlSourceEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Source";
            this.Closed += new EventHandler(OnClose);
            this.grpbxSourceType.ResumeLayout(false);
            this.grpbxSourceType.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Runs only when the dialog closed with OK; Cancel leaves editValue as it was set. A
        /// presentation is stored as its bare name, while views, reports and workbenches become
        /// view links. For example, a report named Sales becomes CreateViewLink(Report, "Sales").
        /// No selection stores an empty string, and an item of none of the four types leaves
        /// editValue unchanged.
        /// </summary>
        private void OnClose(object sender,EventArgs e) {
            if(DialogResult == DialogResult.OK) {
                if(cmbSources.SelectedItem != null) {
                    object rv = ((ControlSourceItem)cmbSources.SelectedItem).item;
                    AlfaViewDef view = rv as AlfaViewDef;
                    if(view != null) {
                        editValue = AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView,view.Name);
                    } else {
                        AlfaPresentationDef prd = rv as AlfaPresentationDef;
                        if(prd != null) {
                            editValue = prd.Name;    
                        } else {
                            AlfaReport rp = rv as AlfaReport;
                            if(rp != null) {
                                editValue = AlfaObjectDef.CreateViewLink(AlfaViewType.Report,rp.Name);
                            } else {
                                DataWorkbenchDef wb = rv as DataWorkbenchDef;
                                if(wb != null) {
                                    editValue = AlfaObjectDef.CreateViewLink(AlfaViewType.DataWorkbench,(string)wb.Name);
                                }
                            }
                        }
                    }
                } else {
                    editValue = "";
                }
            }
        }

        /// <summary>
        /// Lists every presentation from the view manager, then inserts the edited view's own
        /// presentation objects at index 0 one at a time. Those end up above the global ones in
        /// reverse order: objects A, B appear as B, A. Sorted is not reset here, so a list left
        /// sorted by OnReports or OnWorkbenches stays sorted.
        /// </summary>
        private void OnPresentationObjects(object sender,EventArgs e) {
            AlfaViewManager vm = AlfaRunTimeEnv.ModelSource.ViewManager;
            cmbSources.SelectedIndex = -1;
            cmbSources.Items.Clear();
            for(int i = 0; i < vm.Presentations.Count; i++) {
                ControlSourceItem csi = new ControlSourceItem(vm.Presentations[i].Name,"",vm.Presentations[i]);
                cmbSources.Items.Add(csi);
            }
            AlfaViewDef view = GetViewDef();
            if(view != null) {
                for(int i = 0; i < view.PresentationObjects.Count; i++) {
                    ControlSourceItem csi = new ControlSourceItem(view.PresentationObjects[i].Name,"",view.PresentationObjects[i]);
                    cmbSources.Items.Insert(0,csi);
                }
            }
        }

        /// <summary>
        /// Returns false when the class name is unknown to the runtime model. Otherwise returns
        /// true as soon as HasParent accepts any name from aClassNames.
        /// </summary>
        private bool HasBaseClass(AlfaStrArray aClassNames,string aClassName) {
            AlfaClass cls = AlfaRunTimeEnv.ModelSource.FindClassByName(aClassName);
            if(cls == null) {
                return false;
            }
            for(int i = 0;i < aClassNames.Count;i++) {
                if(cls.HasParent(aClassNames[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a control on a cockpit page, gathers page names from every object view with the
        /// cockpit's class name. It takes direct Page entries and the Page entries of referenced
        /// workspaces. Names that GetGraphicViewDef cannot resolve are skipped. Outside a cockpit
        /// it lists every view unfiltered.
        /// </summary>
        private void OnViews(object sender, EventArgs e) {
            AlfaViewManager vm = AlfaRunTimeEnv.ModelSource.ViewManager;
            cmbSources.SelectedIndex = -1;
            cmbSources.Items.Clear();
            string className = "";
            AlfaObjectViewDef ovd = GetObjectViewDef();
            if(ovd != null) {
                className = ovd.ClassName;
                AlfaStrArray vds = new AlfaStrArray();
                for(int i = 0;i < vm.ObjectViews.Count;i++) {
                    if(vm.ObjectViews[i].ClassName.Equals(className)) {
                        AlfaObjectViewDef liov = vm.ObjectViews[i];
                        for(int j = 0;j < liov.Entries.Count;j++) {
                            AlfaViewEntry entry = liov.Entries[j];
                            if(entry.Type == AlfaViewEntry.Types.Page) {
                                vds.Adjoin(entry.Name);
                            } 
                            if(entry.Type == AlfaViewEntry.Types.Workspace) {
                                AlfaWorkSpaceDef wsd = vm.GetWorkSpaceDef(entry.Name);
                                if(wsd != null) {
                                    for(int k = 0;k < wsd.Entries.Count;k++) {
                                        if(wsd.Entries[k].Type == AlfaViewEntry.Types.Page) {
                                            vds.Adjoin(wsd.Entries[k].Name);
                                        }
                                    }
                                }
                            } 
                        }
                    }
                }
                // Sorting the names before resolving them keeps the combo list in name order,
                // since Sorted is not set for views.
                vds.Sort();
                for(int i = 0;i < vds.Count;i++) {
                    AlfaViewDef vd = vm.GetGraphicViewDef(vds[i]);
                    if(vd != null) {
                        ControlSourceItem csi = new ControlSourceItem(vd.Name,vd.Caption,vd);
                        cmbSources.Items.Add(csi);
                    }
                }
            } else {
                for(int i = 0; i < vm.Views.Count; i++) {
                    ControlSourceItem csi = new ControlSourceItem(vm.Views[i].Name,vm.Views[i].Caption,vm.Views[i]);
                    cmbSources.Items.Add(csi);
                }
            }
        }

        /// <summary>
        /// Lists only reports that are not ExecuteOffline. On a cockpit, a report with base classes
        /// is kept only if the cockpit class has one of them as parent or equals ApplyToClass.
        /// Reports without base classes always pass. Example: className Order, BaseClasses
        /// [Document], ApplyToClass empty: shown only if Order has parent Document.
        /// </summary>
        private void OnReports(object sender,EventArgs e) {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
            cmbSources.Sorted = true;
            cmbSources.SelectedIndex = -1;
            cmbSources.Items.Clear();
            string className = "";
            AlfaObjectViewDef ovd = GetObjectViewDef();
            if(ovd != null) {
                className = ovd.ClassName;    
            }
            for(int i = 0; i < ms.ReportManager.Reports.Count;i++) {
                AlfaReport rpt = ms.ReportManager.Reports[i];
                if(!rpt.ExecuteOffline) {
                    if(!String.IsNullOrEmpty(className) && rpt.BaseClasses.Count > 0) {
                        if(!HasBaseClass(rpt.BaseClasses,className) && !rpt.ApplyToClass.Equals(className)) {
                            continue;    
                        }
                    }
                    ControlSourceItem csi = new ControlSourceItem(ms.ReportManager.Reports[i].Name,ms.ReportManager.Reports[i].Caption,ms.ReportManager.Reports[i]);
                    cmbSources.Items.Add(csi);
                }                
            }
        }

        /// <summary>
        /// Lists every data workbench, sorted by display text, without any class filtering.
        /// </summary>
        private void OnWorkbenches(object sender,EventArgs e) {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
            cmbSources.Sorted = true;
            cmbSources.SelectedIndex = -1;
            cmbSources.Items.Clear();
            for(int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count;i++) {
                DataWorkbenchDef wb = ms.DataWorkbenchManager.DataWorkbenches[i];
                ControlSourceItem csi = new ControlSourceItem(wb.Name,wb.Caption,wb);
                cmbSources.Items.Add(csi);                              
            }
        }

        /// <summary>
        /// Returns an object view only when the edited view is owned by an AlfaObjectCockpitDef. It
        /// resolves that cockpit's ObjectView name through the field ms, not the runtime model.
        /// </summary>
        private AlfaObjectViewDef GetObjectViewDef() {
            AlfaObjectViewDef od = null;
            AlfaViewDef vd = GetViewDef();
            if((vd != null) && (vd.OwnerTag is AlfaObjectCockpitDef)) {
                AlfaObjectCockpitDef cd = (AlfaObjectCockpitDef)(vd.OwnerTag);
                od = ms.ViewManager.GetObjectViewDef(cd.ObjectView);
            }
            return od;
        }

        /// <summary>
        /// Only an AlfaViewControlDescriptor carries a view; any other descriptor yields null,
        /// which turns off all cockpit, guide-page and report checks.
        /// </summary>
        private AlfaViewDef GetViewDef() {
            if(descriptor is AlfaViewControlDescriptor) {
                return ((AlfaViewControlDescriptor)descriptor).ViewDef;        
            } else {
                return null;    
            }
        }

        private bool IsGuidePage() {
            AlfaViewDef vd = GetViewDef();
            if((vd != null) && (vd.IsGuidePageView)) {
                return true;
            } else {
                return false;    
            }
        }

        private bool IsCockpit() {
            AlfaViewDef vd = GetViewDef();
            if((vd != null) && (vd.OwnerTag is AlfaObjectCockpitDef)) {
                return true;
            } else {
                return false;    
            }
        }



        private AlfaReport GetReport() {
            AlfaReport r = null;
            AlfaViewDef vd = GetViewDef();
            if((vd != null) && (vd.OwnerTag is AlfaReport)) {
                r = (AlfaReport)vd.OwnerTag;
            }
            return r;
        }

        /// <summary>
        /// Workbenches may be enabled only when the edited view is a guide page or a cockpit.
        /// </summary>
        private bool UseWorkbenches() {
            return IsGuidePage() || IsCockpit();
        }

        /// <summary>
        /// Splits editValue on ':'. A single part is matched directly against item names. With two
        /// parts the second is matched, so "A:B" selects the item named B. Three or more parts, or
        /// no match, leave SelectedIndex at -1.
        /// </summary>
        private void SelectCurrentValue() {
            AlfaStrArray ids = new AlfaStrArray((string)editValue,':');
            if(ids.Count == 1) {
                for(int i = 0;i < cmbSources.Items.Count;i++) {
                    if(((ControlSourceItem)cmbSources.Items[i]).name.Equals(ids[0])) {
                        cmbSources.SelectedIndex = i;
                        break;
                    }
                }
            } else if(ids.Count == 2) {
                for(int i = 0;i < cmbSources.Items.Count;i++) {
                    if(((ControlSourceItem)cmbSources.Items[i]).name.Equals(ids[1])) {
                        cmbSources.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Always reports editable; assignments are ignored.
        /// </summary>
        bool AlfaIDEditor.ReadOnly {
            get { return false; }
            set { }
        }

        IWindowsFormsEditorService AlfaIDEditor.Service {
            get { return edSvc; }
            set { edSvc = value;}
        }

        AlfaObjDescriptor AlfaIDEditor.Descriptor {
            get { return descriptor;}
            set { descriptor = value; }
        }

        AlfaObjPropDescriptor AlfaIDEditor.Property {
            get {return property;}
            set {property = value;}
        }

        /// <summary>
        /// The order matters: store the value, clear the list, adjust which source types are
        /// allowed, and only then load a list and select.
        /// </summary>
        object AlfaIDEditor.EditValue {
            get {return editValue;}
            set { 
                editValue = value;
                cmbSources.Items.Clear();
                // Restrictions apply only when ExpandManager.IsExpand is set. A cockpit view
                // disables presentations. A view owned by a report also disables them, forces
                // Reports checked and allows workbenches only for guide pages or cockpits.
                if(ms.ExpandManager.IsExpand) {
                    if((GetObjectViewDef() != null)) {
                        rbPO.Enabled = false;    
                    }
                    if((GetReport() != null)) {
                        rbPO.Enabled = false;
                        rbViews.Enabled = true;
                        rbWb.Enabled = UseWorkbenches();
                        // Setting Checked here already triggers OnReports through CheckedChanged.
                        rbReports.Checked = true;
                    }
                }
                // A null value loads nothing, so the combo box stays empty.
                if(editValue != null) {
                    // A blank value opens the first enabled source type in the order
                    // presentations, reports, views, workbenches.
                    if(String.IsNullOrWhiteSpace((string)editValue)) {
                        if(rbPO.Enabled) {
                            rbPO.Checked = true;
                            OnPresentationObjects(this,new EventArgs());
                        } else if(rbReports.Enabled) {
                            OnReports(this,new EventArgs());
                            rbReports.Checked = true;
                            SelectCurrentValue();
                        } else if(rbViews.Enabled) {
                            rbViews.Checked = true;
                            OnViews(this, new EventArgs());
                            SelectCurrentValue();
                        } else if(rbWb.Enabled) {
                            rbWb.Checked = true;
                            OnWorkbenches(this,new EventArgs());
                            SelectCurrentValue();
                        }
                    } else {
                        string csn = (value == null) ? "" : (string)value;
                        // Only a non-blank string containing ':' is parsed as a view link;
                        // anything else counts as None, meaning a plain presentation name.
                        AlfaViewType link = (!String.IsNullOrWhiteSpace(csn) && (csn.IndexOf(":") != -1)) ? AlfaObjectDef.ParseViewLink(ref csn) : AlfaViewType.None;
                        // If the radio button for the link's type is disabled, no list is loaded
                        // and the combo box stays empty.
                        switch(link) {
                            case AlfaViewType.None: {
                                if(rbPO.Enabled) {
                                    rbPO.Checked = true;
                                    OnPresentationObjects(this,new EventArgs());
                                    SelectCurrentValue();
                                }
                                break;
                            }
                            case AlfaViewType.GraphicView: {
                                if(rbViews.Enabled) {
                                    rbViews.Checked = true;
                                    OnViews(this, new EventArgs());
                                    SelectCurrentValue();
                                }
                                break;
                            }
                            case AlfaViewType.Report: {
                                if(rbReports.Enabled) {
                                    OnReports(this,new EventArgs());
                                    rbReports.Checked = true;
                                    SelectCurrentValue();    
                                }
                                break;
                            }
                            case AlfaViewType.DataWorkbench: {
                                if(rbWb.Enabled) {
                                    rbWb.Checked = true;
                                    OnWorkbenches(this,new EventArgs());
                                    SelectCurrentValue();
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Combo box entry pairing the display name and caption with the underlying model object that
    /// OnClose converts.
    /// </summary>
    class ControlSourceItem {
        public object item;
        public string name = "";
        public string caption = "";

        public ControlSourceItem(string aName,string aCaption,object anObj) {
            name = aName;
            caption = aCaption;
            item = anObj;
        }

        /// <summary>
        /// Shows "name - caption" when a caption exists, e.g. Sales and Monthly give "Sales -
        /// Monthly"; otherwise just the name.
        /// </summary>
        public override string ToString() {
            if(!String.IsNullOrEmpty(caption)) {
                return name + " - " + caption;
            } else {
                return name;
            }
        }

    }
}
