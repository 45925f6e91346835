/*
 * Maps a checked combo box model onto a tag box with selection controls. Items become list items
 * keyed by position, and the keys of all selected items together form the value, so several can be
 * chosen at once.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class CheckedComboBoxConverter
    {
        public static CheckedComboBoxClientModel Convert(CheckedComboBoxModel aModel)
        {
            CheckedComboBoxClientModel client = new()
            {
                Options = new DxTagBoxClientModel
                {
                    DataSource = SelectItemsConverter.ToListItems(aModel),
                    Value = SelectItemsConverter.SelectedKeys(aModel),
                    Placeholder = aModel.Placeholder,
                    NoDataText = aModel.NoDataText,
                    ShowSelectionControls = true,
                    TabIndex = aModel.TabIndex,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
