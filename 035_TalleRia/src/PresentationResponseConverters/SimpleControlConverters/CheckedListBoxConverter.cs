/*
 * Maps a checked list box model onto a list client model in multiple-selection mode with selection
 * controls shown. Item positions become keys, and the selected positions become the selected keys.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class CheckedListBoxConverter
    {
        public static CheckedListBoxClientModel Convert(CheckedListBoxModel aModel)
        {
            CheckedListBoxClientModel client = new()
            {
                Options = new DxListClientModel
                {
                    DataSource = SelectItemsConverter.ToListItems(aModel),
                    SelectedItemKeys = SelectItemsConverter.SelectedKeys(aModel),
                    SelectionMode = DxListClientModel.SelectionModeType.Multiple,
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
