/*
 * Edits one AlfaViewScheme inside the design manager. The upper grid is a tree built by
 * SetClassesCstm: one grey row per class that has at least one AlfaClassSettings, tagged with the
 * scheme's AlfaClassCstm, and one child row per setting with a Usage checkbox that picks which
 * setting the AlfaClassCstm names. The lower grid, built by SetObjectsCstm, lists the scheme's
 * items with their kind. Selecting a row hands its tag to the shared property grid through a
 * descriptor, and edits from that descriptor or the toolbar are recorded through
 * ViewManager.ChangeObject and ExpandManager.Changed. Toolbar button enabling is refreshed on
 * every Application.Idle until the handle is destroyed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using AlfaCore;
using PrideRen;
using QuanoLix;
using BellaTra;
using ZendeLin;

namespace AlfaDesign
{
	/// <summary>
	/// Editor for one view scheme. The upper grid is a tree of class rows, each tagged with a
	/// TorlafenClassCstm, whose children are tagged with a TorlafenClassSettings. The lower grid
	/// lists the scheme's items.
	/// </summary>
	public class ViewSchemeDesigner : System.Windows.Forms.UserControl, IDesignWindow
	{
		//-------
		private AlfaDesignManager designManager;
		/// <summary>
		/// The scheme being edited; the AlfaClassCstm and item tags on grid rows come from it, and
		/// its Changed flag drives the trailing "*" in GetDocumentCaption.
		/// </summary>
		AlfaViewScheme viewScheme;

		AlfaGrid classGrid;
		AlfaGrid objGrid;
        DesignObjectInfo baseObject;

        /// <summary>
        /// Grid settings copied from the previous class data set at the start of SetClassesCstm and
        /// applied to the rebuilt one, so a rebuild carries the grid's state over; null on the
        /// first build.
        /// </summary>
        AlfaDataSetSettings classDSSet = null;

        private System.Windows.Forms.Panel mainPanel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList treeImageList;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolStrip toolStripCstm;
		private System.Windows.Forms.Panel classGridPanel;
        private System.Windows.Forms.ToolStrip toolStripClsSet;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.Panel objGridPanel;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private AlfaDesignToolButton btnCreateClsSet;
        private AlfaDesignToolButton btnDeleteClsSet;
        private AlfaDesignToolButton btnDeleteCstm;
		//-------

		enum Modes
		{
			Class,
			View,
			ObjectView,
			Presentation,
			Report,
			Explorer
		}

		//---------
		public ViewSchemeDesigner(AlfaDesignManager aDesignManager, AlfaViewScheme vs)
		{
			// Both grids are created here rather than in InitializeComponent, so the
			// designer-built panels must exist before the grids are added to them.
			InitializeComponent();

			designManager = aDesignManager;
			viewScheme = vs;

			classGrid = new AlfaGrid();
			classGrid.Dock = DockStyle.Fill;
			classGrid.OnToggleDataSetRow += new ToggleDataSetRowEventHandler(OnToggleClassDataSetRow);
			classGrid.OnCellChanged += new CellchangedEventHandler(OnClassesCellChanged);
			classGrid.OnSelectRow += new DataSetSelectEventHandler(OnSelectClassRow);
			classGridPanel.Controls.Add(classGrid);

			objGrid = new AlfaGrid();
			objGrid.Dock = DockStyle.Fill;
			objGrid.OnSelectRow += new DataSetSelectEventHandler(OnSelectObjectRow);
			objGridPanel.Controls.Add(objGrid);

			
			// Fills both grids once at start; Rescan does not use its argument.
			Rescan(null);

			// Application.Idle is a static event, so DestroyHandle must remove this handler;
			// otherwise the control stays reachable and keeps being called after its window is
			// gone.
			Application.Idle += new EventHandler(IdleEventHandler);

			FormsTr.TranslateControl(this);
		}
		//---------
		protected override void DestroyHandle()
		{
			base.DestroyHandle();

			// A new delegate with the same target and method compares equal, so this removes the
			// handler added in the constructor.
			Application.Idle -= new EventHandler(IdleEventHandler);
		}
		//---------
		protected void IdleEventHandler(object sender, EventArgs e)
		{
            // Runs on every idle pass. Only AlfaDesignToolButton items are touched; the plain
            // export and rescan buttons keep their state. The design buttons have
            // OnEnableClassSetDataSetButton or OnEnableObjectCstmDataSetButton attached as Enabler
            // in InitializeComponent.
            for (int i = 0; i < toolStripClsSet.Items.Count; i++)
            {
                ToolStripItem item = toolStripClsSet.Items[i];
                if (item is AlfaDesignToolButton)
                    ((AlfaDesignToolButton)item).EnableButton();
            }

            for (int i = 0; i < toolStripCstm.Items.Count; i++)
            {
                ToolStripItem item = toolStripCstm.Items[i];
                if (item is AlfaDesignToolButton)
                    ((AlfaDesignToolButton)item).EnableButton();
            }
		}

		/// <summary>
		/// Performs the three steps that the cell and member change handlers and OnDeleteObjectCstm
		/// repeat inline: flag the scheme, register it with the view manager, and flag the expand
		/// manager.
		/// </summary>
		internal void SetChanges()
		{
			viewScheme.Changed = true;
			// для фиксации изменений
			designManager.ModelSource.ViewManager.ChangeObject(viewScheme);
		    designManager.ModelSource.ExpandManager.Changed = true;
		}

        public DesignObjectInfo BaseObject
        {
            get
            {
                return baseObject;
            }
            set
            {
                baseObject = value;
            }
        }
		
        #region IDesignWindow members

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// Appends "*" while the scheme has unsaved changes, so a scheme named Main reads "Main*".
        /// </summary>
        public string GetDocumentCaption()
        {
            string res = viewScheme.Name;
            if (viewScheme.Changed)
                res += "*";
            return res;
        }
        #endregion


		//-------------------
		public void Rescan(object anObj)
		{
			// Rebuilds both grids from the current scheme and view manager and then forces a
			// layout pass.
			SetClassesCstm();
			SetObjectsCstm();
			AlfaResizeableForm.ForceResize(null);
		}
		//-------------------
		private void SetClassesCstm()
		{
			// Rebuilds the class tree from scratch on each call. A class with no AlfaClassCstm in
			// the scheme gets a new one inserted into viewScheme.Classes even when it has no
			// settings and so gets no row; Changed is not set for that insertion.
			AlfaModelSource modelSource = AlfaRunTimeEnv.ModelSource;
			AlfaViewManager viewManager = modelSource.ViewManager;

			// The old data set's settings are taken before it is replaced; OnCreateClassSettings
			// and OnDeleteClassSettings rely on this by marking rows expanded or selected just
			// before calling here.
			if (classGrid.DataSet != null)
				classDSSet = classGrid.DataSet.GetSettings();
			else
				classDSSet = null;

			AlfaDataSet ds = new AlfaDataSet();
			ds.IsTree = true;
			ds.AddColumn("Name", AlfaValueType.String, true);
            ds.AddColumn("Usage", AlfaValueType.Boolean, true);

            ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
            ds.Info.CreateColInfo(Tr.Translate("Use in View Scheme"), ds.GetColIndex("Usage"));

			// With RowId tree info, rows are told apart by RowID, which each row below gets from
			// the hash code of its class or setting name.
			ds.TreeInfoType = DSTreeInfoType.RowId;

            AlfaStrArray classArray = modelSource.GetAllClassNames(true, !designManager.ModelSource.ExpandManager.IsDeveloper, false, false);

			// по умолчанию сортируем по именам
            classArray.Sort();

            for (int i = 0; i < classArray.Count; i++)
            {
				AlfaClassCstm cCstm = viewScheme.GetClassCustomization(classArray[i]);

				if (cCstm == null) // такие ситуации получаются после импорта кастомизации
				{
					// добавляем кастомизацию на отсутствующий класс в viewScheme
					cCstm = new AlfaClassCstm(classArray[i]);
					viewScheme.Classes[classArray[i]] = cCstm;
				}

				string stereotype = "";
                // Splits the full name into the returned class name and the stereotype written
                // through the ref argument; the settings lookup needs both.
                string clsName = AlfaClass.ParseClassName(classArray[i], ref stereotype);
				
				AlfaClassSettingsArray cSettings = new AlfaClassSettingsArray(); 
                viewManager.ClassSettingsArray.FindByClass(clsName, stereotype, cSettings);
				
				// Только те классы, для которых есть настройки
				if (cSettings.Count != 0)
                {
					AlfaDataSetRow newRow = ds.AddEmptyRow();
					newRow.Tag = cCstm;
					newRow.RowID = (int)classArray[i].GetHashCode();
					newRow.Values[ds.GetColIndex("Name")].Set(classArray[i]);
					newRow.RowInfo = new AlfaDataSetRowInfo();
					newRow.RowInfo.BgColor = Color.Gainsboro;

                    for(int j=0; j<cSettings.Count; j++)
                    {
                        AlfaClassSettings cSetting = cSettings[j];

                        AlfaDataSetRow clsSetRow = newRow.CreateSubRow();
                        clsSetRow.Tag = cSetting;
                        clsSetRow.RowID = (int)cSetting.Name.GetHashCode();
                        clsSetRow.Values[ds.GetColIndex("Name")].Set(cSetting.Name);
                        clsSetRow.RowInfo = new AlfaDataSetRowInfo();
                        
                        // Only child rows get an editable Usage cell. The box is checked when this
                        // setting's name equals the AlfaClassCstm's ClassSettings, so when setting
                        // names differ at most one child per class starts checked.
                        clsSetRow.CreateCellInfo(ds.GetColIndex("Usage"), false);
                        clsSetRow.Values[ds.GetColIndex("Usage")].Set(cSetting.Name.Equals(cCstm.ClassSettings));
                    }
                }
			}

            if (this.classDSSet != null)
                ds.ApplySettings(this.classDSSet);

            classGrid.SetDataSet(ds);
		}
		//--------------
		private void SetObjectsCstm()
		{
			// Rebuilds the flat item list on each call without saved grid settings, so the lower
			// grid's selection is not carried across rebuilds.
			AlfaDataSet ds = new AlfaDataSet();
			ds.Info = new AlfaDataSetInfo();

			ds.AddColumn("Name", AlfaValueType.String, true);
			ds.AddColumn("Type", AlfaValueType.String, true);

			ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
			ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("Type"));

			AlfaViewSchemeItemArray vsItemArray = viewScheme.Items.GetAsArray();

			for (int i = 0; i < vsItemArray.Count; i++)
			{
				AlfaViewSchemeItem vsItem = vsItemArray[i];

                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Tag = vsItem;

				row.Values[ds.GetColIndex("Name")].Set(vsItem.Name);

				string tp = "";
				// Types are tested in this order and the first match wins; an item of none of the
				// three types gets an empty Type.
				if (vsItem is AlfaObjectViewCstm)
					tp = "ObjectView";
                else if (vsItem is AlfaViewCstm)
					tp = "ViewDef";
                else if (vsItem is AlfaPresObjectCstm)
                    tp = "PresentationObject";

				row.Values[ds.GetColIndex("Type")].Set(tp);
			}

			objGrid.SetDataSet(ds);
		}
		//--------------
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Every resize asks AlfaResizeableForm to run its layout again.
			AlfaResizeableForm.ForceResize(null);			
		}
		//---------
		protected void OnToggleClassDataSetRow(int iRow)
		{
			// Expands or collapses a tree row; does nothing while the grid or its data set is not
			// set.
			if (classGrid != null)
				if (classGrid.DataSet != null)
					classGrid.DataSet.ToggleRow(iRow);
		}
		//-------
		private void OnClassesCellChanged(int iCol, int iRow, CellChangedEventArgs e)
		{
			// Reacts only to a child row tagged AlfaClassSettings whose parent is tagged
			// AlfaClassCstm; edits on class rows are ignored.
			AlfaDataSet ds = classGrid.DataSet;
			AlfaDataSetRow curRow = ds[iRow];

			if (!(curRow.Tag is AlfaClassSettings))
				return;

			if (curRow.Parent == null)
				return;
			if (!(curRow.Parent.Tag is AlfaClassCstm))
				return;

			AlfaClassSettings cSetting = (AlfaClassSettings)curRow.Tag;
			AlfaClassCstm cCstm = (AlfaClassCstm)curRow.Parent.Tag;

			// Checking the box makes the parent AlfaClassCstm name this setting; unchecking sets
			// ClassSettings to an empty string, leaving the class with no chosen setting.
			bool enable = curRow.GetBool(ds.GetColIndex("Usage"));
            if (enable)
                cCstm.ClassSettings = cSetting.Name;
            else
                cCstm.ClassSettings = ""; ;

			viewScheme.Changed = true;
			designManager.ModelSource.ViewManager.ChangeObject(viewScheme);
		    designManager.ModelSource.ExpandManager.Changed = true;

			// Сбрасываем все остальные подклассы
			AlfaDataSetRowArray childs = new AlfaDataSetRowArray();
            // Collects the parent's rows minus the changed row and the parent, leaving the
            // siblings. Example: class Order with children A and B, B checked; checking A sets
            // ClassSettings to "A" and clears B's box. Unchecking A leaves the siblings untouched.
            curRow.Parent.GetAllChildRows(childs);
			childs.Remove(curRow);
			childs.Remove(curRow.Parent);

			if (enable)
			{
				for (int i = 0; i < childs.Count; i++)
				{
					childs[i].Values[ds.GetColIndex("Usage")].Set(!enable);
				}
			}

			// The data set values were changed directly, so the grid is repainted to show them.
			classGrid.Refresh();
		}
		//--------------
		protected void OnSelectClassRow(int iRow, int iCol)
		{
			// Row indexes outside the data set, including negative ones, are ignored.
			if (iRow >= 0 && iRow < classGrid.DataSet.Count)
			{
				AlfaDataSetRow row = classGrid.DataSet[iRow];
				SetPropertyGridObject(row.Tag);				
			}
		}
		//--------------
		protected void OnSelectObjectRow(int iRow, int iCol)
		{
			if (iRow >= 0 && iRow < objGrid.DataSet.Count)
			{
				AlfaDataSetRow row = objGrid.DataSet[iRow];
				SetPropertyGridObject(row.Tag);				
			}
		}
		//-------------
		// Определяем при активации редактора, что будет являться объектом установленным по умолчанию
		private void OnEnter(object sender, System.EventArgs e)
		{
			// Entering the editor blanks the property grid caption and leaves no object selected.
			SetPropertyGridObject(null);
		}
		//------------
		private void OnLeave(object sender, System.EventArgs e)
		{
		}
		//------------
		private void SetPropertyGridObject(object anObj)
		{
			// изменяем подпись над Property Grid'ом 
            designManager.SetGridCaption("");
			// очищаем текущий объект из Property Grid'a, т.к. при переоткрытии редактора выделяется заново объект класса и сбрасывает установленный по умолчанию
            designManager.PropertyGrid.SelectedObject = null;
            designManager.PropertyGrid.Refresh();

			// Picks a descriptor by the tag's type: class rows, setting rows and item rows each
			// get their own descriptor class; any other object, including null, leaves the grid
			// empty.
			AlfaObjDescriptor descriptor = null;

			if (anObj is AlfaClassCstm)
			{
				AlfaClassCstm theObj = (AlfaClassCstm)anObj;

                designManager.SetGridCaption(theObj.Name);

				descriptor = new AlfaClassCstmDDescriptor(designManager.PropertyGrid, theObj);
			}
			else if (anObj is AlfaClassSettings)
			{
				AlfaClassSettings theObj = (AlfaClassSettings)anObj;

                designManager.SetGridCaption(theObj.Name);

				descriptor = new AlfaClassSettingsDescriptor(designManager.PropertyGrid, theObj);
			}
			else if (anObj is AlfaViewSchemeItem)
			{
				AlfaViewSchemeItem theObj = (AlfaViewSchemeItem)anObj;

                designManager.SetGridCaption(theObj.Name);

				descriptor = new AlfaViewSchemeItemDDescriptor(designManager.PropertyGrid, theObj);
			}

			// Если дескриптор установлен - устанавливаем объект и подписываемся на событие изменения дескриптора.
			if (descriptor != null)
			{
				// Each selection builds a fresh descriptor and subscribes to it, so edits made in
				// the property grid come back through OnSelectedNodeMemberChanged and
				// OnSelectedNodeMethodChanged.
				descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnSelectedNodeMemberChanged);
				descriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnSelectedNodeMethodChanged);
                designManager.PropertyGrid.SelectedObject = descriptor;
			}
		}
		//---------
		private void OnSelectedNodeMemberChanged(object sender, AlfaDEventArgs args)
		{
			// Dispatches on the edited object's type: an AlfaClassCstm marks the scheme changed,
			// while rendering options and AlfaClassSettings mark the setting itself changed, as
			// settings are registered with the view manager on their own.
			object obj = args.Descriptor.BaseObject;

			if (obj is AlfaClassCstm)
			{
				// так как алгоритм сравнения работает по имени
				// класса все получилось очень просто
				// в классах сравнении при проверке равенства объектов происходит проверка
				// равенства ссылок и выскакивает ошибка повторного добавления объекта
				// в коллекцию
				AlfaClassCstm clsCstm = (AlfaClassCstm)obj;
				// Puts the customization back into viewScheme.Classes when the scheme has no entry
				// under its name.
				if (viewScheme.GetClassCustomization(clsCstm.Name) == null)
					viewScheme.Classes[clsCstm.Name] = clsCstm;

				viewScheme.Changed = true;
				designManager.ModelSource.ViewManager.ChangeObject(viewScheme);
				designManager.ModelSource.ExpandManager.Changed = true;
			}
			else if (obj is AlfaGuiScheme.EditorRenderingOptioins)
			{
                // Rendering options have no change tracking of their own. The change is recorded
                // on the TorlafenClassSettings of the parent descriptor, which must be of that
                // type.
                AlfaClassSettings clsSet = args.Descriptor.Parent.BaseObject as AlfaClassSettings;
				
                clsSet.Changed = true;
				designManager.ModelSource.ViewManager.ChangeObject(clsSet);
				designManager.ModelSource.ExpandManager.Changed = true;
			}
            else if (obj is AlfaClassSettings)
            {
                AlfaClassSettings theObj = obj as AlfaClassSettings;

                theObj.Changed = true;
                designManager.ModelSource.ViewManager.ChangeObject(theObj);
                designManager.ModelSource.ExpandManager.Changed = true;
            }
		}
		//-----------
		private void OnSelectedNodeMethodChanged(object sender, AlfaDEventArgs args)
		{
			// Method edits are recorded only for AlfaClassSettings; edits on other descriptors are
			// not marked as changes here.
			object obj = args.Descriptor.BaseObject;

			if (obj is AlfaClassSettings)
			{
				AlfaClassSettings theObj = obj as AlfaClassSettings;

                theObj.Changed = true;
				designManager.ModelSource.ViewManager.ChangeObject(theObj);
				designManager.ModelSource.ExpandManager.Changed = true;
			}
		}
		//------------
		private void OnExportClassSettings(object sender, EventArgs e)
		{
			try
			{
				// Writes the class grid's current data set to an .xls file chosen by the user;
				// cancelling the dialog returns without writing, and any failure is shown in an
				// error box.
				SaveFileDialog saveDlg = new SaveFileDialog();
				saveDlg.Filter = Tr.Translate("Excel files") + "(*.xls)|*.xls";
				saveDlg.RestoreDirectory = true;
				DialogResult dlgResult = saveDlg.ShowDialog();
				saveDlg.Dispose();

				if (dlgResult != DialogResult.OK)
					return;

				string filename = saveDlg.FileName;

                PORenderSettings resultViewerParams = new PORenderSettings();
                resultViewerParams.ExportType = AlfaExportType.Export;
                AlfaDataSetExcelWriter dsWriter = new AlfaDataSetExcelWriter(
                    AlfaRunTimeEnv.ModelSource, resultViewerParams);
                dsWriter.WriteXls(filename, classGrid.DataSet);
			}
            catch (Exception ex) 
            {
                AlfaGui.ShowError(this, ex);
            }
		}
		//------------
		private void OnCreateClassSettings(object sender, EventArgs e)
		{
			// Builds a new AlfaClassSettings for the class of the first selected row. Its name
			// comes from the view manager's unique-name helper, based on the class name or on
			// class name, "_" and stereotype; class Order with stereotype Web gives the base
			// "Order_Web". It becomes the default only when that class and stereotype have no
			// default yet.
			try
			{
				AlfaViewManager viewManager = AlfaRunTimeEnv.ModelSource.ViewManager;

				// Only the first selected row is used, and it must be a class row carrying a
				// TorlafenClassCstm. Any other tag makes the cast throw, and the catch below
				// reports it.
				AlfaIntArray rows = classGrid.DataSet.SelectedIndexes;

				AlfaDataSetRow parentRow = classGrid.DataSet[rows[0]];
                AlfaClassCstm cCstm = (AlfaClassCstm)parentRow.Tag;

				string cClassName = "";
                string stereotype = "";
                cClassName = AlfaClass.ParseClassName(cCstm.Name, ref stereotype);

                AlfaClassSettings newClsSettings = new AlfaClassSettings();
                newClsSettings.ClassName = cClassName;
                newClsSettings.Stereotype = stereotype;
                if (stereotype == "")
                    newClsSettings.Name = viewManager.GetClassSettingsUniqueName(cClassName);
                else
                    newClsSettings.Name = viewManager.GetClassSettingsUniqueName(cClassName + "_" + stereotype);

                if (viewManager.ClassSettingsArray.FindDefaultByClass(cClassName, stereotype) == null)
                    newClsSettings.IsDefault = true;

				newClsSettings.Guid = AlfaGuid.New();

				// Outside developer mode new settings are made Protected and Visible; in developer
				// mode the constructor's values stay.
				if (!designManager.ModelSource.ExpandManager.IsDeveloper)
				{
					newClsSettings.Accessibility = AlfaAccessibility.Protected;
					// иначе не видны в Control Panel на клиентах
                    newClsSettings.Visibility = Visibility.Visible;
				}

				// The array is sorted again after the add, and ChangeObject registers the new
				// setting with the view manager.
				viewManager.ClassSettingsArray.Add(newClsSettings);
                viewManager.ClassSettingsArray.Sort();
				viewManager.ChangeObject(newClsSettings);
				designManager.ModelSource.ExpandManager.Changed = true;

				AlfaDataSetRow clsSetRow = parentRow.CreateSubRow();
				clsSetRow.Tag = newClsSettings;
				clsSetRow.Values[classGrid.DataSet.GetColIndex("Name")].Set(newClsSettings.Name);
				clsSetRow.RowInfo = new AlfaDataSetRowInfo();
                clsSetRow.CreateCellInfo(classGrid.DataSet.GetColIndex("Usage"), false);

				// Expanding the parent and selecting the new row on the current data set happens
				// before SetClassesCstm copies that data set's settings into the rebuilt tree.
				parentRow.IsExpanded = true;
				clsSetRow.IsSelected = true;
				SetClassesCstm();
				AlfaResizeableForm.ForceResize(this);
			}
			catch (Exception ex) 
            {
                AlfaGui.ShowError(this, ex);
            }
		}
		//------------
		private void OnDeleteClassSettings(object sender, EventArgs e)
		{
            try
            {
                // Removes every selected setting without asking, unlike OnDeleteObjectCstm; the
                // parent of the first selected row is kept so it can be selected again before the
                // tree is rebuilt.
                AlfaViewManager viewManager = designManager.ModelSource.ViewManager;

                AlfaDataSetRow parentRow = null;

                AlfaIntArray rows = classGrid.DataSet.SelectedIndexes;

                for (int i = 0; i < rows.Count; i++)
                {
                    AlfaDataSetRow clsSetRow = classGrid.DataSet[rows[i]];
                    AlfaClassSettings clsSettings = (AlfaClassSettings)clsSetRow.Tag;

                    if (parentRow == null)
                        parentRow = clsSetRow.Parent;

                    // A deleted setting is removed both from the settings array and from the view
                    // manager. Every selected row must carry a TorlafenClassSettings, otherwise
                    // the cast throws and the catch below reports it.
                    viewManager.ClassSettingsArray.Remove(clsSettings);
                    viewManager.RemoveObject(clsSettings);
                }

                // The scheme's own Changed flag is not set here; the change is recorded through
                // the view manager and the expand manager.
                designManager.ModelSource.ExpandManager.Changed = true;

                if (parentRow != null)
                    parentRow.IsSelected = true;

                SetClassesCstm();
                AlfaResizeableForm.ForceResize(this);
            }
			catch (Exception ex) 
            {
                AlfaGui.ShowError(this, ex);
            }
		}
		//------------
		private void OnEnableClassSetDataSetButton(ToolStripItem aToolStripButton)
		{
            try
            {
                // With no selected rows the button is disabled. Otherwise each selected row is
                // tested in turn and the last row with a known tag decides: a class row enables
                // only the create button, a setting row enables only the delete button, and that
                // only in developer mode or when the setting is public. Example: selecting a
                // public setting enables delete and disables create.
                AlfaIntArray rows = classGrid.DataSet.SelectedIndexes;

                if (rows.Count == 0)
                {
                    aToolStripButton.Enabled = false;
                    return;
                }

                for (int i = 0; i < rows.Count; i++)
                {
                    AlfaDataSetRow row = classGrid.DataSet[rows[i]];

                    if (row.Tag is AlfaClassCstm)
                    {
                        aToolStripButton.Enabled = (aToolStripButton == btnCreateClsSet);

                    }
                    else
                    {
                        AlfaClassSettings clsSet = row.Tag as AlfaClassSettings;

                        if (clsSet != null)
                        {
                            aToolStripButton.Enabled = (aToolStripButton == btnDeleteClsSet) &&
								(AlfaRunTimeEnv.ModelSource.ExpandManager.IsDeveloper
								|| clsSet.IsPublic);
                        }
                    }
                }

            }
			catch (Exception ex) 
            {
                AlfaGui.ShowError(this, ex);
            }
		}
		
		//------------
		private void OnEnableObjectCstmDataSetButton(ToolStripItem aToolStripButton)
		{
            try
            {
                // Wired only to the delete-configuration button: disabled with no selection,
                // enabled when a selected row carries an AlfaViewSchemeItem.
                AlfaIntArray rows = objGrid.DataSet.SelectedIndexes;

                if (rows.Count == 0)
                {
                    aToolStripButton.Enabled = false;
                    return;
                }

                for (int i = 0; i < rows.Count; i++)
                {
                    AlfaDataSetRow row = objGrid.DataSet[rows[i]];

                    if (row.Tag is AlfaViewSchemeItem)
                    {
                        aToolStripButton.Enabled = (aToolStripButton == btnDeleteCstm);
                    }

                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
		}
		//------------
		private void OnExportObjectCustomizations(object sender, EventArgs e)
		{
			try
			{
				// Same export as for the class grid, applied to the item grid's data set.
				SaveFileDialog saveDlg = new SaveFileDialog();
				saveDlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls";
				saveDlg.RestoreDirectory = true;
				DialogResult dlgResult = saveDlg.ShowDialog();
				saveDlg.Dispose();

				if (dlgResult != DialogResult.OK)
					return;

                string filename = saveDlg.FileName;

                PORenderSettings resultViewerParams = new PORenderSettings();
                resultViewerParams.ExportType = AlfaExportType.Export;
                AlfaDataSetExcelWriter dsWriter = new AlfaDataSetExcelWriter(
                    AlfaRunTimeEnv.ModelSource, resultViewerParams);
                dsWriter.WriteXls(filename, objGrid.DataSet);
			}
			catch (Exception ex) 
            {
                AlfaGui.ShowError(this, ex);
			}
		}
		//------------
		private void OnDeleteObjectCstm(object sender, EventArgs e)
		{
			// The user must confirm before anything is removed.
			if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected configuration(s)?")))
				return;

			Cursor oldCursor = Cursor.Current;
			try
			{
				AlfaDataSet ds = objGrid.DataSet;
				if (ds == null)
					return;
                // Walks backwards so RemoveAt does not shift the indexes of rows still to be
                // visited; each selected item row is removed from both the scheme and the data
                // set.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    if (ds[i].IsSelected && ds[i].Tag is AlfaViewSchemeItem)
                    {
                        AlfaViewSchemeItem vs = (AlfaViewSchemeItem)ds[i].Tag;

                        viewScheme.Items.Remove(vs);
                        ds.Rows.RemoveAt(i);

                    }
                }

				// The scheme is marked changed even when no row was selected, and the grid is then
				// rebuilt from the scheme.
				viewScheme.Changed = true;
				designManager.ModelSource.ViewManager.ChangeObject(viewScheme);
		        designManager.ModelSource.ExpandManager.Changed = true;

				SetObjectsCstm();
				AlfaResizeableForm.ForceResize(this);

                this.Cursor = Cursors.Default;
			}
			catch(Exception ex)
			{
                this.Cursor = Cursors.Default;

				AlfaGui.ShowError(this, ex);
			}
		}
		//-------------
		private void OnRescanClasses(object sender, EventArgs e)
		{
			try
			{
				// Rebuilds only the class grid and then clears the property grid; the finally
				// block restores the cursor on success or error.
				Cursor = Cursors.WaitCursor;
				SetClassesCstm();
				AlfaResizeableForm.ForceResize(null);

				SetPropertyGridObject(null);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
		//------------
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer-created components, which include the image list.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        //------------
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewSchemeDesigner));
            this.mainPanel = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.classGridPanel = new System.Windows.Forms.Panel();
            this.toolStripClsSet = new System.Windows.Forms.ToolStrip();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.btnCreateClsSet = new BellaTra.AlfaDesignToolButton();
            this.btnDeleteClsSet = new BellaTra.AlfaDesignToolButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.objGridPanel = new System.Windows.Forms.Panel();
            this.toolStripCstm = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.btnDeleteCstm = new BellaTra.AlfaDesignToolButton();
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStripClsSet.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStripCstm.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.splitContainer1);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(739, 472);
            this.mainPanel.TabIndex = 0;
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
            this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBox1);
            this.splitContainer1.Size = new System.Drawing.Size(739, 472);
            this.splitContainer1.SplitterDistance = 210;
            this.splitContainer1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.classGridPanel);
            this.groupBox2.Controls.Add(this.toolStripClsSet);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(739, 210);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Object Class Configuration";
            // 
            // classGridPanel
            // 
            this.classGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.classGridPanel.Location = new System.Drawing.Point(3, 41);
            this.classGridPanel.Name = "classGridPanel";
            this.classGridPanel.Size = new System.Drawing.Size(733, 166);
            this.classGridPanel.TabIndex = 3;
            // 
            // toolStripClsSet
            // 
            this.toolStripClsSet.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.btnCreateClsSet,
            this.btnDeleteClsSet,
            this.toolStripButton4});
            this.toolStripClsSet.Location = new System.Drawing.Point(3, 16);
            this.toolStripClsSet.Name = "toolStripClsSet";
            this.toolStripClsSet.Size = new System.Drawing.Size(733, 25);
            this.toolStripClsSet.TabIndex = 0;
            this.toolStripClsSet.Text = "";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("ExportToExcel")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton2.ToolTipText = "Export to Excel";
            this.toolStripButton2.Click += new System.EventHandler(this.OnExportClassSettings);
            // 
            // btnCreateClsSet
            // 
            this.btnCreateClsSet.BriritorDevelopmentOnly = false;
            this.btnCreateClsSet.DesignWindow = null;
            this.btnCreateClsSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCreateClsSet.Image = ((System.Drawing.Image)(resources.GetObject("CreateClassSetting")));
            this.btnCreateClsSet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCreateClsSet.Name = "btnCreateClsSet";
            this.btnCreateClsSet.Size = new System.Drawing.Size(23, 22);
            this.btnCreateClsSet.ToolTipText = "Create Class Settings";
            this.btnCreateClsSet.Enabler += new BellaTra.DesignToolStripItemEnabler(this.OnEnableClassSetDataSetButton);
            this.btnCreateClsSet.Click += new System.EventHandler(this.OnCreateClassSettings);
            // 
            // btnDeleteClsSet
            // 
            this.btnDeleteClsSet.BriritorDevelopmentOnly = false;
            this.btnDeleteClsSet.DesignWindow = null;
            this.btnDeleteClsSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDeleteClsSet.Image = ((System.Drawing.Image)(resources.GetObject("DeleteClassSetting")));
            this.btnDeleteClsSet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeleteClsSet.Name = "btnDeleteClsSet";
            this.btnDeleteClsSet.Size = new System.Drawing.Size(23, 22);
            this.btnDeleteClsSet.ToolTipText = "Delete Class Settings";
            this.btnDeleteClsSet.Enabler += new BellaTra.DesignToolStripItemEnabler(this.OnEnableClassSetDataSetButton);
            this.btnDeleteClsSet.Click += new System.EventHandler(this.OnDeleteClassSettings);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Image = ((System.Drawing.Image)(resources.GetObject("Refresh")));
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton4.ToolTipText = "Rescan";
            this.toolStripButton4.Click += new System.EventHandler(this.OnRescanClasses);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.objGridPanel);
            this.groupBox1.Controls.Add(this.toolStripCstm);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(739, 258);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "View Configuration";
            // 
            // objGridPanel
            // 
            this.objGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objGridPanel.Location = new System.Drawing.Point(3, 41);
            this.objGridPanel.Name = "objGridPanel";
            this.objGridPanel.Size = new System.Drawing.Size(733, 214);
            this.objGridPanel.TabIndex = 3;
            // 
            // toolStripCstm
            // 
            this.toolStripCstm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.btnDeleteCstm});
            this.toolStripCstm.Location = new System.Drawing.Point(3, 16);
            this.toolStripCstm.Name = "toolStripCstm";
            this.toolStripCstm.Size = new System.Drawing.Size(733, 25);
            this.toolStripCstm.TabIndex = 1;
            this.toolStripCstm.Text = "";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("ExportToExcel")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.ToolTipText = "Export to Excel";
            this.toolStripButton1.Click += new System.EventHandler(this.OnExportObjectCustomizations);
            // 
            // btnDeleteCstm
            // 
            this.btnDeleteCstm.BriritorDevelopmentOnly = false;
            this.btnDeleteCstm.DesignWindow = null;
            this.btnDeleteCstm.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDeleteCstm.Image = ((System.Drawing.Image)(resources.GetObject("DeleteRed")));
            this.btnDeleteCstm.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeleteCstm.Name = "btnDeleteCstm";
            this.btnDeleteCstm.Size = new System.Drawing.Size(23, 22);
            this.btnDeleteCstm.ToolTipText = "Delete Selected Configuration(s)";
            this.btnDeleteCstm.Enabler += new BellaTra.DesignToolStripItemEnabler(this.OnEnableObjectCstmDataSetButton);
            this.btnDeleteCstm.Click += new System.EventHandler(this.OnDeleteObjectCstm);
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.White;
            this.treeImageList.Images.SetKeyName(0, "");
            this.treeImageList.Images.SetKeyName(1, "ClassSettingsPrivate");
            this.treeImageList.Images.SetKeyName(2, "ClassSettingsProtected");
            this.treeImageList.Images.SetKeyName(3, "ClassSettingsPublic");
            this.treeImageList.Images.SetKeyName(4, "ViewSchemePrivate");
            this.treeImageList.Images.SetKeyName(5, "ViewSchemeProtected");
            this.treeImageList.Images.SetKeyName(6, "ViewSchemePublic");
            this.treeImageList.Images.SetKeyName(7, "ClassPrivate");
            this.treeImageList.Images.SetKeyName(8, "ClassProtected");
            this.treeImageList.Images.SetKeyName(9, "ClassPublic");
            this.treeImageList.Images.SetKeyName(10, "ClassCstm");
            // 
            // ViewSchemeDesigner
            // 
            this.Controls.Add(this.mainPanel);
            this.Name = "ViewSchemeDesigner";
            this.Size = new System.Drawing.Size(739, 472);
            this.Enter += new System.EventHandler(this.OnEnter);
            this.Leave += new System.EventHandler(this.OnLeave);
            this.mainPanel.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.toolStripClsSet.ResumeLayout(false);
            this.toolStripClsSet.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStripCstm.ResumeLayout(false);
            this.toolStripCstm.PerformLayout();
            this.ResumeLayout(false);

        }
	}
}
