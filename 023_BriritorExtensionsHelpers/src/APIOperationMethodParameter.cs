/*
 * Describes one parameter of an API operation method: JSON carries its name, description, data
 * type, type, mandatory flag and owning API, and the owning method under "operationMethod_id". Its
 * own id is an int under "object_id", unlike the string ids of operations and methods.
 * BriritorDataType and the two business-data fields stay out of JSON.
 */
using Newtonsoft.Json;
using System;

namespace Briritor.Extensions.Helpers
{
    public class APIOperationMethodParameter : ConnectionInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "dataType")]
        public string DataType { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "mandatory")]
        public bool Mandatory { get; set; }

        [JsonProperty(PropertyName = "object_id")]
        public int Param_Id { get; set; }

        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonProperty(PropertyName = "operationMethod_id")]
        public string OpeartionMathod_Id { get; set; }

        [JsonIgnore]
        public string BriritorDataType;

        [JsonIgnore]
        public QuanoLix.AlfaReference BusinessDataRef;

        [JsonIgnore]
        public string BusinessData;
    }
}
