/*
 * Contract for converting a presentation model into client control models, with an optional Update
 * hook that does nothing by default.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters;

public interface IPresentationModelToClientModelConverter<Tin>
{
    IAsyncEnumerable<AlfaControlClientModelBase> Convert(Tin presModel);

    async Task Update(Tin presModel, AlfaResponseClientModel respModel)
    {
        await Task.CompletedTask;
    }
}
