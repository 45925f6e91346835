using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Common part of the REST answers. A call whose answer is a file and not JSON hands the raw
    /// bytes back in ResultData, which is never written into the JSON body.
    /// </summary>
    public class RestResponseBase
    {
        [JsonIgnore]
        public byte[] ResultData { get; set; }
    }
}
