/*
 * Maps an editable combo box model onto a select box with searching enabled. Items are keyed by
 * position, the last selected item's key becomes the value, and the model's value-changed event
 * name is passed on.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class EditableComboBoxConverter
    {
        /// <summary>
        /// The items are offered as in a combo box; a typed value is taken as well, and the text
        /// shown is the control's data.
        /// </summary>
        public static EditableComboBoxClientModel Convert(EditableComboBoxModel aModel)
        {
            EditableComboBoxClientModel client = new()
            {
                Options = new DxSelectBoxClientModel
                {
                    Placeholder = aModel.Placeholder,
                    TabIndex = aModel.TabIndex,
                    DataSource = aModel.Items.Select((item, i) => new DxSelectBoxItemClientModel(i.ToString(), item.Caption, item.Selected)).ToList(),
                    Value = SelectItemsConverter.SelectedKeys(aModel).LastOrDefault(),
                    Text = aModel.Data,
                    AcceptCustomValue = true,
                    SearchEnabled = true,
                    ElementAttr = new Dictionary<string, string?> { { "title", aModel.Tooltip } },
                    ValueChangedEventName = aModel.ValueChangedEventName,
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
