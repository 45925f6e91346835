/*
 * A modal editor for the class list of a view scheme, opened through the AlfaIDEditor interface.
 * The host sets Descriptor and Property before EditValue, because the EditValue setter uses them
 * to fetch the scheme and then runs Init, which builds the grids and the first table. The left
 * grid is a two-level tree: each class, or class-with-stereotype, entry shows its assigned
 * settings and excluded flag, and its subrows list the candidate settings. Selecting a subrow
 * opens that settings object in the property grid, and edits there are pushed to the view manager
 * at once. When the form closes, row change flags decide whether the scheme is marked changed, and
 * the scheme is always handed back to the descriptor.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using BellaTra;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace AlfaDesign
{
    public class AlfaClassSettingsDlg : System.Windows.Forms.Form, AlfaIDEditor
    {
        private IWindowsFormsEditorService edSvc = null;
        private AlfaObjDescriptor descriptor;
        private AlfaObjPropDescriptor property;
        private System.Windows.Forms.Button btnCancel;
        private Panel panel1;
        private Panel mainPanel;
        private Panel panel2;
        private SplitContainer split;
        private ComboBox classComboBox;
        private ComboBox configComboBox;
        private Label classLabel;
        private Label label1;
        private System.ComponentModel.Container components;
        private AlfaGrid dsGrid;
        private AlfaPropertyGrid propGrid;
        private AlfaModelSource ms;
        private AlfaViewManager vm;
        private AlfaViewScheme viewScheme;
        /// <summary>
        /// Set to true by GetChanges when any grid row reports Changed; nothing here sets it back
        /// to false, so once set it stays set for the life of the dialog.
        /// </summary>
        private bool bChanged = false;

        /// <summary>
        /// RescanDataSet parses these names back from the combo box text with Enum.Parse, so the
        /// names double as the displayed labels.
        /// </summary>
        public enum ClassGroup { All, Semantic, System, Artifact, ITClass, Public, Protected, Private }
        public enum ConfigGroup { All, Assigned, Default, Excluded }
        
		public AlfaClassSettingsDlg(AlfaModelSource aMS)
		{
            ms = aMS;
			InitializeComponent();

            // In expand mode the class group cannot be chosen; RescanDataSet forces Semantic in
            // that mode whatever is selected.
            if (ms.ExpandManager.IsExpand)
            {
                classComboBox.Visible = false;
                classLabel.Visible = false;
            }

		}

        /// <summary>
        /// Returns the constructor argument until Init runs, and after that the runtime
        /// environment's model source.
        /// </summary>
        public AlfaModelSource ModelSource { get { return this.ms; } }

        private void Init()
        {
            dsGrid = new AlfaGrid();
            dsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            dsGrid.OnSelectRow += new DataSetSelectEventHandler(OnSelectRow);
            dsGrid.OnToggleDataSetRow += new ToggleDataSetRowEventHandler(OnToggleDataSetRow);
            split.Panel1.Controls.Add(dsGrid);

            // The property grid and, two lines below, ms and vm all come from
            // AlfaRunTimeEnv.ModelSource, replacing the source passed to the constructor.
            propGrid = new AlfaPropertyGrid(AlfaRunTimeEnv.ModelSource);
            propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            split.Panel2.Controls.Add(propGrid);

            this.ms = AlfaRunTimeEnv.ModelSource;
            this.vm = ms.ViewManager;

            // The form title is a format string with one placeholder, so viewScheme must be set
            // before Init; the EditValue setter does this.
            this.Text = string.Format(this.Text, viewScheme.Name);

            AddClassGroups();
            AddConfigGroups();
            // Setting SelectedItem can raise SelectedIndexChanged and so a rescan; RescanDataSet
            // returns early while configComboBox still has no selection.
            this.classComboBox.SelectedItem = ClassGroup.Artifact;
            this.configComboBox.SelectedItem = ConfigGroup.All;

            // Builds the table explicitly once both combo boxes have a selection.
            RescanDataSet();
        }
        bool AlfaIDEditor.ReadOnly
        {
            // Always reports editable; the setter discards the value.
            get { return false; }
            set { }
        }
        IWindowsFormsEditorService AlfaIDEditor.Service
        {
            get { return edSvc; }
            set {  edSvc = value; }
        }
        AlfaObjDescriptor AlfaIDEditor.Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }
        AlfaObjPropDescriptor AlfaIDEditor.Property
        {
            get { return property; }
            set { property = value; }
        }
        object AlfaIDEditor.EditValue
        {
            // The getter returns the scheme's Classes collection, not the scheme object that the
            // setter receives.
            get { return viewScheme.Classes; }
            set
            {
                // Needs descriptor and property to be set already; Init then rebuilds every
                // control's contents from this scheme.
                viewScheme = (AlfaViewScheme)descriptor.GetObjectForEditor(property, value);
                Init();
            }
        }
        public bool IsChanged { get { return bChanged; } }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaClassSettingsDlg));
            btnCancel = new Button();
            panel1 = new Panel();
            mainPanel = new Panel();
            split = new SplitContainer();
            panel2 = new Panel();
            classComboBox = new ComboBox();
            classLabel = new Label();
            label1 = new Label();
            configComboBox = new ComboBox();
            panel1.SuspendLayout();
            mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)split).BeginInit();
            split.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(617, 8);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(80, 25);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Close";
            // 
            // panel1
            // 
            panel1.Controls.Add(btnCancel);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 510);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(708, 48);
            panel1.TabIndex = 3;
            // 
            // mainPanel
            // 
            mainPanel.Controls.Add(split);
            mainPanel.Controls.Add(panel2);
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new System.Drawing.Point(0, 0);
            mainPanel.Name = "mainPanel";
            mainPanel.Size = new System.Drawing.Size(708, 510);
            mainPanel.TabIndex = 4;
            // 
            // split
            // 
            split.Dock = DockStyle.Fill;
            split.Location = new System.Drawing.Point(0, 60);
            split.Name = "split";
            split.Size = new System.Drawing.Size(708, 450);
            split.SplitterDistance = 236;
            split.TabIndex = 1;
            // 
            // panel2
            // 
            panel2.Controls.Add(classComboBox);
            panel2.Controls.Add(classLabel);
            panel2.Controls.Add(label1);
            panel2.Controls.Add(configComboBox);
            panel2.Dock = DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(708, 60);
            panel2.TabIndex = 0;
            // 
            // classComboBox
            // 
            classComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            classComboBox.FormattingEnabled = true;
            classComboBox.Location = new System.Drawing.Point(254, 25);
            classComboBox.Name = "classComboBox";
            classComboBox.Size = new System.Drawing.Size(205, 21);
            classComboBox.TabIndex = 3;
            classComboBox.SelectedIndexChanged += new EventHandler(OnChangeClassGroup);
            // 
            // classLabel
            // 
            classLabel.AutoSize = true;
            classLabel.Location = new System.Drawing.Point(251, 9);
            classLabel.Name = "classLabel";
            classLabel.Size = new System.Drawing.Size(97, 13);
            classLabel.TabIndex = 2;
            classLabel.Text = "Select Class Group";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(145, 13);
            label1.TabIndex = 1;
            label1.Text = "Select Type of Class Settings";
            // 
            // configComboBox
            // 
            configComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            configComboBox.FormattingEnabled = true;
            configComboBox.Location = new System.Drawing.Point(15, 25);
            configComboBox.Name = "configComboBox";
            configComboBox.Size = new System.Drawing.Size(205, 21);
            configComboBox.TabIndex = 0;
            configComboBox.SelectedIndexChanged += new EventHandler(OnChangeClass);
            // 
            // TorlafenClassSettingsDlg
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(708, 558);
            Controls.Add(mainPanel);
            Controls.Add(panel1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "AlfaClassSettingsDlg";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "The class settings for the view scheme \'{0}\'";
            Closed += new EventHandler(OnClose);
            panel1.ResumeLayout(false);
            mainPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)split).EndInit();
            split.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);

		}

        protected void AddClassGroups()
        {
            this.classComboBox.Items.Clear();

            // Developers get all eight groups. Other users get only Semantic, which is also
            // preselected.
            if (this.ms.ExpandManager.IsDeveloper)
            {
                this.classComboBox.Items.Add(ClassGroup.All);
                this.classComboBox.Items.Add(ClassGroup.Artifact);
                this.classComboBox.Items.Add(ClassGroup.ITClass);
                this.classComboBox.Items.Add(ClassGroup.Semantic);
                this.classComboBox.Items.Add(ClassGroup.System);
                this.classComboBox.Items.Add(ClassGroup.Private);
                this.classComboBox.Items.Add(ClassGroup.Protected);
                this.classComboBox.Items.Add(ClassGroup.Public);
            }
            else
            {
                this.classComboBox.Items.Add(ClassGroup.Semantic);
                this.classComboBox.SelectedItem = ClassGroup.Semantic;
            }            
        }
        protected void AddConfigGroups()
        {
            this.configComboBox.Items.Clear();
            this.configComboBox.Items.Add(ConfigGroup.All);
            this.configComboBox.Items.Add(ConfigGroup.Assigned);
            this.configComboBox.Items.Add(ConfigGroup.Default);
            this.configComboBox.Items.Add(ConfigGroup.Excluded);
        }
 
        /// <summary>
        /// Toggles the row in the grid's current data set; before the first scan there is no data
        /// set and the call does nothing.
        /// </summary>
        protected void OnToggleDataSetRow(int iRow)
        {
            if (dsGrid.DataSet != null)
            {
                dsGrid.DataSet.ToggleRow(iRow);
            }
        }
        private void RescanDataSet()
        {
            // Returns without building while either selection is empty, which can happen during
            // Init's first SelectedItem assignment.
            if (classComboBox.SelectedItem == null || configComboBox.SelectedItem == null)
                return;
            string cgrp = classComboBox.SelectedItem.ToString();
            ClassGroup classGroup = (ClassGroup)Enum.Parse(typeof(ClassGroup), cgrp);
            // Expand mode overrides the parsed class group, matching the combo box that the
            // constructor hid.
            if (ms.ExpandManager.IsExpand) classGroup = ClassGroup.Semantic;

            cgrp = configComboBox.SelectedItem.ToString();
            ConfigGroup configGroup = (ConfigGroup)Enum.Parse(typeof(ConfigGroup), cgrp);

            AlfaStrArray names = new AlfaStrArray();

            // The first five groups ask the model source for names by base class. Private,
            // Protected and Public scan ms.Classes instead, adding each matching class name
            // followed by one "Name:Stereotype" entry per stereotype; for example, a private class
            // Order with stereotypes A and B adds Order, Order:A and Order:B.
            switch(classGroup)
            {
                case ClassGroup.All:
                    names = ms.GetAllClassNames(true);
                    break;
                case ClassGroup.Artifact:
                    names = ms.GetAllSubClassesNames("Artifact", true);
                    break;
                case ClassGroup.ITClass:
                    names = ms.GetAllSubClassesNames("ITClass", true);
                    break;
                case ClassGroup.Semantic:
                    names = ms.GetAllSubClassesNames("SEMANTICCLASS", true);
                    break;
                case ClassGroup.System:
                    names = ms.GetAllSubClassesNames("SYSTEMCLASS", true);
                    break;
                case ClassGroup.Private:
                    for(int k = 0; k < ms.Classes.Count; k++)
                    {
                        if(ms.Classes[k].IsPrivate)
                        {
                            names.Add(ms.Classes[k].Name);
                            for(int m = 0; m < ms.Classes[k].Stereotypes.Count; m++)
                            {
                                names.Add(ms.Classes[k].Name + ":" + ms.Classes[k].Stereotypes[m].Name);
                            }
                        }
                    }
                    break;
                case ClassGroup.Protected:
                    for (int k = 0; k < ms.Classes.Count; k++)
                    {
                        if (ms.Classes[k].IsProtected())
                        {
                            names.Add(ms.Classes[k].Name);
                            for (int m = 0; m < ms.Classes[k].Stereotypes.Count; m++)
                            {
                                names.Add(ms.Classes[k].Name + ":" + ms.Classes[k].Stereotypes[m].Name);
                            }
                        }
                    }
                    break;
                case ClassGroup.Public:
                    for (int k = 0; k < ms.Classes.Count; k++)
                    {
                        if (ms.Classes[k].IsPublic())
                        {
                            names.Add(ms.Classes[k].Name);
                            for (int m = 0; m < ms.Classes[k].Stereotypes.Count; m++)
                            {
                                names.Add(ms.Classes[k].Name + ":" + ms.Classes[k].Stereotypes[m].Name);
                            }
                        }
                    }
                    break;
            }
            names.Sort();


            // A two-level tree: level one is one row per name entry, and level two holds the
            // candidate settings for that entry.
            AlfaDataSet ds = new AlfaDataSet();
            ds.Info = new AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = false;
            ds.IsTree = true;
            ds.Info.TreeLevel = 2;

            ds.AddColumn("Class", AlfaValueType.String, false);
            ds.AddColumn("Settings", AlfaValueType.String, false);
            ds.AddColumn("Excluded", AlfaValueType.Boolean, false);

            ds.Info.CreateColInfo("Class", 0);
            ds.Info.CreateColInfo("Settings", 1);
            ds.Info.CreateColInfo("Excluded", 2);

            for (int i = 0; i < names.Count; i++)
            {
                string stereotype = "";
                // Only the returned name is used to find the class; the stereotype filled through
                // the ref argument narrows the settings lookup further down.
                string name = AlfaClass.ParseClassName(names[i], ref stereotype);
                AlfaClass aClass = ms.FindClassByName(name);
                // Entries are skipped when the class is unknown, has no table, or is hidden while
                // expand mode is on.
                if (aClass == null) continue;
                if (!aClass.HasTable) continue;
                if (ms.ExpandManager.IsExpand && aClass.Visibility == Visibility.Hidden) continue;

                AlfaClassSettings settings = null;
                bool isExcluded = false;
                // The customization is looked up by the full entry, including any stereotype
                // suffix, not by the parsed class name.
                AlfaClassCstm cstm = viewScheme.GetClassCustomization(names[i]);
                if (cstm != null)
                {
                    settings = ms.ViewManager.GetClassSettings(cstm);
                    isExcluded = cstm.IsExcluded_1015;
                }

                // Filters
                switch(configGroup)
                {
                    // Assigned keeps rows that have settings and are not excluded, Default keeps
                    // rows that have no settings and are not excluded, and Excluded keeps only
                    // excluded rows; All keeps everything. For example, a row that has settings
                    // and is excluded appears only under All and Excluded.
                    case ConfigGroup.Assigned:
                        if (settings == null || isExcluded) continue;
                        break;
                    case ConfigGroup.Default:
                        if (settings != null || isExcluded) continue;
                        break;
                    case ConfigGroup.Excluded:
                        if (!isExcluded) continue;
                        break;
                    default:
                        break;
                }

                // The gray parent row holds the entry name, the assigned settings name (left blank
                // if none) and the excluded flag.
                AlfaDataSetRow r1 = ds.AddEmptyRow();
                r1.RowInfo = new AlfaDataSetRowInfo();
                r1.RowInfo.BgColor = Color.LightGray;
                r1.Values[0].Set(names[i]);
                if (settings != null) r1.Values[1].Set(settings.Name);
                r1.Values[2].Set(isExcluded);
                r1.CreateCellInfo(2, false);

                // The drop-down list for the Settings cell starts with an empty entry, followed by
                // one entry per candidate settings name, in the same order as the subrows.
                AlfaDataSet dropDS = new AlfaDataSet();

                dropDS.AddColumn("Name", AlfaValueType.String, false);

                AlfaDataSetRow rr = dropDS.AddEmptyRow();
                rr.Values[0].Set("");

                AlfaClassSettingsArray array = new AlfaClassSettingsArray();
                // Fills the array with the view manager's settings that match this class name and
                // stereotype, then sorts it.
                vm.ClassSettingsArray.FindByClass(name, stereotype, array);
                array.Sort();
                for (int j = 0; j < array.Count; j++)
                {
                    AlfaClassSettings st2 = (AlfaClassSettings)array[j];

                    AlfaDataSetRow r2 = r1.CreateSubRow();
                    r2.Values[1].Set(st2.Name);
                    // OnSelectRow depends on this Tag to tell settings subrows apart from parent
                    // rows.
                    r2.Tag = st2;

                    rr = dropDS.AddEmptyRow();
                    rr.Values[0].Set(st2.Name);
                }
                r1.CreateCellInfo(1, dropDS);

                
            }

            // The grid's Init flag stays true while the data set is swapped and the layout is
            // rebuilt, and is cleared before the refresh.
            dsGrid.Init = true;
            dsGrid.DataSet = ds;
            dsGrid.CreateGridLayout();
            dsGrid.Init = false;
            dsGrid.Refresh();
        }

        private void OnChangeClassGroup(object sender, EventArgs e)
        {
            // Change flags are collected before the rescan, which replaces the data set and loses
            // its rows' Changed state.
            GetChanges();
            RescanDataSet();
        }
        private void OnChangeClass(object sender, EventArgs e)
        {
            GetChanges();
            RescanDataSet();
        }
        /// <summary>
        /// An index outside the data set, or a row whose Tag is not a settings object, clears the
        /// property grid.
        /// </summary>
        private void OnSelectRow(int iRow, int iCol)
        {
            if(iRow >= 0 && iRow < dsGrid.DataSet.Count) 
            {
                AlfaDataSetRow r = dsGrid.DataSet[iRow];
                if(r.Tag is AlfaClassSettings)
                {
                    AlfaClassSettings settings = (AlfaClassSettings)r.Tag;

                    AlfaClassSettingsDescriptor d = new AlfaClassSettingsDescriptor(propGrid, settings);
                    propGrid.SelectedObject = d;

                    // A new descriptor and a new handler are created on each selection of a
                    // settings row.
                    d.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnClassSettingsChanged);
                    return;
                }
            }
            propGrid.SelectedObject = null;
        }
        /// <summary>
        /// Settings edits take effect at once through the view manager and flag the expand manager.
        /// This does not depend on bChanged or on the dialog closing.
        /// </summary>
        private void OnClassSettingsChanged(object sender, AlfaDEventArgs e)
        {
            AlfaClassSettings settings = (AlfaClassSettings)e.Descriptor.BaseObject;

            vm.ChangeObject(settings);
            ms.ExpandManager.Changed = true;
        }
        /// <summary>
        /// Only raises bChanged when some row has changed; it never lowers it, so earlier changes
        /// still count after a rescan.
        /// </summary>
        private void GetChanges()
        {
            if (dsGrid.DataSet == null) return;

            for (int i = 0; i < dsGrid.DataSet.Count; i++)
            {
                AlfaDataSetRow r = dsGrid.DataSet[i];

                if (r.Changed)
                {
                    bChanged = true;
                }
            }
        }
        /// <summary>
        /// Runs when the form has closed. The scheme's tech info and change registration are
        /// updated only if a row changed, but the scheme is always passed back through
        /// SetObjectFromEditor. Any exception is shown as an error message instead of being thrown.
        /// </summary>
        private void OnClose(object sender, EventArgs e)
        {
            try
            {
                GetChanges();

                if (this.bChanged)
                {
                    viewScheme.TechInfo.ChangeTechInfo();
                    vm.ChangeObject(viewScheme);
                    ms.ExpandManager.Changed = true;
                }

                descriptor.SetObjectFromEditor(property, viewScheme);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }
    }
}
