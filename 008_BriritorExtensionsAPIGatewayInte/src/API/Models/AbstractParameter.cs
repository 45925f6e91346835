/*
 * Describes one parameter by name, description, access, pattern, required flag and vendor
 * extensions, as Json.NET reads or writes it under camel-case keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public class AbstractParameter
    {
        public AbstractParameter() { }

        /// <summary>
        /// Every argument is optional, so callers can set just the fields they need by name, while
        /// new AbstractParameter() itself resolves to the parameterless overload.
        /// </summary>
        public AbstractParameter(IDictionary<string, object> vendorExtensions = default(IDictionary<string, object>), string name = default(string), string description = default(string), bool? required = default(bool?), string access = default(string), string pattern = default(string))
        {
            VendorExtensions = vendorExtensions;
            Name = name;
            Description = description;
            Required = required;
            Access = access;
            Pattern = pattern;
        }
        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so an absent required value stays null and is distinct from an explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "required")]
        public bool? Required { get; set; }
        [JsonProperty(PropertyName = "access")]
        public string Access { get; set; }
        [JsonProperty(PropertyName = "pattern")]
        public string Pattern { get; set; }
    }
}
