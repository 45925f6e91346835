/*
 * Wraps the select box options built by SelectBoxConverter into a combo box client model and
 * applies the shared common properties; all item, value and text handling lives in that converter.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Models.ClientContentModels.SelectorControls;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class ComboBoxConverter
    {
        public static ComboBoxClientModel Convert(ComboBoxModel aModel)
        {
            ComboBoxClientModel client = new()
            {
                Options = SelectBoxConverter.Convert(aModel)
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
