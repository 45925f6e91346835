/*
 * Builds the client model for a property grid, which is a cell-editing data grid with one name
 * column and one value column. Convert walks the top-level items and flattens category children
 * into one row list, each child tagged with its category's position. When categories exist, the
 * grid groups rows by that position. A local function records the Id of the first row whose source
 * has an inline editor, and that Id is sent as EditingRowKey. CreateItem fills the type-specific
 * value and flags, and AddInlineEditor attaches drop-down settings for chooser editors.
 */
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AlfaPropertyGrid;
using TalleRia.Models.ClientContentModels.DxDataGrid;
using TalleRia.Support;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class AlfaPropertyGridModelConverter
        : IPresentationModelToClientModelConverter<PropertyGridModel>
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public AlfaPropertyGridModelConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        /// <summary>
        /// Returns an async sequence that yields exactly one client model, built after every item
        /// has been converted.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(PropertyGridModel presModel)
        {
            var items = new List<AlfaPropertyGridDataItemClientModel>();

            var categoriesText = new List<string>();
            // Captured and assigned by CreateTrackedItem, so it must be read only after the loop
            // has finished.
            string? editedItemKey = null;

            foreach (var item in (presModel.Items ?? []))
            {
                // Only top-level items are checked for IsCategory. A category's children are added
                // straight as rows, and a top-level item that is not a category gets a null
                // category index.
                if (item.IsCategory ?? false)
                {
                    categoriesText.Add(item.Caption ?? string.Empty);
                    var memberItems = item.Items ?? [];

                    // The index is taken right after the caption is added. The first category
                    // therefore gets 0, and its children carry 0 to match Categories[0].
                    var categoryIndex = categoriesText.Count - 1;
                    // AddRange runs the Select at once, so editedItemKey is already set when
                    // clientModel is built below.
                    items.AddRange(memberItems.Select(itm =>
                        CreateTrackedItem(itm, categoryIndex)));
                }
                else
                {
                    items.Add(CreateTrackedItem(item, null));
                }
            }

            var clientModel = new AlfaPropertyGridDxClientModel()
            {
                DataGrid = new()
                {
                    DataSource = items,
                    Columns = [
                        new DataGridColumnClientModel()
                        {
                            // The grouping settings are set only when at least one category
                            // exists. Rows are then grouped by their categoryIndex field, and with
                            // no categories the grid is flat.
                            DataField = "propertyName",
                            Name = "propName",
                            GroupIndex = categoriesText.Count == 0 ? null : 0,
                            CalculateGroupValue= categoriesText.Count == 0 ? null : "categoryIndex",
                            AllowEditing = false,                            
                            ShowWhenGrouped = categoriesText.Count == 0 ? null : true,
                            CssClass = "pg_name"
                        },
                        new DataGridColumnClientModel()
                        {
                            DataField = "propertyValue",
                            Name = "propValue",
                            AllowEditing = true,
                            CssClass = "pg_val_cell",
                            Alignment = "left"
                        }
                    ],
                    Editing = new() { AllowUpdating = true, Mode = "cell" },
                    KeyExpr = "id",
                    Paging = new() { Enabled = false },
                    ShowBorders = true,
                    ShowColumnLines = true,
                    ShowRowLines = true,
                    ShowColumnHeaders = false,
                },
                Categories = categoriesText.Count == 0 ? null : categoriesText,
                EditingRowKey = editedItemKey
            };

            // Copies the properties shared by all view controls from the presentation model onto
            // the client model.
            AlfaViewControlResponseCommonConverter.SetCommonProps(clientModel, presModel);

            // Gives the async iterator an await. No asynchronous work happens here.
            await Task.CompletedTask;

            yield return clientModel;

            // Defined inside Convert so it can assign the captured editedItemKey. The first row
            // with a non-null InlineEditor wins, and later rows leave the key unchanged.
            AlfaPropertyGridDataItemClientModel CreateTrackedItem(
                PropertyGridPropertyItemBase srcItem,
                int? categoryIndex)
            {
                var item = CreateItem(srcItem, categoryIndex);
                // This checks the InlineEditor of the source item whatever its type, while
                // CreateItem attaches a drop-down only for generic and icon items.
                if (editedItemKey is null && srcItem.InlineEditor is not null)
                {
                    editedItemKey = item.Id;
                }

                return item;
            }
        }

        /// <summary>
        /// Sets the fields common to every item, then adds the value and type flags for the matched
        /// subtype. A subtype not listed keeps a null PropertyValue and no type flag.
        /// </summary>
        private AlfaPropertyGridDataItemClientModel CreateItem(
            PropertyGridPropertyItemBase srcItem,
            int? categoryIndex)
        {
            var item = new AlfaPropertyGridDataItemClientModel()
            {
                Id = srcItem.Id,
                PropertyName = srcItem.Caption,
                CategoryIndex = categoryIndex,
                PropertyDescription = srcItem.Description,
                IsEditable = srcItem.IsEditable,
                IsReadOnly = srcItem.IsReadOnly,
            };

            switch (srcItem)
            {
                case PropertyGridPropertyItemGeneric generic:
                    item.PropertyValue = generic.Value;
                    item.IsExternalEditor = generic.IsExternalEditor;

                    if (generic.InlineEditor is not null)
                    {
                        AddInlineEditor(srcItem, item);
                    }

                    break;
                case PropertyGridPropertyItemIcon iconItem:
                    item.IsIcon = true;
                    var iconValue = iconItem.Value;
                    // A null icon value leaves both PropertyValue and IconUrl unset, but IsIcon is
                    // still true.
                    if (iconValue is not null)
                    {
                        item.PropertyValue = iconValue.IconName;
                        item.IconUrl = _iconSourceUrlProvider.GetIconSourceUrl(iconValue.IconRelativePath);
                    }

                    if (iconItem.InlineEditor is not null)
                    {
                        AddInlineEditor(srcItem,item);
                    }

                    break;
                case PropertyGridPropertyItemDateTime timeItem:
                    // A date with no value leaves PropertyValue null but still marks the row as a
                    // date.
                    if (timeItem.Value.HasValue)
                    {
                        // 2021-10-20
                        item.PropertyValue = timeItem.Value.Value.ToString("yyyy-MM-dd");
                    }
                    item.IsDate = true;
                    break;
                case PropertyGridPropertyItemColor colorItem:
                    item.IsColor = true;
                    item.PropertyValue = colorItem.Value;
                    break;
                case PropertyGridPropertyItemBool boolItem:
                    item.PropertyValue = boolItem.Value;
                    item.IsBoolean = true;
                    break;
            }

            return item;
        }

        /// <summary>
        /// Builds a drop-down box for a chooser or icon chooser editor and stores it on the target
        /// row. Any other editor type leaves the row unchanged.
        /// </summary>
        private void AddInlineEditor(
            PropertyGridPropertyItemBase srcItem,
            AlfaPropertyGridDataItemClientModel targetItem)
        {
            var editor = srcItem.InlineEditor;

            switch (editor)
            {
                case PropertyGridItemChooserModel chooserModel:
                    // Indices are sorted, so [2, 0] becomes [0, 2]. Null gives an empty selection,
                    // and the display text below then lists items in index order.
                    var selectedIndices = chooserModel.SelectedIndices
                        ?.OrderBy(i => i)
                        .ToArray() ?? [];
                    var chooserItems = chooserModel.Items ?? [];

                    var valueOffset = 0;


                    // Each key is the index plus valueOffset, which is zero here, so index 2 gives
                    // key "2". The same offset is sent as SelectedValueOffset.
                    var selectedKeys = selectedIndices
                        .Select(el => (el + valueOffset).ToString())
                        .ToArray();

                    var ddbModel = new DxDropDownBoxClientModel
                    {
                        AcceptCustomValue = chooserModel.AllowCustomValue,
                        DataSource = null,
                        ListOptions = new DxListClientModel
                        {
                            SelectionMode = chooserModel.IsMultiselect
                                ? "all"
                                : "single",
                            SelectedItemKeys = selectedKeys,
                            ShowSelectionControls = chooserModel.IsMultiselect,
                        },
                        Value = selectedKeys,
                        SelectedValueOffset = valueOffset,
                    };

                    targetItem.DropDownBox = ddbModel;
                    // Joins the chosen item texts, so items ["A", "B", "C"] with indices [0, 2]
                    // display as "A, C".
                    targetItem.DisplayValue = string.Join(", ", selectedIndices.Select(i => chooserItems[i]));
                    break;

                case PropertyGridIconChooserModel iconChooserModel:
                    // Gives a one-element array when an index is set and an empty array otherwise.
                    // The "?? 0" is never used, because HasValue was already checked.
                    var selectedIdx = iconChooserModel.SelectedIndex
                        .HasValue
                        ? [iconChooserModel.SelectedIndex ?? 0]
                        : Array.Empty<int>();

                    valueOffset = 0;

                    var selectedKey = selectedIdx
                        .Select(el => (el + valueOffset).ToString())
                        .ToArray();

                    var ddbModelIcons = new DxDropDownBoxClientModel
                    {
                        AcceptCustomValue = false,
                        DataSource = null,
                        ListOptions = new DxListClientModel
                        {
                            SelectionMode = "single",
                            SelectedItemKeys = selectedKey,
                            ShowSelectionControls = false,
                        },
                        Value = selectedKey,
                        SelectedValueOffset = valueOffset,
                    };

                    targetItem.DropDownBox = ddbModelIcons;

                    break;
            }
        }
    }
}
