/*
 * Copies an HTML input model's content, editor indicator class, caption and tooltip into an HTML
 * input client model, with the tooltip going to Hint, then applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class HtmlInputConverter
    {
        public static HtmlInputClientModel Convert(HtmlInputControlModel aModel)
        {
            HtmlInputClientModel client = new()
            {
                HtmlContent = aModel.HtmlContent,
                EditorIndicatorClass = aModel.EditorIndicatorClass,
                Caption = aModel.Caption,
                Hint = aModel.Tooltip,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
