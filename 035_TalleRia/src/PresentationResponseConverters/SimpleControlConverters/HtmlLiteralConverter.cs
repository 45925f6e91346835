/*
 * Passes the literal's HTML content unchanged into an HTML literal client model, as
 * EmbeddedHtmlControlConverter does for its model, and applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class HtmlLiteralConverter
    {
        public static HtmlLiteralClientModel Convert(HtmlLiteralControlModel aModel)
        {
            HtmlLiteralClientModel client = new() { HtmlContent = aModel.HtmlContent };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
