/*
 * Builds select box options from a combo box model, giving each item a positional key and using
 * the selected item's key as the box's value.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public class SelectBoxConverter
    {
        public static DxSelectBoxClientModel Convert(ComboBoxModel aModel)
        {
            var controlItems = new List<DxSelectBoxItemClientModel>();

            string? selectedItemKey = null;
            // Keys are the item indices as strings: for items A, B (selected), C the keys are "0",
            // "1", "2" and Value becomes "1". If several items are selected, the last one wins.
            // With none selected, or no items, Value stays null.
            for (int i = 0; i < aModel.Items.Count; i++)
            {
                SelectItemModel selectItemModel = aModel.Items[i];
                string key = i.ToString();
                DxSelectBoxItemClientModel item = new(key, selectItemModel.Caption, selectItemModel.Selected);
                controlItems.Add(item);
                if (selectItemModel.Selected)
                    selectedItemKey = key;
            }

            var result = new DxSelectBoxClientModel
            {
                Placeholder = aModel.Placeholder,
                TabIndex = 0,
                DataSource = controlItems,
                Value = selectedItemKey,
                Visible = aModel.Invisible ? false : null,
                Disabled = aModel.Disabled,
                ElementAttr = new Dictionary<string, string?> { { "title", aModel.Tooltip} },
                ValueChangedEventName = aModel.ValueChangedEventName,
            };
            return result;
        }
    }
}
