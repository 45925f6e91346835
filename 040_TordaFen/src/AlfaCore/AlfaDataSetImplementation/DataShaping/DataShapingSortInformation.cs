/*
 * A sort entry whose JSON names selector and desc map to SortBy and IsDescending.
 */
using Newtonsoft.Json;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class DataShapingSortInformation
    {
        [JsonProperty("selector")]
        public string SortBy { get; set; }
        [JsonProperty("desc")]
        public bool IsDescending { get; set; }
    }

}
