/*
 * Lets a user choose which columns of a data workbench are visible, for one kind of column
 * (generic attributes, properties, indicators or roles), or reorder the visible columns. On
 * entering the view, the handler reads the workbench, the requested operation and the workbench's
 * presentation dataset from the view globals. It copies the configured visible columns, gathers
 * the candidate columns of the chosen kind, and fills a checkbox list that puts already visible
 * columns first. Search, select-all and up/down buttons then edit the rows of that dataset, and
 * the up/down buttons also edit the client-side column state. On a confirmed exit, the checked
 * rows become the new visible columns and are merged with the columns of other kinds. The result
 * is saved through the runtime manager, and the filter and sort state of removed columns is
 * cleared. OnEnterView has to run first, because every other method relies on the fields it fills.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen.DataWorkbench;
using AlfaCore.AlfaDataSetImplementation;

namespace PrideRen
{
    /// <summary>
    /// Each public method carries an AlfaMethod attribute that pairs it with a view event:
    /// OnEnterView, OnGetPresentationData, OnExitView or OnButtonClick.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class DataWorkbench_Configuration_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Dataset column names used by the list setup, the grid setup, the button handlers and the
        /// exit logic, so that writers and readers agree on the keys.
        /// </summary>
        internal static class ColumnNames
        {
            internal const string Icon = "Icon";
            internal const string Column = "Column";
            internal const string SubCaption = "SubCaption";
            internal const string Stereotypes = "Stereotypes";
            internal const string Visible = "Visible";
            internal const string ColumnType = "ColumnType";
            internal const string ClassAlias = "ClassAlias";
            internal const string RowDisabled = "RowDisabled";
        }

        //====================================================================================
        protected AlfaDataWorkbench dataWorkbench;
        protected AlfaClass aClass;
        /// <summary>
        /// True from OnEnterView until the first OnGetData call, so the grid dataset is built only
        /// once per visit.
        /// </summary>
        protected bool bInit;
        /// <summary>
        /// The dataset the user edits. SetUpGenericList builds it first, CreateDataSet replaces it
        /// on the first data request, and OnExitView reads the checked rows from it.
        /// </summary>
        protected AlfaDataSet mainDataSet;

        /// <summary>
        /// The operation name read from the view globals, such as "ConfigureProperties" or
        /// "ConfigureColumnOrder". It decides which columns are offered and which buttons and list
        /// columns are shown.
        /// </summary>
        protected string operation = "";
        /// <summary>
        /// Starts as a separate copy of the configured visible columns and is narrowed to the
        /// current kind. OnExitView clears it and refills it with the checked rows.
        /// </summary>
        protected AlfaQueryPropArray _visibleColumns = new AlfaQueryPropArray();
        /// <summary>
        /// Every candidate column for the current operation. In column-order mode this is the
        /// configuration's own visible-column list, not a copy.
        /// </summary>
        protected AlfaQueryPropArray _allColumns = new AlfaQueryPropArray();
        /// <summary>
        /// The full visible-column list across all kinds. OnExitView removes unchecked columns of
        /// the current kind from it and reorders it before saving it to the configuration.
        /// </summary>
        protected AlfaQueryPropArray _currentColumns = new AlfaQueryPropArray();
        /// <summary>
        /// The rows shown to the user: previously visible columns of this kind first, then every
        /// other candidate, each as a copy.
        /// </summary>
        protected AlfaQueryPropArray _mergedColumns = new AlfaQueryPropArray();
        /// <summary>
        /// A snapshot of the visible columns on entry. It shares entry objects with _currentColumns
        /// and is used to find the client-state columns of removed entries.
        /// </summary>
        protected AlfaQueryPropArray _initialVisibleColumns = new AlfaQueryPropArray();
        /// <summary>
        /// Keys in the form ClassName.Name.ClassAlias.Type for the columns dropped in OnExitView.
        /// CheckObjectSettingsFinalColumns matches on the same format.
        /// </summary>
        protected List<string> removedColumns = new List<string>();
        /// <summary>
        /// The column type handled by this visit ("GenericAttribute", "Property", "Indicator" or
        /// "RoleType"). The value "all" means every visible column, as in column-order mode or when
        /// no operation matches.
        /// </summary>
        private string aType = "all";
        private AlfaPresentationDataSet dataWorkbenchPresentationDataSet;
        /// <summary>
        /// Client-side state of the workbench's presentation dataset. It is null when no
        /// presentation dataset was passed in the globals.
        /// </summary>
        private DatasetClientSideStateInternal dwClientState;
        /// <summary>
        /// Set by the up/down moves. In column-order mode it stops OnExitView from running the
        /// filter cleanup, because the client-state columns were already rearranged.
        /// </summary>
        private bool bOrderChanged = false;

        /// <summary>
        /// Index of the row matched by the last search, or -1 so the next search starts at row 0.
        /// It is reset whenever the search text changes.
        /// </summary>
        private int lastSearchIndex = -1;
        private string lastSearchStr = "";

        //====================================================================================	
        public DataWorkbench_Configuration_EditorHandler() : base()
        {
        }
        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Cleared by the first OnGetData call, which is the call that rebuilds the grid
            // dataset.
            bInit = true;
            try
            {
                // Each global is type-checked, so a missing or wrongly typed value leaves the
                // field unchanged. A missing workbench makes the loop below throw, and the catch
                // at the end of this method records the error on the view.
                var dWObject = aView.Globals["DataWorkbenchObject"];
                if (dWObject is AlfaDataWorkbench)
                {
                    dataWorkbench = (AlfaDataWorkbench)dWObject;
                }
                var dWOper = aView.Globals["DataWorkbenchOperation"];
                if (dWOper is string)
                {
                    operation = (string)dWOper;
                }
                var dWPDS = aView.Globals["DataWorkbenchPresentationDataSet"];
                if (dWPDS is AlfaPresentationDataSet)
                {
                    dataWorkbenchPresentationDataSet = (AlfaPresentationDataSet)dWPDS;
                    dwClientState = dataWorkbenchPresentationDataSet.GetDatasetStateObjectForClientSide();
                }
                //================================================================================
                for (var j = 0; j < dataWorkbench.Cnfg.VisibleColumns?.Count; j++)
                {
                    AlfaQueryProperty qp = dataWorkbench.Cnfg.VisibleColumns[j];
                    var gPO = qp as AlfaDataWorkbencConfigProperty;
                    // Config properties are copied through their own constructor so that
                    // GenericAttributeName is kept. Stereotype lookup and the generic-attribute
                    // copies below depend on that name.
                    if (gPO != null)
                    {
                        var gP = new AlfaDataWorkbencConfigProperty(gPO, gPO.GenericAttributeName);
                        _currentColumns.Add(gP);
                        _initialVisibleColumns.Add(gP);
                        gP = new AlfaDataWorkbencConfigProperty(gPO, gPO.GenericAttributeName);
                        _visibleColumns.Add(gP);
                    }
                    else
                    {
                        var oQP = new AlfaQueryProperty(qp);
                        _currentColumns.Add(oQP);
                        _initialVisibleColumns.Add(oQP);
                        oQP = new AlfaQueryProperty(qp);
                        _visibleColumns.Add(oQP);
                    }
                }
                //================================================================================
                IAlfaControl ctrlBtnUp = aView.FindControl("btnUp");
                if (ctrlBtnUp != null)
                {
                    ctrlBtnUp.Visible = operation == "ConfigureColumnOrder";
                }

                IAlfaControl ctrlBtnDown = aView.FindControl("btnDown");
                if (ctrlBtnDown != null)
                {
                    ctrlBtnDown.Visible = operation == "ConfigureColumnOrder";
                }

                IAlfaControl ctrlBtnSelect = aView.FindControl("btnSelectAll");
                if (ctrlBtnSelect != null)
                {
                    ctrlBtnSelect.Visible = operation != "ConfigureColumnOrder";
                }

                IAlfaControl ctrlBtnSelectNone = aView.FindControl("btnUnselectAll");
                if (ctrlBtnSelectNone != null)
                {
                    ctrlBtnSelectNone.Visible = operation != "ConfigureColumnOrder";
                }

                string showStr = Tr.Translate("To display the attribute in the view, select the checkbox in the Visible column.");
                string orderStr = Tr.Translate("To define the sequence of the columns, select a row and use the Up/Down buttons to order the attributes.");
                var lblCaption = aView.FindControl("StaticText1");

                // Each branch sets aType to the type string that GetVisibleColumnsByType filters
                // on and that OnExitView compares against. When at least one column is visible,
                // _mergedColumns starts with the visible columns of that type. An operation
                // matching no branch leaves _allColumns empty, so no list is built.
                if (operation == "ConfigureGenericAttributes")
                {
                    aType = "GenericAttribute";

                    if (_visibleColumns?.Count > 0)
                    {
                        _mergedColumns = dataWorkbench.Cnfg.GetVisibleColumnsByType("GenericAttribute", _visibleColumns);
                    }
                    _allColumns = dataWorkbench.GetGenericAttributes("");

                    if (lblCaption != null)
                    {
                        lblCaption.Caption = showStr;
                    }
                }
                else if (operation == "ConfigureProperties")
                {
                    aType = "Property";
                    if (_visibleColumns?.Count > 0)
                    {
                        _mergedColumns = dataWorkbench.Cnfg.GetVisibleColumnsByType("Property", _visibleColumns);
                    }
                    _allColumns = dataWorkbench.GetProperties(false, false, null);
                    if (lblCaption != null)
                    {
                        lblCaption.Caption = showStr;
                    }
                }
                else if (operation == "ConfigureIndicators")
                {
                    if (_visibleColumns?.Count > 0)
                    {
                        _mergedColumns = dataWorkbench.Cnfg.GetVisibleColumnsByType("Indicator", _visibleColumns);
                    }
                    aType = "Indicator";
                    _allColumns = dataWorkbench.GetIndicators(false, "");

                    if (lblCaption != null)
                    {
                        lblCaption.Caption = showStr;
                    }
                }
                else if (operation == "ConfigureRoles")
                {
                    aType = "RoleType";
                    if (_visibleColumns?.Count > 0)
                    {
                        _mergedColumns = dataWorkbench.Cnfg.GetVisibleColumnsByType("RoleType", _visibleColumns);
                    }
                    _allColumns = dataWorkbench.GetRoles(false, "");

                    if (lblCaption != null)
                    {
                        lblCaption.Caption = showStr;
                    }
                }
                else if (operation == "ConfigureColumnOrder")
                {
                    aType = "all";
                    _allColumns = dataWorkbench.Cnfg.VisibleColumns;
                    if (lblCaption != null)
                    {
                        lblCaption.Caption = orderStr;
                    }
                }

                if (_visibleColumns == null)
                {
                    _visibleColumns = new AlfaQueryPropArray();
                }

                // Narrows _visibleColumns to entries present in _allColumns, so only columns of
                // the current kind are later marked visible.
                AlignColumnValues();

                // Appends each candidate not already in _mergedColumns. The key is the class alias
                // (or the class name when the alias is empty) plus the column name. For example,
                // with merged [Cls.B] and candidates [Cls.A, Cls.B], only a copy of A is added,
                // giving [B, A].
                for (var i = 0; i < _allColumns?.Count; i++)
                {
                    AlfaQueryProperty aQP = _allColumns[i];
                    string appAlias = aQP.ClassAlias;
                    if (string.IsNullOrEmpty(appAlias))
                    {
                        appAlias = aQP.ClassName;
                    }
                    if (_mergedColumns.FindByClassAliasAndName(appAlias, aQP.Name) == null)
                    {
                        AlfaDataWorkbencConfigProperty pDWCP = aQP as AlfaDataWorkbencConfigProperty;
                        if (pDWCP != null)
                        {
                            AlfaDataWorkbencConfigProperty dWCCP = new AlfaDataWorkbencConfigProperty(pDWCP, pDWCP.GenericAttributeName);
                            _mergedColumns.Add(dWCCP);
                        }
                        else
                        {
                            AlfaQueryProperty oQP = new AlfaQueryProperty(aQP);
                            _mergedColumns.Add(oQP);
                        }
                    }
                }
                aClass = dataWorkbench.GetClass();
                // Needs _allColumns, _mergedColumns and operation to be complete, so it runs last.
                SetUpGenericList(aView);

            }
            catch (Exception exception)
            {
                // Errors from any step of the entry logic are reported on the view instead of
                // propagating.
                aView.ErrorState.Set(exception, AppError.Error);
            }
        }
        //====================================================================================
        private void SetUpGenericList(IAlfaView aView)
        {
            // With no candidates, mainDataSet stays as it was (null on the first visit), and the
            // button handlers that check for null do nothing.
            if (_allColumns.Count == 0)
            {
                return;
            }
            var a_Ctrl = aView.FindControl("List") as AlfaControl;
            var listDef = a_Ctrl.ControlDef as GenericListDef;
            SetupListDef(listDef);

            // Builds the dataset for the generic list control, with one row per merged column.
            mainDataSet = Cntx.CreateDataSet();
            mainDataSet.AddColumn(ColumnNames.RowDisabled, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.Icon, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.Column, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.SubCaption, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.Stereotypes, AlfaValueType.StringArray);
            mainDataSet.AddColumn(ColumnNames.Visible, AlfaValueType.Boolean);
            mainDataSet.AddColumn(ColumnNames.ColumnType, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.ClassAlias, AlfaValueType.String);

            mainDataSet.CreateDefaultInfo();
            mainDataSet.Info.PersistClientSideState = false;
            // When nothing is visible, the lookups are skipped and every row keeps its Visible and
            // ColumnType cells unset.
            bool bAdd = _visibleColumns?.Count > 0;
            for (var i = 0; i < _mergedColumns?.Count; i++)
            {
                AlfaQueryProperty qP = _mergedColumns[i];
                // Each row gets the reference of a new temporary "CntxDummy" instance.
                AlfaDataSetRow aRow = mainDataSet.AddEmptyRow();
                AlfaInstance aI = Cntx.CreateTmpInstance("CntxDummy");
                aRow.Reference = aI.Reference;
                // Even-numbered rows get true and odd ones false. For example, rows 0 and 2 are
                // true and row 1 is false.
                mainDataSet.PutValue(i, ColumnNames.RowDisabled, i % 2 == 0);
                var strColName = qP.Name;
                var strColCaption = qP.ShowName;
                // Stereotypes are shown only for generic attributes and come from the first
                // generic attribute with that name. They are translated, sorted and joined into a
                // single comma string.
                if (operation == "ConfigureGenericAttributes" && qP is AlfaDataWorkbencConfigProperty)
                {
                    var stereotypes = dataWorkbench.GetFirstGenericAttributeStereotypes(((AlfaDataWorkbencConfigProperty)qP).GenericAttributeName);
                    if (stereotypes != null)
                    {
                        var strArray = new AlfaStrArray();
                        for (var k = 0; k < stereotypes?.Count; k++)
                        {
                            var value = stereotypes[k];
                            // Empty stereotypes are shown as a translated "Empty" label in
                            // brackets, with a leading space.
                            if (string.IsNullOrEmpty(value))
                            {
                                value = " [" + Tr.Translate("Empty") + "]";
                            }
                            else
                            {
                                value = Tr.TranslateMM(value);
                            }
                            strArray.Add(value);
                        }
                        strArray.Sort();
                        mainDataSet.PutValue(i, ColumnNames.Stereotypes, strArray.ToCommaString());
                    }
                }

                string imgDef = GenericListDef.ListOptionsDef.CreateImageDefinitionString("Application", AlfaIconType.AlfaModel.ToString(), 22.ToString());
                mainDataSet.PutValue(i, ColumnNames.Icon, new AlfaStrValue(imgDef));
                mainDataSet.PutValue(i, ColumnNames.Column, new AlfaStrValue(strColName, strColCaption));
                mainDataSet.PutValue(i, ColumnNames.SubCaption, new AlfaStrValue($"This is the subcaption number {i}."));
                // Rows store the alias, or the class name when the alias is empty, so OnExitView
                // can look the column up again by the same key used in the merge above.
                string appAlias = qP.ClassAlias;
                if (string.IsNullOrEmpty(appAlias))
                {
                    appAlias = qP.ClassName;
                }
                mainDataSet.PutValue(i, ColumnNames.ClassAlias, appAlias);
                // ColumnType is filled only for visible rows. In column-order mode every row comes
                // from the visible list, so every row shows its type.
                if (bAdd)
                {
                    if (_visibleColumns.FindByClassAliasAndName(appAlias, strColName) != null)
                    {
                        mainDataSet.PutValue(i, ColumnNames.Visible, true);
                        mainDataSet.PutValue(i, ColumnNames.ColumnType, new AlfaStrValue(qP.Type, Tr.Translate(qP.Type)));
                    }
                }
            }
            // Row IDs are generated once all rows exist, before the dataset is bound to the
            // control.
            mainDataSet.GenerateRowID();
            a_Ctrl.DataSet = mainDataSet;
        }

        /// <summary>
        /// Adds the Visible checkbox column when choosing columns and a Column Type column when
        /// reordering. The Stereotypes column is added only for generic attributes, which is the
        /// only case where that cell is filled.
        /// </summary>
        private void SetupListDef(GenericListDef listDef)
        {
            listDef.ListOptions.CanToggleAllSelection = true;
            listDef.ListOptions.ShowColHeaders = true;
            listDef.ListOptions.CanReorder = true;
            listDef.ListOptions.SearchedColumns.Add(ColumnNames.Column);
            _ = listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Image, ColumnNames.Icon, "", "", Tr.Translate("Icon"));
            _ = listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColumnNames.Column, ColumnNames.SubCaption, "", Tr.Translate("Column"));
            if (operation == "ConfigureGenericAttributes")
            {
                _ = listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColumnNames.Stereotypes, "", "", Tr.Translate("Stereotypes"));
            }
            if (operation != "ConfigureColumnOrder")
            {
                _ = listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColumnNames.Visible, "", "", Tr.Translate("Visible"), true);
            }
            else
            {
                _ = listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColumnNames.ColumnType, "", "", Tr.Translate("Column Type"));
            }
        }
        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Only the first request after entering rebuilds the dataset. Later requests
                // return the same object, so checkbox edits and row moves survive refreshes.
                if (bInit)
                {
                    CreateDataSet(anObject);
                }
                anObject.DataSet = mainDataSet;

                bInit = false;
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception, AppError.Error);
                // Also shows the error text in the caption bar of the presentation.
                anObject.CaptionBarString = exception.Message;
            }
        }
        //====================================================================================	
        private void CreateDataSet(AlfaPresentationDataSet anObject)
        {
            // With no candidates, mainDataSet keeps the dataset from SetUpGenericList, which is
            // null because that method also returned early.
            if (_allColumns.Count == 0)
            {
                return;
            }

            mainDataSet = Cntx.CreateDataSet();

            mainDataSet.AddColumn(ColumnNames.Column, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.Stereotypes, AlfaValueType.StringArray);
            mainDataSet.AddColumn(ColumnNames.Visible, AlfaValueType.Boolean);
            mainDataSet.AddColumn(ColumnNames.ColumnType, AlfaValueType.String);
            mainDataSet.AddColumn(ColumnNames.ClassAlias, AlfaValueType.String);

            // Builds grid display info for the same rows that SetUpGenericList produced, without
            // the icon, subcaption and row-disabled cells.
            mainDataSet.Info = new AlfaDataSetInfo();

            mainDataSet.Info.ShowRowNumbers = false;
            mainDataSet.Info.ShowSelectRowColumn = false;
            mainDataSet.Info.PersistClientSideState = false;
            _ = mainDataSet.Info.CreateColInfo(Tr.Translate("Column"), mainDataSet.GetColIndex(ColumnNames.Column), 80);
            if (operation == "ConfigureGenericAttributes")
            {
                _ = mainDataSet.Info.CreateColInfo(Tr.Translate("Stereotypes"), mainDataSet.GetColIndex(ColumnNames.Stereotypes), 80);
            }
            if (operation != "ConfigureColumnOrder")
            {
                // Setting ReadOnly to false makes the Visible cells editable; these are the values
                // OnExitView reads back.
                _ = mainDataSet.Info.CreateColInfo(Tr.Translate("Visible"), mainDataSet.GetColIndex(ColumnNames.Visible), 20).ReadOnly = false;
            }
            else
            {
                _ = mainDataSet.Info.CreateColInfo(Tr.Translate("Column Type"), mainDataSet.GetColIndex(ColumnNames.ColumnType), 20);
            }

            // Same visibility marking as in SetUpGenericList: a row is checked only if its
            // alias-and-name key is in _visibleColumns.
            bool bAdd = _visibleColumns?.Count > 0;
            for (var i = 0; i < _mergedColumns?.Count; i++)
            {
                AlfaQueryProperty qP = _mergedColumns[i];
                AlfaDataSetRow aRow = mainDataSet.AddEmptyRow();
                AlfaInstance aI = Cntx.CreateTmpInstance("CntxDummy");
                aRow.Reference = aI.Reference;
                var strColName = qP.Name;
                var strColCaption = qP.ShowName;
                if (operation == "ConfigureGenericAttributes" && qP is AlfaDataWorkbencConfigProperty)
                {
                    var stereotypes = dataWorkbench.GetFirstGenericAttributeStereotypes(((AlfaDataWorkbencConfigProperty)qP).GenericAttributeName);
                    if (stereotypes != null)
                    {
                        var strArray = new AlfaStrArray();
                        for (var k = 0; k < stereotypes?.Count; k++)
                        {
                            var value = stereotypes[k];
                            if (string.IsNullOrEmpty(value))
                            {
                                value = " [" + Tr.Translate("Empty") + "]";
                            }
                            else
                            {
                                value = Tr.TranslateMM(value);
                            }
                            strArray.Add(value);
                        }
                        strArray.Sort();
                        mainDataSet.PutValue(i, ColumnNames.Stereotypes, strArray.ToCommaString());
                    }
                }

                mainDataSet.PutValue(i, ColumnNames.Column, new AlfaStrValue(strColName, strColCaption));
                string appAlias = qP.ClassAlias;
                if (string.IsNullOrEmpty(appAlias))
                {
                    appAlias = qP.ClassName;
                }
                mainDataSet.PutValue(i, ColumnNames.ClassAlias, appAlias);
                if (bAdd)
                {
                    if (_visibleColumns.FindByClassAliasAndName(appAlias, strColName) != null)
                    {
                        mainDataSet.PutValue(i, ColumnNames.Visible, true);
                        mainDataSet.PutValue(i, ColumnNames.ColumnType, new AlfaStrValue(qP.Type, Tr.Translate(qP.Type)));
                    }
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is changed unless the view was closed with a positive result.
            if (!bRes) return;
            try
            {
                AlfaDataSet ds = mainDataSet;
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }
                // The visible list is rebuilt from the rows in their current order, so moves made
                // with Up/Down decide the saved order.
                _visibleColumns.Clear();
                for (var j = 0; j < ds.Count; j++)
                {
                    bool b = ds.GetBool(j, ColumnNames.Visible);
                    if (b)
                    {
                        // The Column cell's Datum is cast to a string and used as the column name
                        // in the lookup.
                        AlfaValue val = ds.GetValue(j, ColumnNames.Column);
                        string a = ds.GetString(j, ColumnNames.ClassAlias);
                        var valStr = "";
                        if (val != null && val.Defined())
                        {
                            valStr = (string)val.Datum;
                            // The entry added is taken from _allColumns, not from the row. Checked
                            // rows whose alias and name match no candidate are dropped.
                            AlfaQueryProperty dWCP = _allColumns.FindByClassAliasAndName(a, valStr);
                            if (dWCP != null)
                            {
                                _visibleColumns.Add(dWCP);
                            }
                        }
                    }
                }

                // A single kind was edited, so its columns are merged back into the full list,
                // while columns of other kinds keep their positions.
                if (aType != "all")
                {
                    // Walks backwards so RemoveAt does not shift entries that have not been
                    // checked yet. A column of this kind is kept only when name, class alias and
                    // class name all match a checked entry.
                    for (var i = _currentColumns.Count - 1; i >= 0; i--)
                    {
                        AlfaQueryProperty cP = _currentColumns[i];
                        if (cP.Type == aType)
                        {
                            AlfaQueryProperty cPToKeep = null;
                            for (var k = 0; k < _visibleColumns?.Count; k++)
                            {
                                AlfaQueryProperty visCP = _visibleColumns[k];
                                if (cP.Name == visCP.Name)
                                {
                                    if (cP.ClassAlias == visCP.ClassAlias)
                                    {
                                        if (cP.ClassName == visCP.ClassName)
                                        {
                                            cPToKeep = _currentColumns[i];
                                            break;
                                        }
                                    }
                                }
                            }
                            if (cPToKeep == null)
                            {
                                // The key has to use the same format as the one built in
                                // CheckObjectSettingsFinalColumns, or the removed column's client
                                // state will not be found.
                                var val = cP.ClassName + "." + cP.Name + "." + cP.ClassAlias + "." + cP.Type;
                                removedColumns.Add(val);
                                _currentColumns.RemoveAt(i);
                            }
                        }
                    }

                    // Puts this type's columns into the chosen order while keeping other types in
                    // place. Newly checked columns are appended at the end. An existing column is
                    // moved to the end when its position among same-type columns (n) differs from
                    // its position in the visible list (i), or when an earlier column was already
                    // moved or appended. For example, with type columns [A,B] and visible [B,A],
                    // B at n=1, i=0 is moved to the end, giving [A,B]; then A is moved too,
                    // giving [B,A].
                    var bMoved = false;
                    for (var i = 0; i < _visibleColumns.Count; i++)
                    {
                        AlfaQueryProperty visCP = _visibleColumns[i];
                        AlfaQueryProperty veChCP = null;
                        var veChAt = -1;
                        var n = -1;
                        // n counts only columns of the current kind, giving the match's rank among
                        // them, while k is its position in the full list, which RemoveAt needs.
                        for (var k = 0; k < _currentColumns.Count; k++)
                        {
                            AlfaQueryProperty allCP = _currentColumns[k];
                            if (allCP.Type == aType)
                            {
                                n++;
                                {
                                    if (visCP.Name == allCP.Name)
                                    {
                                        if (visCP.ClassAlias == allCP.ClassAlias)
                                        {
                                            if (visCP.ClassName == allCP.ClassName)
                                            {
                                                veChCP = allCP;
                                                veChAt = k;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // A column checked for the first time is appended at the end, and every
                        // later visible column is then moved behind it as well.
                        if (veChCP == null)
                        {
                            _currentColumns.Add(visCP);
                            bMoved = true;
                        }
                        else
                        {
                            if (n != i || bMoved)
                            {
                                bMoved = true;
                                _currentColumns.RemoveAt(veChAt);
                                _currentColumns.Add(visCP);
                            }
                        }

                    }
                    // The merged list becomes the configuration's visible columns.
                    dataWorkbench.Cnfg.VisibleColumns = _currentColumns;
                }
                else
                {
                    // In column-order mode the checked rows, in row order, replace the visible
                    // columns directly.
                    dataWorkbench.Cnfg.VisibleColumns = _visibleColumns;
                }

                // Passes the workbench definition reference and name, the current user's reference
                // (null when there is no user) and the updated configuration.
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(dataWorkbench.Def.Reference, dataWorkbench.Def.Name, Cntx.ModelSource.User?.Reference, dataWorkbench.Cnfg, false, dataWorkbench.Def.ConfigName, false);

                // The filter cleanup needs both the presentation dataset and its client state. It
                // is skipped after reordering, because the moves already rewrote the client-state
                // columns by index.
                if (dataWorkbenchPresentationDataSet != null && dwClientState != null)
                {
                    if (!(operation == "ConfigureColumnOrder" && bOrderChanged))
                    {
                        CheckObjectSettingsFinalColumns();
                    }
                }
            }
            catch (Exception exception)
            {
                aView.ErrorState.Set(exception, AppError.Error);
            }
        }

        /// <summary>
        /// Clears filter and sort settings that refer to columns removed in this visit and saves
        /// the client state. Nothing happens when no column was removed.
        /// </summary>
        private void CheckObjectSettingsFinalColumns()
        {
            try
            {
                if (removedColumns.Count > 0)
                {
                    var cE = dataWorkbench.GetClass();
                    // With no visible columns left, the dataset-wide filter value and filtered
                    // references are dropped.
                    if (dataWorkbench.Cnfg.VisibleColumns.Count == 0)
                    {
                        dwClientState.FilterValue = null;
                        dwClientState.FilteredRefs = null;
                    }

                    bool bSaveState = false;
                    // Only columns visible on entry can have client state, so the snapshot is
                    // matched against the removed keys.
                    for (var j = 0; j < _initialVisibleColumns?.Count; j++)
                    {
                        AlfaQueryProperty qP = _initialVisibleColumns[j];
                        var value = qP.ClassName + "." + qP.Name + "." + qP.ClassAlias + "." + qP.Type;
                        if (removedColumns.Contains(value))
                        {
                            // The presentation column is found by the workbench class name plus
                            // the column name. An index that falls outside the client-state column
                            // array is skipped.
                            Int32 colIndex = dataWorkbenchPresentationDataSet.DataSet.GetColIndex(cE.Name + "." + qP.Name);
                            if (colIndex >= 0 && colIndex < dwClientState.Columns.Length)
                            {
                                DatasetColumnClientSideStateInternal colState = dwClientState.Columns[colIndex];
                                if (colState != null)
                                {
                                    bSaveState = true;
                                    // Clears every filter and sort setting of the removed column,
                                    // so the workbench no longer filters or sorts on a hidden
                                    // column.
                                    colState.FilterType = null;
                                    colState.FilterValue = null;
                                    colState.FilterValues = null;
                                    colState.SelectedFilterOperation = null;
                                    colState.SortIndex = null;
                                    colState.SortOrder = null;
                                }
                            }
                        }
                    }

                    // If any column filter was cleared, the overall filter value is also dropped
                    // and the filter panel is turned off.
                    if (bSaveState)
                    {
                        dwClientState.FilterValue = null;
                        dwClientState.FilterPanel.FilterEnabled = false;
                    }
                    // Saved whenever columns were removed, even when no column state changed.
                    dataWorkbenchPresentationDataSet.ClientSideSettingsManager.SaveClientSideState(dwClientState);

                }

            }
            catch (Exception e)
            {
                // Failures here are only logged at debug level, so saving the configuration is not
                // undone.
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
        }

        /// <summary>
        /// Selects the next row whose Column text matches the search pattern, wrapping around to
        /// the top once. Repeated calls with the same text step through the matches.
        /// </summary>
        private void FindNext(string searchStr, int searchEndIndex = -1)
        {
            try
            {
                if (lastSearchStr != searchStr)
                {
                    lastSearchStr = searchStr;
                    // Set to -1, so a new search starts at row 0.
                    lastSearchIndex = -1;
                }
                bool whole = false;

                // whole is false, so the pattern is built for matches that are not restricted to
                // whole words.
                var strPattern = Utils.ConvertToRegExPattern(lastSearchStr, whole);

                System.Text.RegularExpressions.Regex regex = null;
                regex = new System.Text.RegularExpressions.Regex(strPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Any earlier selection is cleared first, so at most one row is selected after the
                // search.
                mainDataSet.ClearSelect();
                bool found = false;

                var nextIndex = lastSearchIndex + 1;

                // The default end is the row count. The recursive call passes the old start
                // instead, to bound the wrapped part.
                if (searchEndIndex == -1)
                {
                    searchEndIndex = mainDataSet.Count;
                }

                for (var i = nextIndex; i < searchEndIndex; i++)
                {
                    var colStr = mainDataSet.GetString(i, ColumnNames.Column);
                    found = regex.IsMatch(colStr);

                    if (found)
                    {
                        lastSearchIndex = i;
                        break;
                    }
                }
                // Wraps around once. For example, with 5 rows and the last match at 3, rows 4 to 4
                // are scanned first. If that fails, the recursive call scans rows 0 to 3, and row
                // 3 can match again. When the first scan already began at row 0, there is nothing
                // to wrap.
                if (!found)
                {
                    lastSearchIndex = -1;

                    if (nextIndex > 0)
                    {
                        FindNext(searchStr, nextIndex);
                    }
                }

                // No match anywhere leaves lastSearchIndex at -1, and this exception carries the
                // no-results message.
                if (lastSearchIndex == -1)
                {
                    throw new AlfaSolutionException(Tr.Translate("Search is complete. There are no results to display."));
                }
                mainDataSet.Select(lastSearchIndex, true);
            }
            catch (Exception e)
            {
                // Every exception, including the no-results one above, is caught here and written
                // to the debug log instead of being shown.
                var msgDetail = Tr.Translate("The search pattern uses an incorrect regular expression. Define the search pattern without the use of special characters like {,},[,] if the use of regular expressions in the search was unintended.") + "\r\n" + string.Format(Tr.Translate("Error: {0}"), e.Message);

                LogHelper.WriteDebug(LogSubjects.Presentation, msgDetail, e);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnSearch(IAlfaView aView, IAlfaControl aBtn)
        {
            // An empty search box does nothing. Otherwise each click advances to the next match.
            IAlfaControl s_ctrl = aView.FindControl("edtSearch");
            if (s_ctrl == null) return;
            var value = s_ctrl.Data;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            FindNext(value);
        }
        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnSelectAll(IAlfaView aView, IAlfaControl aBtn)
        {
            // Works only after a dataset exists, so clicks before any list is built are ignored.
            if (mainDataSet == null) return;
            PerformSelectionStateChange(mainDataSet.Rows, true);
        }
        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnUnselectAll(IAlfaView aView, IAlfaControl aBtn)
        {
            if (mainDataSet == null) return;
            PerformSelectionStateChange(mainDataSet.Rows, false);
        }
        //====================================================================================	
        private void PerformSelectionStateChange(AlfaDataSetRowArray aRows, bool bSelectAll)
        {
            // The Visible column index is taken from mainDataSet and also used for child rows, and
            // nested rows are set recursively.
            int visIndex = mainDataSet.GetColIndex(ColumnNames.Visible);
            for (var i = 0; i < aRows.Count; i++)
            {
                AlfaDataSetRow dRow = aRows[i];

                dRow[visIndex].Set(bSelectAll);

                if (dRow.Rows != null)
                {
                    PerformSelectionStateChange(dRow.Rows, bSelectAll);
                }
            }
        }

        //===========================================================================
        private void OnMoveRowUp()
        {
            // Moves the first selected row one place up, keeping the selection on it, and mirrors
            // the swap in the client-state column array.
            var mDS = mainDataSet;
            if (mDS == null)
            {
                return;
            }

            AlfaIntArray selectedIndexes = mDS.SelectedIndexes;
            if (selectedIndexes.Count == 0)
            {
                return;
            }

            // Only the first selected index is used, and the top row cannot move up.
            var theRowIndex = selectedIndexes[0];
            if (theRowIndex == 0)
            {
                return;
            }

            AlfaDataSetRow aRow = mDS[theRowIndex];
            // Rows with a Tag are never moved, and no other row moves past them.
            if (aRow.Tag != null)
            {
                return;
            }

            AlfaDataSetRow pRow = mDS[theRowIndex - 1];
            if (pRow.Tag != null)
            {
                return;
            }

            // Swaps the two row objects in place and selects the moved row at its new index.
            mDS.ClearSelect();
            mDS.Rows[theRowIndex - 1] = aRow;
            mDS.Rows[theRowIndex] = pRow;
            mDS.Select(theRowIndex - 1, true);

            // RowIDs are swapped back so that IDs stay in positional order after the move.
            int aux = pRow.RowID;
            pRow.RowID = aRow.RowID;
            aRow.RowID = aux;

            // The row index is used directly as the index into the client-state columns. For
            // example, moving row 2 up gives the entry from index 1 the slot 2, a VisibleIndex one
            // higher and the name "c_2", while the entry from index 2 moves to 1 with a
            // VisibleIndex one lower and the name "c_1".
            if (dwClientState != null)
            {
                bOrderChanged = true;
                DatasetColumnClientSideStateInternal atC = dwClientState.Columns[theRowIndex];
                dwClientState.Columns[theRowIndex] = dwClientState.Columns[theRowIndex - 1];
                dwClientState.Columns[theRowIndex].VisibleIndex = dwClientState.Columns[theRowIndex].VisibleIndex + 1;

                dwClientState.Columns[theRowIndex].Name = "c_" + theRowIndex;

                dwClientState.Columns[theRowIndex - 1] = atC;
                dwClientState.Columns[theRowIndex - 1].VisibleIndex = dwClientState.Columns[theRowIndex - 1].VisibleIndex - 1;
                dwClientState.Columns[theRowIndex - 1].Name = "c_" + (theRowIndex - 1);
            }
        }

        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnMoveUp(IAlfaView aView, IAlfaControl aCtrl)
        {
            OnMoveRowUp();
        }
        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnResetToDefault(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        //===========================================================================
        private void OnMoveRowDown()
        {
            var mDS = mainDataSet;
            if (mDS == null)
            {
                return;
            }

            AlfaIntArray selectedIndexes = mDS.SelectedIndexes;
            if (selectedIndexes.Count == 0)
            {
                return;
            }

            // The last row cannot move down. An empty dataset has already returned, because
            // nothing can be selected.
            var relIndex = selectedIndexes[0];
            if (relIndex >= mDS.Count - 1)
            {
                return;
            }

            AlfaDataSetRow aRow = mDS[relIndex];
            if (aRow.Tag != null)
            {
                return;
            }

            AlfaDataSetRow nRow = mDS[relIndex + 1];
            if (nRow.Tag != null)
            {
                return;
            }

            mDS.ClearSelect();
            mDS.Rows[relIndex] = nRow;
            mDS.Rows[relIndex + 1] = aRow;
            mDS.Select(relIndex + 1, true);

            // As in OnMoveRowUp, RowIDs are swapped so they keep their positional order.
            int aux = nRow.RowID;
            nRow.RowID = aRow.RowID;
            aRow.RowID = aux;

            // The mirror of the up move. The entry from relIndex+1 takes slot relIndex with a
            // VisibleIndex one lower, and the old relIndex entry takes slot relIndex+1 with a
            // VisibleIndex one higher, each renamed "c_" plus its new index.
            if (dwClientState != null)
            {
                bOrderChanged = true;
                DatasetColumnClientSideStateInternal atC = dwClientState.Columns[relIndex];
                dwClientState.Columns[relIndex] = dwClientState.Columns[relIndex + 1];
                dwClientState.Columns[relIndex].VisibleIndex = dwClientState.Columns[relIndex].VisibleIndex - 1;

                dwClientState.Columns[relIndex].Name = "c_" + relIndex;

                dwClientState.Columns[relIndex + 1] = atC;
                dwClientState.Columns[relIndex + 1].VisibleIndex = dwClientState.Columns[relIndex + 1].VisibleIndex + 1;
                dwClientState.Columns[relIndex + 1].Name = "c_" + (relIndex + 1);
            }
        }

        //====================================================================================	
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnMoveDown(IAlfaView aView, IAlfaControl aCtrl)
        {
            OnMoveRowDown();
        }

        /// <summary>
        /// Removes from _visibleColumns every entry whose "ClassAlias.Name" key is missing from
        /// _allColumns. For example, candidates Cls.A and Cls.B with visible Cls.A and Cls.X leave
        /// only Cls.A. The key uses ClassAlias without a class-name fallback.
        /// </summary>
        private void AlignColumnValues()
        {
            // Only the keys matter. Assigning through the indexer lets duplicate candidates
            // overwrite each other instead of throwing.
            var aIndex = new Dictionary<string, string>();
            foreach (AlfaQueryProperty qp in _allColumns)
            {
                aIndex[qp.ClassAlias + "." + qp.Name] = qp.Name;
            }

            // Iterates backwards so that removing an entry does not skip the one after it.
            for (var i = _visibleColumns.Count - 1; i >= 0; i--)
            {
                if (!aIndex.TryGetValue(_visibleColumns[i].ClassAlias + "." + _visibleColumns[i].Name, out var _))
                {
                    _visibleColumns.RemoveAt(i);
                }
            }
            aIndex.Clear();
        }
    }
}
