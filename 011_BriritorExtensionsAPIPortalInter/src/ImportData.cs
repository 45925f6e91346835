using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIPortalInterface
{
    /// <summary>
    /// Import data as per the API HOST connector required format
    /// </summary>
    public class ImportData
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ImportData()
        {
            // Data is created up front so callers can fill its lists without a null check, and
            // serialization always writes a Data object.
            Data = new Data();
        }
        /// <summary>
        /// Complete data to be imported 
        /// </summary>
        [JsonProperty(PropertyName = "Data")]
        public Data Data { get; set; }
    }
}
