/*
 * Builds a client list control from a data quality findings model. Each finding is rendered to
 * HTML through a view whose name the factory picks for that item. The HTML, the item id and
 * optional resolution data are wrapped in a list item. The list is set to non-selectable and
 * always visible, common properties are copied, and one model is yielded.
 */
using MibeNor.Model.Response.AlfaControlModels.ControlToolbar;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace TalleRia.PresentationResponseConverters
{
    public class DataQualityFindingsControlModelResponseConverter
        : IPresentationModelToClientModelConverter<MibeNor.Model.Response.DataQualityFindings.DataQualityFindingsControlModel>
    {
        private readonly IconSourceConverter _iconSourceConverter;
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly TalleRia.Factories.ControlViewNameFactory _controlViewNameFactory;
        private readonly IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.ControlToolbar.ControlToolbarModel> _toolbarConverter;

        public DataQualityFindingsControlModelResponseConverter(
            IconSourceConverter iconSourceConverter,
            ViewToStringRenderer viewRenderer,
            TalleRia.Factories.ControlViewNameFactory controlViewNameFactory,
            IPresentationModelToClientModelConverter<ControlToolbarModel> toolbarConverter)
        {
            _iconSourceConverter = iconSourceConverter;
            _viewRenderer = viewRenderer;
            _controlViewNameFactory = controlViewNameFactory;
            _toolbarConverter = toolbarConverter;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(MibeNor.Model.Response.DataQualityFindings.DataQualityFindingsControlModel dqFindings)
        {
            // The list is presized to the item count; null `Items` gives an empty list.
            var rawItems = new List<DxDataQualityFindingListItemClientModel>(dqFindings.Items?.Count ?? 0);
            foreach (var item in dqFindings.Items ?? [])
            {
                var viewName = _controlViewNameFactory.GetControlViewName(item);
                // Each render is awaited before the next item starts, so items render one at a
                // time and keep their input order.
                var viewHtml = await _viewRenderer.RenderAsync(viewName, item, true);
                // `ResolutionId` and `ServerEventName` are both null when the finding has no
                // `Resolution`.
                var itemModel = new DxDataQualityFindingListItemClientModel()
                {
                    Template = viewHtml,
                    Key = item.Id,
                    ResolutionId = item.Resolution?.Id,
                    ServerEventName = item.Resolution?.ServerEventTypeName
                };
                rawItems.Add(itemModel);
            }

            // `SelectionMode` "none" leaves list entries unselectable, and `Visible` is forced to
            // true.
            var result = new TalleRia.Models.ClientContentModels.AlfaDataQualityFindingControlClientModel()
            {
                Options = new DxListClientModel()
                {
                    SelectionMode = "none",
                    DataSource = rawItems,
                },
                Visible = true
            };
            // Shared properties from `dqFindings` are copied onto the result before it is yielded.
            AlfaViewControlResponseCommonConverter.SetCommonProps(result, dqFindings);
            yield return result;
        }
    }
}
