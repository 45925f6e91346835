/*
 * Turns list controls into GenericListModel response parts for the client. Create reads a
 * GenericListDef's list options and adds headers. It then walks the control's dataset row by row,
 * building one cell per column definition as text, icon or checkbox according to the column type.
 * CreateFromCheckedListBox builds the same model from a plain checked list box: the first column
 * is the label and a "Selected" boolean column holds the switch state, which is written back into
 * the dataset. Both use the private helpers that read typed cell values, turn them into strings
 * and build up each row's search string.
 */
using QuanoLix;
using AlfaCore.Infrastructure;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using System;
using System.Globalization;

namespace PrideRen.Model
{
    /// <summary>Модель данных для создания представления контролов типа <see cref="GenericListDef"/></summary>
    internal class GenericListModelFactory : AlfaControlModelFactoryBase
    {
        private const int DefaultIconSize = 18;

        /// <summary>
        /// Resolves gallery icon paths for image cells whose icon type is not a user icon.
        /// </summary>
        private readonly IRuntimePathManager _pathManager;
        
        public GenericListModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager) : base(aPmAccessor)
        {
            _pathManager = pathManager;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            GenericListModel rsp = new GenericListModel();
            SetBaseControlProps(rsp, aControl);

            // Everything below is driven by the list options of the control's GenericListDef, so
            // the control definition is expected to be of that type.
            var listOptions = (aControl.ControlDef as GenericListDef).ListOptions;
            rsp.CanToggleAllSelection = listOptions.CanToggleAllSelection;

            rsp.CanReorder = listOptions.CanReorder;
            rsp.EnableSearch = listOptions.CanSearch;
            rsp.ShowColHeaders = listOptions.ShowColHeaders;
            rsp.HasBorder = listOptions.HasBorder;
            
            rsp.SelectAllButtonCaption = Tr.Translate("Select All");
            rsp.UnselectAllButtonCaption = Tr.Translate("Clear All");
            // Button ids are derived from the control id, for example control id "list1" gives
            // "list1_sab" and "list1_usab"; CreateFromCheckedListBox uses the same scheme.
            rsp.SelectAllButtonId = aControl.Id + "_sab";
            rsp.UnselectAllButtonId = aControl.Id + "_usab";

            rsp.SearchPlaceholderCaption = Tr.Translate(listOptions.SearchPlaceholderText);
            rsp.SearchIcon = listOptions.SearchIcon;

            // Headers are added only when the options ask for them, one per column definition in
            // declaration order, matching the order in which cells are added below.
            if (listOptions.ShowColHeaders)
            {
                foreach (var item in listOptions.ColumnDefs)
                    rsp.AddColHeader(item.ColumnHeaderText);
            }
            
            var dataSet = aControl.DataSet;
            // A null or empty dataset yields a model with options and headers but no rows.
            if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                for (var iRow = 0; iRow < dataSet.Count; iRow++)
                {
                    var dataSetRow = dataSet[iRow];
                    var rowModel = rsp.AddEmptyRow();
                    // The row id is formatted with the invariant culture, so the same RowID gives
                    // the same id string under any current culture.
                    rowModel.Id = dataSetRow.RowID.ToString(CultureInfo.InvariantCulture);

                    var disabledVal = GetValue(dataSet, iRow, listOptions.RowDisabledColName);
                    // A row is disabled only when the disabled column name is set, the column
                    // exists and the cell holds a defined boolean true; anything else leaves the
                    // row enabled.
                    rowModel.Disabled = disabledVal != null && disabledVal.Defined() && disabledVal is AlfaBoolValue boolVal && boolVal.Datum;

                    var draggableValue = GetValue(dataSet, iRow, listOptions.CanDragRowColName);
                    // Dragging requires both list-level reordering and a defined value in the
                    // row's drag column; with CanReorder false every row is non-draggable.
                    rowModel.Draggable = listOptions.CanReorder && (draggableValue != null && draggableValue.Defined());

                    foreach(var cell in listOptions.ColumnDefs)
                    {
                        // Text is the starting value, so any column type not matched below is
                        // rendered as a text cell.
                        var cellType = GenericListModel.CellTypes.Text;
                        switch(cell.Type)
                        {
                            case GenericListDef.ListOptionsDef.ColumnType.Image:
                                cellType = GenericListModel.CellTypes.Image;
                                break;
                            case GenericListDef.ListOptionsDef.ColumnType.Boolean:
                                cellType = GenericListModel.CellTypes.Boolean;
                                break;
                            case GenericListDef.ListOptionsDef.ColumnType.Text:
                                cellType = GenericListModel.CellTypes.Text;
                                break;
                        }
                        var newCell = rowModel.AddEmptyCell(cellType);
                        // When no cell model comes back, the column is skipped and the row simply
                        // gets no content for it.
                        if (newCell != null)
                        {
                            // The runtime type of the new cell decides which dataset columns are
                            // read for it.
                            switch (newCell)
                            {
                                case CompositeTextModel textModel:
                                    // Main text and subtext are each added only when non-empty,
                                    // and each is also appended to the row's search string when
                                    // its column is searchable.
                                    var values = GetStrValueString(dataSet, iRow, cell.CellValueColName);
                                    if (!string.IsNullOrEmpty(values))
                                    {
                                        TryAddToSearch(listOptions, rowModel, cell.CellValueColName, values);
                                        textModel.AddItem(values, CompositeTextModel.TextStyle.MainText);
                                    }

                                    values = GetStrValueString(dataSet, iRow, cell.CellSubTextColName);
                                    if (!string.IsNullOrEmpty(values))
                                    {
                                        TryAddToSearch(listOptions, rowModel, cell.CellSubTextColName, values);
                                        textModel.AddItem(values, CompositeTextModel.TextStyle.SubText);
                                    }

                                    // Info text is assigned even when empty; missing columns give
                                    // an empty string rather than null, and TryAddToSearch ignores
                                    // empty values.
                                    textModel.InfoText = GetStrValueString(dataSet, iRow, cell.CellInfoColName);
                                    TryAddToSearch(listOptions, rowModel, cell.CellInfoColName, textModel.InfoText);

                                    break;

                                case IconModel iconModel:
                                    // The cell string is split into an image source and an
                                    // optional image name; the icon type is first detected from
                                    // the source by the icon manager.
                                    var imageData = GenericListDef.ListOptionsDef.GetImageDefinitionFromString(GetStrValueString(dataSet, iRow, cell.CellValueColName));
                                    var currentIconType = pm.ModelSource.IconManager.GetIconType(imageData.imageSource);
                                    if (!string.IsNullOrEmpty(imageData.imageName))
                                    {
                                        // A non-empty image name is parsed as an AlfaIconType name
                                        // and replaces the detected type.
                                        Enum.TryParse(imageData.imageName, out currentIconType);
                                    }
                                    if (currentIconType == AlfaIconType.UserIcon)
                                        iconModel.IconSource = imageData.imageSource; // для пользовательских иконок передаём путь не через сервис, а напрямую
                                    else
                                        iconModel.IconSource = _pathManager.GetGalleryIconVirtualPath(imageData.imageSource, currentIconType);
                                    // Both branches mark the source as a relative path.
                                    iconModel.IconSourceType = IconModel.IconSourceTypes.IconRelativePath;
                                    break;

                                case CheckBoxModel boolModel:
                                    var result = GetValue(dataSet, iRow, cell.CellValueColName);
                                    var isCheckedListBox = aControl.Type == AlfaControl.ControlTypes.CheckedListBox;  
                                    // The checkbox id is built by the column definition from the
                                    // row id, whether the control is a checked list box, and the
                                    // control name, tying the checkbox to its row.
                                    boolModel.Id = cell.GetCheckBoxControlId(dataSetRow.RowID, isCheckedListBox, aControl.Name);
                                    boolModel.Style = CheckBoxModel.InputStyle.CheckBox;
                                    // Only a defined boolean value produces a visible checkbox; a
                                    // missing column, undefined or non-boolean value hides it
                                    // instead of showing it unchecked.
                                    if (result != null && result.Defined() && result is AlfaBoolValue boolResult)
                                        boolModel.Checked = boolResult.Datum;
                                    else
                                        boolModel.Invisible = true;
                                    break;
                            }

                        }
                    }
                }
            }
            return rsp;
        }

        /// <summary>
        /// Builds a GenericListModel for a checked list box straight from the control definition,
        /// with a text label and a switch for each row, and updates the dataset's row ids and
        /// "Selected" column as a side effect.
        /// </summary>
        public ResponseModelPart CreateFromCheckedListBox(AlfaControl aControl)
        {
            GenericListModel rsp = new GenericListModel();
            rsp.HasBorder = aControl.ControlDef.HasBorder;
            rsp.CanToggleAllSelection = aControl.ControlDef.CanToggleAllSelection;
            rsp.ShowColHeaders = aControl.ControlDef.ShowColHeaders;
            rsp.Submit = aControl.ControlDef.Submit;
            rsp.EnableSearch = aControl.ControlDef.CanSearch;
            rsp.CanReorder = aControl.ControlDef.CanReorder;
            rsp.Height = aControl.ControlDef.Height;
            rsp.SelectAllButtonCaption = Tr.Translate("Select All");
            rsp.UnselectAllButtonCaption = Tr.Translate("Clear All");
            rsp.SelectAllButtonId = aControl.Id + "_sab";
            rsp.UnselectAllButtonId = aControl.Id + "_usab";
            rsp.SearchPlaceholderCaption = Tr.Translate("Search");
            SetBaseControlProps(rsp, aControl);
            
            var ds = aControl.DataSet;
            if (ds != null)
            {
                // Row ids are generated first because each row model's id and element ids are
                // built from RowID.
                ds.GenerateRowID();
                // The "Selected" boolean column is created when missing so that GetBool and
                // PutValue below always have a target column.
                if (!ds.Columns.Contains("Selected"))
                {
                    ds.AddColumn("Selected", AlfaValueType.Boolean);
                }

                int iSelectedColumn = ds.GetColIndex("Selected");
                // A boolean Tag means the "Selected" column is authoritative: each row's
                // IsSelected is loaded from it. Otherwise the row's current IsSelected is kept and
                // copied into the column.
                bool isPrevCustomSelected = aControl.Tag is bool;

                for (int iRow = 0; iRow < ds.Count; iRow++)
                {
                    var dataRow = ds[iRow];
                    var rowModel = rsp.AddEmptyRow();

                    rowModel.Id = dataRow.RowID.ToString(CultureInfo.InvariantCulture);
                    rowModel.Disabled = false;
                    rowModel.Draggable = false;

                    var labelEl = rowModel.AddEmptyCell(GenericListModel.CellTypes.Text) as CompositeTextModel;
                    // For example control name "cl", row id "3" and first column "Name" give the
                    // label id "cl_text_3Name".
                    labelEl.Id = aControl.Name + "_text_" + rowModel.Id + ds.Columns[0];
                    var value = GetStrValueString(ds, iRow, ds.Columns[0]);
                    labelEl.AddItem(value, CompositeTextModel.TextStyle.MainText);
                    if (ds.Columns.Count > 0)
                    {
                        // Passing null list options makes TryAddToSearch treat the column as
                        // searchable, so every label feeds the row's search string.
                        TryAddToSearch(null, rowModel, ds.Columns[0], value);
                    }

                    var swhitchEl = rowModel.AddEmptyCell(GenericListModel.CellTypes.Boolean) as CheckBoxModel;
                    // For the same example the switch id is "cl_bidt_3Selected".
                    swhitchEl.Id = aControl.Name + "_bidt_" + rowModel.Id + "Selected";
                        
                    if (isPrevCustomSelected)
                    {
                        dataRow.IsSelected = dataRow.GetBool(iSelectedColumn);
                    }
                    swhitchEl.Checked = dataRow.IsSelected;
                    // Writing the state back keeps the dataset column equal to what the switch
                    // shows.
                    ds.PutValue(iRow, "Selected", dataRow.IsSelected);
                    swhitchEl.Style = CheckBoxModel.InputStyle.Switch;
                }

            }

            // Clearing Tag limits the load-from-column behaviour to this single build; later
            // builds use the rows' IsSelected again unless Tag is set anew.
            aControl.Tag = null;
            rsp.BriritorType = "GenericList";

            return rsp;
        }

        /// <summary>
        /// Получить значне ячейки в типизованном виде
        /// </summary>
        /// <param name="ds">Таблица данных</param>
        /// <param name="iRow">Номер строки в <see cref="ds"/></param>
        /// <param name="colName">Название проверяемой колонки</param>
        /// <returns>Объект типизованной ячейки</returns>
        private AlfaValue GetValue(AlfaDataSet ds, int iRow, string colName)
        {
            // Returns null when the column name is empty or absent from the dataset; otherwise the
            // dataset's value, which may still be undefined.
            AlfaValue val = null;
            if (!string.IsNullOrEmpty(colName) && ds.Columns.Contains(colName))
            {
                val = ds.GetValue(iRow, colName);
            }

            return val;
        }

        /// <summary>Получить строковое значение указанной ячейки указанной строки <see cref="TorlafenDataSet"/></summary>
        /// <param name="ds">Таблица данных</param>
        /// <param name="iRow">Номер строки в <see cref="ds"/></param>
        /// <param name="colName">Название колонки</param>
        /// <returns>Строковое значение ячейки</returns>
        private string GetStrValueString(AlfaDataSet ds, int iRow, string colName)
        {
            return GetValueString(GetValue(ds, iRow, colName));
        }

        /// <summary>Получить строковое значение указанного <see cref="TorlafenValue"/></summary>
        /// <param name="val">Исходное типизованное значение <see cref="TorlafenValue"/></param>
        /// <returns>Строковое представление значения <see cref="TorlafenValue"/> </returns>
        private string GetValueString(AlfaValue val) 
        {
            // Null or empty values give an empty string, never null; a defined translation is
            // preferred over the raw datum.
            string rtn = string.Empty;
            if (!AlfaValue.IsNullOrEmpty(val))
            {
                rtn = val.TranslationDefined() 
                    ? val.TranslatedDatum.ToString() 
                    : val.Datum.ToString();
            }

            return rtn;
        }

        private void TryAddToSearch(GenericListDef.ListOptionsDef listDef, GenericListRowModel r, string aColName, string aStr)
        {
            // Null list options mean every column is searchable; otherwise only columns listed in
            // SearchedColumns contribute.
            if (listDef == null || listDef.SearchedColumns.Contains(aColName))
            {
                if (!string.IsNullOrEmpty(aStr))
                {
                    if (string.IsNullOrEmpty(r.SearchString))
                    {
                        r.SearchString = aStr;
                    }
                    else
                    {
                        // Values are joined with two spaces, so "Apple" then "Red" gives "Apple
                        // Red".
                        r.SearchString += "  " + aStr;
                    }
                }
            }
        }
        
    }
}
