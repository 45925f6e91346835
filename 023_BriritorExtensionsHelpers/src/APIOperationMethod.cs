/*
 * Describes one method of an API operation, with its binding, port and owning API, on top of the
 * inherited connection fields. Here "object_id" holds the method's own id, and "operation_id"
 * holds the value that APIOperation stores under "object_id". The stereotype, the message names
 * and the parameter list are ignored by JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.Helpers
{
    public class APIOperationMethod : ConnectionInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "operation_id")]
        public string Opeartion_Id { get; set; }

        [JsonProperty(PropertyName = "object_id")]
        public string OpeartionMathod_Id { get; set; }

        [JsonProperty(PropertyName = "methodType")]
        public string MethodType { get; set; }

        [JsonIgnore]
        public string Stereotype { get; set; }

        [JsonProperty(PropertyName = "binding")]
        public string BindingName { get; set; }

        [JsonProperty(PropertyName = "port")]
        public string PortType { get; set; }

        [JsonProperty(PropertyName = "api_id")]
        public string API_Id { get; set; }

        [JsonIgnore]
        public string InputMessage;

        [JsonIgnore]
        public string OutputMessage;
        public APIOperationMethod()
        {
            // Starts the list empty so parameters can be added without a null check; deserializing
            // leaves it empty because the property is ignored.
            APIOperationMethodPrameters = new List<APIOperationMethodParameter>();
        }

        [JsonIgnore]
        public List<APIOperationMethodParameter> APIOperationMethodPrameters { get; set; }
    }
}
