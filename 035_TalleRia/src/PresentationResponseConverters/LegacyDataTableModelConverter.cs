/*
 * Wraps a legacy data table's server-rendered HTML model in its client model.
 * LegacyHTMLRenderingModelConverter converts the rendering model when there is one, and a null
 * rendering model leaves Content null. The shared control properties are added last.
 */
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class LegacyDataTableModelConverter
    {
        private readonly LegacyHTMLRenderingModelConverter _htmlRenderingConverter;

        public LegacyDataTableModelConverter(LegacyHTMLRenderingModelConverter htmlRenderingConverter)
        {
            _htmlRenderingConverter = htmlRenderingConverter;
        }

        public LegacyDataTableClientModel Convert(LegacyDataTableModel aModel)
        {
            LegacyDataTableClientModel client = new()
            {
                Content = aModel.HtmlRenderingModel == null ? null : _htmlRenderingConverter.Convert(aModel.HtmlRenderingModel),
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
