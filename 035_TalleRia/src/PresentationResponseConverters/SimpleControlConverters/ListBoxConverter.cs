/*
 * Maps a list box model onto a list client model with position keys, selected keys, search flag,
 * tab index and a title attribute, taking the selection mode from the model and applying the
 * shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class ListBoxConverter
    {
        /// <summary>
        /// The list selects as the control's selection mode says (single when it says none).
        /// </summary>
        public static ListBoxClientModel Convert(ListBoxModel aModel)
        {
            ListBoxClientModel client = new()
            {
                Options = new DxListClientModel
                {
                    DataSource = SelectItemsConverter.ToListItems(aModel),
                    SelectedItemKeys = SelectItemsConverter.SelectedKeys(aModel),
                    SelectionMode = string.IsNullOrEmpty(aModel.SelectionMode) ? DxListClientModel.SelectionModeType.Single : aModel.SelectionMode,
                    SearchEnabled = aModel.SearchEnabled,
                    TabIndex = aModel.TabIndex,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip } },
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
