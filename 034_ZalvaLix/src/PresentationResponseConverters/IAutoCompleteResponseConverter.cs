/*
 * Declares a contract that turns an autocomplete response part and load options into a DevExtreme
 * LoadResult.
 */
using MibeNor.Model.Response;
using DevExtreme.AspNet.Data.ResponseModel;

namespace ZalvaLix.PresentationResponseConverters
{
    public interface IAutoCompleteResponseConverter
    {
        LoadResult Convert(AutocompleteResponseModelPart aResponse, Models.BriritorDataLoadSourceOptions loadOptions);
    }
}
