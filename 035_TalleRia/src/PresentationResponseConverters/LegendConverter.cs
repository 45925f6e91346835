/*
 * Builds the legend's client output by handing its generic list control to the injected generic
 * list converter. Only the first control that converter yields is passed on, so the legend appears
 * on the client as that one list control.
 */
using System.Collections.Generic;
using System.Linq;
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class LegendConverter : IPresentationModelToClientModelConverter<LegendControlModel>
    {
        private readonly IPresentationModelToClientModelConverter<GenericListModel> _genericListConverter;

        public LegendConverter(IPresentationModelToClientModelConverter<AlfaViewModel> viewConverter,
            IPresentationModelToClientModelConverter<GenericListModel> genericListConverter)
        {
            _genericListConverter = genericListConverter;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(LegendControlModel aModel)
        {
            // FirstAsync throws InvalidOperationException when the list converter yields nothing,
            // so a legend always needs a convertible list.
            yield return await _genericListConverter.Convert(aModel.LegendGenericListCtrl).FirstAsync();
        }
    }
}
