using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// Starts the client model of a server response with what every response carries: the skin
    /// version of the server's views. The parts are added by the callers.
    /// </summary>
    public class AlfaBaseResponseConverter
    {
        public AlfaResponseClientModel Create(BaseResponseModel aResponse)
        {
            return new AlfaResponseClientModel
            {
                SkinVersion = aResponse.ServerViewSkinVersion ?? string.Empty
            };
        }
    }
}
