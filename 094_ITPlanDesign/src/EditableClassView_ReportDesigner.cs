/*
 * Runs a modal, three-tab designer that edits one EditableClassViewReportDef for a report: a query
 * grid on the data source tab, a column grid with a sort-by list on the layout tab, and an options
 * tree. Start checks that the report has a view and a root control, then shows the dialog. OnLoad
 * reads the definition from the root control's XmlDef and gives the same reportDef instance to the
 * query descriptor and the options control. The layout grid's data set and the lbSortBy items are
 * working copies. SaveLayout and SaveSortByList write them back into reportDef on refresh, on
 * leaving the layout tab, on Exclude all and on an OK close. An OK close checks consistency and
 * serializes reportDef back into XmlDef.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using BellaTra;
using ITPlan;
using ITPlanDesign.CustomReports;
using ITPlanSolution;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ITPlanDesign
{
    public partial class EditableClassView_ReportDesigner : ReportDesignerBase
    {
        /// <summary>
        /// Must equal the Name given to layoutTab in InitializeComponent, because tab changes and
        /// closing compare it against TabPage.Name.
        /// </summary>
        const string LayoutTabName = "layoutTab";

        /// <summary>
        /// Created in OnLoad rather than in InitializeComponent, so it is null until the form has
        /// loaded.
        /// </summary>
        AlfaGrid gridLayout;
        /// <summary>
        /// Root control of the report's view; its XmlDef holds the serialized reportDef, which is
        /// read in OnLoad and written in OnClosing.
        /// </summary>
        AlfaControlDef rootControlDef;
        /// <summary>
        /// Starts as an empty definition, so the dialog still works when the root control carries
        /// no XmlDef.
        /// </summary>
        EditableClassViewReportDef reportDef = new EditableClassViewReportDef();
        /// <summary>
        /// Kept for the life of the designer, so each opening of the group settings dialog starts
        /// from the previous choices.
        /// </summary>
        readonly EditableClassView_GroupSettingsData _groupSettings = new EditableClassView_GroupSettingsData();
        /// <summary>
        /// Name of the tab that was shown before the current Selected event. It starts empty, so
        /// the first switch is never treated as leaving the layout tab.
        /// </summary>
        string currentTabPageName = string.Empty;
        /// <summary>
        /// Stored on reportDef itself; it reads as false and ignores writes while reportDef is
        /// null.
        /// </summary>
        bool IsQueryChanged { get => reportDef != null && reportDef.IsQueryChangedDesignTime; set { if (reportDef != null) reportDef.IsQueryChangedDesignTime = value; } }

        public EditableClassView_ReportDesigner()
        {
            InitializeComponent();
            InitBase(queryGrid, null);
        }

        /// <summary>
        /// Used by Start; the model source and report go to the base constructor, and the form is
        /// then built the same way as with the parameterless constructor.
        /// </summary>
        EditableClassView_ReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
            : base(aMS, aReport)
        {
            InitializeComponent();
            InitBase(queryGrid, null);
        }

        /// <summary>
        /// Returns true for any dialog result except Cancel. With btnOK that result is OK, while
        /// btnCancel or the window's close box give Cancel.
        /// </summary>
        static public bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            // A report with no view name, or whose view lacks the root control, is rejected before
            // the form is built.
            if (aReport.View == "")
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            var viewDef = aReport.ViewDef;

            if (EditableClassViewReportHandler.GetRootControlDef(aReport.ViewDef.Controls) == null)
                throw new AlfaSolutionException(SolTr.Translate("The report root control was not found. The report definition is corrupted."));

            // The using block disposes the form after ShowDialog returns, so DialogResult is read
            // before disposal.
            using (EditableClassView_ReportDesigner rd = new EditableClassView_ReportDesigner(ms, aReport))
            {
                rd.ShowDialog(aParent);
                return rd.DialogResult != DialogResult.Cancel;
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // The layout grid is added and wired here, before any code that reads
            // gridLayout.DataSet runs.
            gridLayout = new AlfaGrid { Dock = DockStyle.Fill };
            gridPanelLayout.Controls.Add(gridLayout);
            gridLayout.OnSelectRow += OnSelectPropertyRow;
            gridLayout.OnCellChanged += OnPropertyRowCellChanged;

            // Falls back to creating the custom report view when the report has none yet.
            AlfaViewDef viewDef = alfaReport.ViewDef ?? alfaReport.CreateCustomReportView(ms);
            if (viewDef != null)
                rootControlDef = EditableClassViewReportHandler.GetRootControlDef(viewDef.Controls);
            // An empty XmlDef leaves reportDef as the blank instance created with the field.
            if (rootControlDef != null && !rootControlDef.XmlDef.IsEmptyOrNull())
                ((IAlfaXmlSerializable)reportDef).ReadXml("EditableClassViewReportDef", rootControlDef.XmlDef);

            // Cleared after the definition is read, so the first tab switch rescans only if the
            // flag is set again later.
            IsQueryChanged = false;
            queryGrid.ModelSource = ms;
            var rootDescr = new EditableClassViewReportQueryDescriptor(reportDef, queryGrid);
            rootDescr.OnMemberChangeEvent += OnReportQueryChanged;
            rootDescr.OnMethodChangeEvent += OnReportQueryChanged;
            queryGrid.SelectedObject = rootDescr;

            optionsControl.ms = ms;
            // The options control works on this same reportDef object, so its edits and the layout
            // tab's edits meet in one definition.
            optionsControl.reportDef = reportDef;
            optionsControl.RootNodeName = alfaReport.Name;
            optionsControl.FieldDefHasOptionsFunc = reportDef.FieldsWithOptionsFilter;
            optionsControl.PropGrid.ShowHelp += OnGridHelpRequested;

            // With no class name there is nothing to lay out, so the error text replaces the
            // layout panel and the grids are not built.
            if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(reportDef.ClassName))
            {
                SetErrorMessageVisible(Tr.TranslateMM("Please define correct query."));
                return;
            }
            try
            {
                // Any failure while building the dependent controls is shown in txtErrorsLayout
                // instead of aborting the load.
                ReInitializeDefinitionDependentControls(keepOptionsTreeSelection: false);
            }
            catch (Exception exc)
            {
                this.SetErrorMessageVisible(exc.Message);
            }
        }

        void OnReportQueryChanged(object sender, AlfaDEventArgs e)
        {
            queryGrid.Refresh();
        }

        void OnRefreshProperties(object sender, EventArgs e)
        {
            // Saves the user's current sort order and layout into reportDef first, so the rescan
            // and rebuild start from those edits.
            reportDef.SaveSortByList(lbSortBy.Items);
            reportDef.SaveLayout(gridLayout.DataSet);

            reportDef.RescanClassDefinition(ms);

            RescanClassProperties();
        }

        /// <summary>
        /// Derives the report's class from its query. When the class differs from the stored
        /// ClassName, the old definition belongs to another class, so it is reset before the new
        /// class is scanned.
        /// </summary>
        private void RescanClassProperties()
        {
            try
            {
                AlfaClass c = GetClassFromQuery(reportDef.Query);
                if (reportDef.ClassName != c.Name)
                {
                    reportDef.ResetReportDefinition();
                    reportDef.ClassName = c.Name;   
                    reportDef.RescanClassDefinition(ms);
                }

                ReInitializeDefinitionDependentControls(keepOptionsTreeSelection: false);
            }
            catch (Exception e)
            {
                // On failure the definition is emptied: ClassName is blanked, frozen columns go to
                // 0 and the combo box is cleared, leaving the error text visible.
                SetErrorMessageVisible(e.Message);
                reportDef.ResetReportDefinition();
                reportDef.ClassName = string.Empty;
                reportDef.NumberOfFrozenColumns = 0;
                cbxNumberOfFixedColumns.Items.Clear();
            }
        }

        /// <summary>
        /// Rebuilds every layout-tab control from reportDef and the class's design-mode property
        /// data set. SetLayoutButtonsState reads the new grid data, so it must run after
        /// InidLayoutGridControl.
        /// </summary>
        void InitLayoutPageControls()
        {
            AlfaDataSet props = reportDef.CreatePropsDataSet(ms, ms.FindClassByName(reportDef.ClassName), EditableClassViewReportDef.PropDataSetFillMode.Design);

            reportDef.CleanSortByList();

            InidLayoutGridControl(props);

            InitSortByControl(reportDef.SortBy);

            SetLayoutButtonsState();

            cbxNumberOfFixedColumns.Items.Clear();
            // Offers one choice per property, starting at zero. For example, 5 properties give the
            // items "0" to "4".
            cbxNumberOfFixedColumns.Items.AddRange(Enumerable.Range(0, props.Count).Select(n => n.ToString("0")).ToArray());
            cbxNumberOfFixedColumns.Text = reportDef.NumberOfFrozenColumns.ToString("0");
        }

        /// <summary>
        /// Detaches the old data set, then keeps Init true while the new one is attached and its
        /// layout built. A successful rebuild also hides any earlier error text.
        /// </summary>
        void InidLayoutGridControl(AlfaDataSet aPropsDs)
        {
            gridLayout.DataSet = null;
            gridLayout.Init = true;
            gridLayout.DataSet = aPropsDs;
            gridLayout.CreateGridLayout();
            gridLayout.Init = false;
            gridLayout.Refresh();

            SetQueryElementsVisible();
        }

        /// <summary>
        /// With MultiExtended selection SelectedIndex is the first selected item, so only that item
        /// decides the buttons. For 3 items with item 2 selected, Down is off and Up is on; with
        /// nothing selected the index is -1 and both are off.
        /// </summary>
        void SetSortByButtonsState()
        {
            int index = this.lbSortBy.SelectedIndex;
            btnSortPropDown.Enabled = index >= 0 && index < (this.lbSortBy.Items.Count - 1);
            btnSortPropUp.Enabled = index > 0;
        }

        /// <summary>
        /// The list holds only AlfaQueryProperty objects, which the rest of the class relies on
        /// when it casts its items.
        /// </summary>
        void InitSortByControl(IEnumerable<EditableClassViewReportDef.EditableClassViewFieldIdDef> aSortByList)
        {
            var items = lbSortBy.Items;
            items.Clear();
            items.AddRange(aSortByList.Select((fd) => fd.ToAlfaQueryProperty()).ToArray());

            SetSortByButtonsState();
        }

        /// <summary>
        /// The only caller is InidLayoutGridControl, so the layout panel comes back only after a
        /// grid rebuild.
        /// </summary>
        void SetQueryElementsVisible()
        {
            txtErrorsLayout.Visible = false;
            pnlLayout.Visible = true;
        }

        /// <summary>
        /// Hides the whole layout panel while the message shows; SetQueryElementsVisible reverses
        /// this.
        /// </summary>
        void SetErrorMessageVisible(string anErrotMessage)
        {
            txtErrorsLayout.Text = anErrotMessage;
            txtErrorsLayout.Visible = true;
            pnlLayout.Visible = false;
        }

        /// <summary>
        /// AQL text goes to the Briritor parser; any other text is run as native SQL.
        /// </summary>
        AlfaClass GetClassFromQuery(string aSql)
        {
            if (AlfaSqlParser.IsAQL(aSql))
                return GetClassFromBriritorQuery(aSql);
            return GetClassFromNativeQuery(aSql);
        }

        /// <summary>
        /// Parameters are filled with empty references before parsing. A standard query names its
        /// class by the search root; otherwise the search root name is an alias, which is looked up
        /// in ClassAliasList.
        /// </summary>
        AlfaClass GetClassFromBriritorQuery(string aSql)
        {
            aSql = AlfaSql.GetParametrizedSql(ms, aSql, AlfaReference.Empty, AlfaReference.Empty, null);
            AlfaSqlQuery query = AlfaSqlParser.GetParser(aSql, ms).CreateQuery(aSql);
			if (query?.SearchRoot == null)
                throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            string className = query.IsStandardQuery ? query.SearchRoot.Name : (string)query.ClassAliasList[query.SearchRoot.Name];
            AlfaClass alfaClass = ms.FindClassByName(className);
            if (alfaClass == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found."), className));
            return alfaClass;
        }

        /// <summary>
        /// Binds the parsed parameters with empty references and runs the statement. The class
        /// comes from the first row whose first column gives a non-empty reference; for example, if
        /// row one is empty and row two is not, row two's ClassId picks the class.
        /// </summary>
        AlfaClass GetClassFromNativeQuery(string aSql)
        {
            var nativeSql = new AlfaNativeSql(aSql, string.Empty);
            var nativeSqlParser = new NativeSqlParser(ms);
            nativeSqlParser.Parse(aSql, false);
            var params_ = nativeSqlParser.GetParams();
            nativeSqlParser.SetVars(nativeSql, params_, AlfaReference.Empty, AlfaReference.Empty);
            aSql = nativeSql.Statement;
            var ds = ms.GetDataSetSql(nativeSql, -1);

			AlfaReference refResult = ds.Rows.Cast<AlfaDataSetRow>().Select(row => new AlfaReference(row[0].ToString())).FirstOrDefault(r => !r.IsEmpty);
			if (AlfaReference.IsNullOrEmpty(refResult))
                throw new AlfaSolutionException(Tr.Translate("It was not possible to get the class reference from the native SQL query."));

            AlfaClass alfaClass = ms.FindClassById(refResult.ClassId);
            if (alfaClass == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class for reference {0} has not been found."), refResult));
            return alfaClass;
        }

        /// <summary>
        /// Only an OK close saves anything. Layout edits are written back to reportDef only when
        /// leaving the layout tab, so closing while that tab is open must save them here.
        /// </summary>
        void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                return;
            if (currentTabPageName == LayoutTabName)
            {
                reportDef.SaveSortByList(lbSortBy.Items);
                reportDef.SaveLayout(gridLayout.DataSet);
            }

            int numOfFixedColumns;
            // Text that does not parse leaves the stored frozen-column count unchanged.
            if (Int32.TryParse(this.cbxNumberOfFixedColumns.Text, out numOfFixedColumns))
                reportDef.NumberOfFrozenColumns = numOfFixedColumns;

            try
            {
                reportDef.CheckConsistency();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
                // Cancelling the close keeps the dialog open so the user can correct the
                // definition, and nothing is written to XmlDef.
                e.Cancel = true;
                return;
            }

            if (rootControlDef != null)
            {
                // Without a root control the edited definition is not written anywhere.
                rootControlDef.XmlDef = ((IAlfaXmlSerializable)reportDef).WriteXml();
            }
        }

        void OnTabSelected(object sender, TabControlEventArgs e)
        {
            string tabPageName = e.TabPage.Name;

            // A pending query change comes first: the flag is cleared and the class is rescanned,
            // which also rebuilds the controls.
            if (IsQueryChanged)
            {
                IsQueryChanged = false;
                RescanClassProperties();
            }
            else
            {
                // When leaving the layout tab, its edits are saved and the dependent controls
                // rebuilt, keeping the current options-tree selection.
                if (currentTabPageName == LayoutTabName)
                {
                    reportDef.SaveSortByList(lbSortBy.Items);
                    reportDef.SaveLayout(gridLayout.DataSet);

                    ReInitializeDefinitionDependentControls(keepOptionsTreeSelection: true);
                }

                if (tabPageName == LayoutTabName)
                {
                    InitLayoutPageControls();
                }
            }

            this.currentTabPageName = tabPageName;
        }

        /// <summary>
        /// The layout page must be built first, because InitDesignTimeProperties reads the new
        /// gridLayout.DataSet before the options tree is rescanned.
        /// </summary>
        void ReInitializeDefinitionDependentControls(bool keepOptionsTreeSelection)
        {
            InitLayoutPageControls();

            reportDef.InitDesignTimeProperties(gridLayout.DataSet, alfaReport.ViewDef, ms);

            optionsControl.RescanOptionsTree(keepOptionsTreeSelection);
        }

        void OnSelectPropertyRow(int iRow, int iCol)
        {
            SetLayoutButtonsState();
        }

        /// <summary>
        /// The handler receives the column before the row. A row that stops counting as selected is
        /// also removed from the sort-by list, matched by Type and Name.
        /// </summary>
        private void OnPropertyRowCellChanged(int iCol, int iRow, CellChangedEventArgs e)
        {
            AlfaDataSet propDs = gridLayout.DataSet;
            if (!EditableClassViewReportDef.IsPropertySelected(iRow, propDs))
            {

                AlfaQueryProperty qp = (AlfaQueryProperty)propDs[iRow].Tag;
                ListBox.ObjectCollection lbSortByItems = lbSortBy.Items;
                AlfaQueryProperty inSortByList = lbSortByItems.Cast<AlfaQueryProperty>().FirstOrDefault(
                    itm => itm.Type == qp.Type && itm.Name == qp.Name);
                if (inSortByList != null)
                {
                    lbSortByItems.Remove(inSortByList);
                }
            }

            EditableClassViewReportDef.ApplyViewOnlyChangesIfAny(iRow, iCol, propDs);
            SetLayoutButtonsState();
        }

        /// <summary>
        /// Move up and Move to top need the lowest selected row above 0, and Move down needs the
        /// highest below the last row. For 6 rows with {0,3} selected, Up and Top are off and Down
        /// is on. Add to Sort by needs at least one selected row for which IsSelectedRow is false
        /// and whose Type and Name pair is not already listed.
        /// </summary>
        void SetLayoutButtonsState()
        {
            AlfaDataSet layoutDs = gridLayout.DataSet;
            int[] selectedIndexes = layoutDs.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();
            int selectedIndexesCount = selectedIndexes.Count();
            if (selectedIndexesCount == 0)
            {
                btnLayouPropMoveDown.Enabled = btnLayoutPropMoveUp.Enabled = btnPropMoveToTop.Enabled = btnPropAddToSortBy.Enabled = false;
            }
            else
            {
                btnPropMoveToTop.Enabled = btnLayoutPropMoveUp.Enabled = selectedIndexes.First() > 0;
                btnLayouPropMoveDown.Enabled = selectedIndexes.Last() < (layoutDs.Count - 1);

                btnPropAddToSortBy.Enabled = selectedIndexes.Where(idx => !reportDef.IsSelectedRow(layoutDs,idx)).Select(idx => (AlfaQueryProperty)layoutDs[idx].Tag).Any(qp => !lbSortBy.Items.Cast<AlfaQueryProperty>().Any(p => p.Type == qp.Type && p.Name == qp.Name));
            }
        }

        /// <summary>
        /// Saves the current sort list and layout into reportDef before unselecting and rebuilding.
        /// </summary>
        private void DoExcludeAll()
        {
            reportDef.SaveSortByList(lbSortBy.Items);
            reportDef.SaveLayout(gridLayout.DataSet);
            reportDef.UnselectAllProps(gridLayout.DataSet);
            InitLayoutPageControls();
        }

        /// <summary>
        /// Unlike DoExcludeAll, this does not save the list and layout first; it clears the stored
        /// SortBy before selecting every property and rebuilding.
        /// </summary>
        private void DoIncludeAll()
        {
            reportDef.SortBy.Clear();
            reportDef.SelectAllProps(gridLayout.DataSet);
            InitLayoutPageControls();
        }

        /// <summary>
        /// Adds a new AlfaQueryProperty for each selected row whose Type and Name pair is not yet
        /// listed, using the grid's show name. The button is disabled because every selected
        /// property is then in the list.
        /// </summary>
        private void DoAddToSortBy()
        {
            AlfaDataSet layoutDs = gridLayout.DataSet;
            AlfaIntArray selectedIndexes = layoutDs.SelectedIndexes;
            if (selectedIndexes.Count == 0)
                return;
            btnPropAddToSortBy.Enabled = false;
            ListBox.ObjectCollection sortByItems = lbSortBy.Items;
            var tmpQueryPropList = selectedIndexes.Cast<int>().Select(rowIndex => new { rowIndex, qp = (AlfaQueryProperty)layoutDs[rowIndex].Tag }).Where(c => !sortByItems.Cast<AlfaQueryProperty>().Any(tmpQp => tmpQp.Type == c.qp.Type && tmpQp.Name == c.qp.Name))
                                .Select(c => new AlfaQueryProperty() { Name = c.qp.Name, Type = c.qp.Type, ShowName = EditableClassViewReportDef.GetPropertyShowName(layoutDs, c.rowIndex) });
            sortByItems.AddRange(tmpQueryPropList.ToArray());
        }

        private void OnDeleteSortProp(object sender, EventArgs e)
        {
            ListBox.SelectedIndexCollection selectedIndexes = lbSortBy.SelectedIndices;
            if (selectedIndexes.Count == 0)
                return;
            ListBox.ObjectCollection items = lbSortBy.Items;
            // Items are copied out before any removal, because removing shifts indices and changes
            // SelectedIndices.
            object[] itemsToDelete = selectedIndexes.Cast<int>().Select(index => items[index]).ToArray();
            lbSortBy.ClearSelected();
            foreach (var item in itemsToDelete)
            {
                items.Remove(item);
            }

            // A deleted property can be added again, so both button states are refreshed.
            SetSortByButtonsState();
			SetLayoutButtonsState();
		}

		/// <summary>
		/// Swapping in ascending order moves a block of selected items up by one. For [A,B,C] with
		/// {1,2} selected, the swaps give [B,A,C] and then [B,C,A]. The index list is materialized
		/// before any items change.
		/// </summary>
		private void OnSortPropUp(object sender, EventArgs e)
        {
            ListBox.SelectedIndexCollection selectedIndexes = lbSortBy.SelectedIndices;
            if (selectedIndexes.Count == 0)
                return;

            ListBox.ObjectCollection items = lbSortBy.Items;
            foreach (int index in selectedIndexes.Cast<int>().Where(index => index > 0).ToArray()) //Selected indexes are in ascending order. The first one to do is the first unselected attr, that is: index-1
            {
                object tmp = items[index - 1];
                items[index - 1] = items[index];
                items[index] = tmp;
            }

            lbSortBy.ClearSelected();
        }

        /// <summary>
        /// Descending order is the mirror of OnSortPropUp, and the last item is skipped. For
        /// [A,B,C] with {0,1} selected, the swaps give [A,C,B] and then [C,A,B].
        /// </summary>
        private void OnSortPropDown(object sender, EventArgs e)
        {
            ListBox.SelectedIndexCollection selectedIndexes = lbSortBy.SelectedIndices;
            if (selectedIndexes.Count == 0)
                return;

            ListBox.ObjectCollection items = lbSortBy.Items;
            int firstUnmovableIndex = items.Count - 1;
            foreach (int index in selectedIndexes.Cast<int>().Where(index => index < firstUnmovableIndex).OrderByDescending(index => index).ToArray())
            {
                object tmp = items[index + 1];
                items[index + 1] = items[index];
                items[index] = tmp;
            }
        }

        /// <summary>
        /// Returns when row 0 is selected, so every index-1 is valid. For [A,B,C,D] with {1,3}
        /// selected, the swaps give [B,A,C,D] and then [B,A,D,C]. Rows are swapped in the data set
        /// itself, and the grid is refreshed afterwards.
        /// </summary>
        private void OnLayoutPropUp(object sender, EventArgs e)
        {
            AlfaDataSet layoutDs = gridLayout.DataSet;
            int[] selectedIndexes = layoutDs.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();
            if (selectedIndexes.Count() == 0)
                return;

            var rowIndexes = selectedIndexes.First();
            if (rowIndexes == 0)
                return;

            AlfaDataSetRowArray layOutrows = layoutDs.Rows;
            foreach (int index in selectedIndexes)
            {
                AlfaDataSetRow itemTmp = layOutrows[index - 1];
                layOutrows[index - 1] = layOutrows[index];
                layOutrows[index] = itemTmp;
            }

            gridLayout.Refresh();
            SetLayoutButtonsState();
        }

        /// <summary>
        /// The highest index comes first, and the method returns when it is the last row, so every
        /// index+1 is valid. For [A,B,C,D] with {0,2} selected, the swaps give [A,B,D,C] and then
        /// [B,A,D,C].
        /// </summary>
        private void OnLayoutPropDown(object sender, EventArgs e)
        {
            AlfaDataSet layoutDs = gridLayout.DataSet;
            int[] selectedIndexes = layoutDs.SelectedIndexes.Cast<int>().OrderByDescending(i => i).ToArray();

            if (selectedIndexes.Count() == 0)
                return;

            var firstIndex = selectedIndexes.First();
            if (firstIndex >= layoutDs.Count - 1)
                return;

            AlfaDataSetRowArray layoutDsRows = layoutDs.Rows;
            foreach (int index in selectedIndexes)                // Swapping
            {
                AlfaDataSetRow itemTmp = layoutDsRows[index + 1];
                layoutDsRows[index + 1] = layoutDsRows[index];
                layoutDsRows[index] = itemTmp;
            }
            gridLayout.Refresh();
            SetLayoutButtonsState();
        }

        private void OnSortBySelectedIndexChanged(object sender, EventArgs e)
        {
            SetSortByButtonsState();
        }

        private void OnPropAddToSortBy(object sender, EventArgs e)
        {
            DoAddToSortBy();
        }

        /// <summary>
        /// Each selected row in ascending order is removed and inserted at the next top slot.
        /// Insertion never lands after the next row to move, so later indexes stay valid. For
        /// [A,B,C,D,E] with {2,4} selected, the result is [C,A,B,D,E] and then [C,E,A,B,D].
        /// </summary>
        private void OnPropMoveToTop(object sender, EventArgs e)
        {
            AlfaDataSet layoutDs = gridLayout.DataSet;

            int[] indexes = layoutDs.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();
            if (indexes.Count() == 0)
                return;

            if (indexes.First() == 0)
                return;

            AlfaDataSetRowArray rows = layoutDs.Rows;
            int firstIndex = 0;
            foreach (int rowIndex in indexes)
            {
                AlfaDataSetRow item = rows[rowIndex];
                rows.RemoveAt(rowIndex);
                rows.Insert(firstIndex++, item);
            }
            gridLayout.Refresh();
            SetLayoutButtonsState();
        }

        /// <summary>
        /// Wired to the Exclude all button, so despite its name it excludes.
        /// </summary>
        private void OnPropSelectAll(object sender, EventArgs e)
        {
            DoExcludeAll();
        }

        /// <summary>
        /// Wired to the Include all button, so despite its name it includes.
        /// </summary>
        private void OnPropUnselectAll(object sender, EventArgs e)
        {
            DoIncludeAll();
        }

        private void OnGroupSettingsClicked(object sender, EventArgs e)
        {
            using (EditableClassViewGroupSettings_Dialog dlg = new EditableClassViewGroupSettings_Dialog(_groupSettings))
            {
                // Settings are applied only when the dialog was not cancelled and IsIncludeAll has
                // a value.
                if (dlg.ShowDialog(this) != DialogResult.Cancel && _groupSettings.IsIncludeAll.HasValue)
                {
                    ApplyGroupSettings();
                }
            }
        }

        /// <summary>
        /// The static ApplyGroupSettings works on a List copy of the sort items, and the list box
        /// is then refilled from that list, so changes it makes to the list reach the list box.
        /// </summary>
        private void ApplyGroupSettings()
        {
            ListBox.ObjectCollection sortByItems = lbSortBy.Items;
            List<AlfaQueryProperty> sortByList = sortByItems.Cast<AlfaQueryProperty>().ToList();

            EditableClassViewReportDef.ApplyGroupSettings(gridLayout.DataSet, sortByList, _groupSettings);

            sortByItems.Clear();
            sortByItems.AddRange(sortByList.ToArray());

            gridLayout.Refresh();
            SetLayoutButtonsState();
            SetSortByButtonsState();
        }
    }
}
