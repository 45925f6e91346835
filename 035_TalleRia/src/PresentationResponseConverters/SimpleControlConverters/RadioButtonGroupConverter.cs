/*
 * Maps a radio button group model onto a client model with position-keyed items, one selected key
 * as value, and the model's value-changed event name.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class RadioButtonGroupConverter
    {
        public static RadioButtonGroupClientModel Convert(RadioButtonGroupModel aModel)
        {
            RadioButtonGroupClientModel client = new()
            {
                Items = SelectItemsConverter.ToListItems(aModel),
                Value = SelectItemsConverter.SelectedKeys(aModel).LastOrDefault(),
                ValueChangedEventName = aModel.ValueChangedEventName,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
