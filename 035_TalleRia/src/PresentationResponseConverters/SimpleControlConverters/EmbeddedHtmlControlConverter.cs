/*
 * Passes an embedded HTML model's content unchanged into an HTML literal client model, the same
 * client type HtmlLiteralConverter produces, then applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class EmbeddedHtmlControlConverter
    {
        public static HtmlLiteralClientModel Convert(EmbeddedHtmlControlModel aModel)
        {
            HtmlLiteralClientModel client = new() { HtmlContent = aModel.HtmlContent };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
