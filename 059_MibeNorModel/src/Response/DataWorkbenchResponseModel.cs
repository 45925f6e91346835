/*
 * Carries untyped content objects as a response part, so any model can be placed in ContentModel.
 */
using Newtonsoft.Json;

namespace MibeNor.Model.Response
{
    public class DataWorkbenchResponseModel : ResponseModelPart
    {
        [JsonProperty]
        public object ContentModel
        {
            get;
            set;
        }

        public object DummyContentModel { get; set; }
    }
}
