/*
 * Container for one Newtonsoft.Json payload that groups API Portal entities into one list per
 * kind. The constructor sets every list to an empty List, so code can Add without null checks and
 * a new object serializes empty arrays. When deserializing, a key absent from the JSON leaves that
 * empty list in place, while an explicit JSON null sets the list to null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIPortalInterface
{
    public  class Data
    {
        public Data()
        {
            APIs = new List<API>();
            APIOperations = new List<APIOperation>();
            Plans = new List<Plan>();
            Packages = new List<Package>();
            Events = new List<Event>();
            PackageAPIs = new List<PackageAPI>();
            PackagePlans = new List<PackagePlan>();
            ProviderAPIs = new List<ProviderAPI>();
            Providers = new List<Provider>();
            APIOperationMethods = new List<APIOperationMethod>();
            APIOperationMethodParameters = new List<APIOperationMethodParameter>();
        }

        /// <summary>
        /// The JSON key is spelled APIOperationMethodPrameters, unlike the property name, so
        /// payloads must use that spelling for this list to bind.
        /// </summary>
        [JsonProperty(PropertyName = "APIOperationMethodPrameters")]
        public List<APIOperationMethodParameter> APIOperationMethodParameters { get; set; }

        [JsonProperty(PropertyName = "APIOperationMethods")]
        public List<APIOperationMethod> APIOperationMethods { get; set; }

        [JsonProperty(PropertyName = "APIs")]
        public List<API> APIs { get; set; }

        [JsonProperty(PropertyName = "APIOperations")]
        public List<APIOperation> APIOperations { get; set; }

        [JsonProperty(PropertyName = "Plans")]
        public List<Plan> Plans { get; set; }

        [JsonProperty(PropertyName = "Packages")]
        public List<Package> Packages { get; set; }

        [JsonProperty(PropertyName = "PackageAPIs")]
        public List<PackageAPI> PackageAPIs { get; set; }

        [JsonProperty(PropertyName = "PackagePlans")]
        public List<PackagePlan> PackagePlans { get; set; }

        [JsonProperty(PropertyName = "Providers")]
        public List<Provider> Providers { get; set; }

        [JsonProperty(PropertyName = "ProviderAPIs")]
        public List<ProviderAPI> ProviderAPIs { get; set; }

        [JsonProperty(PropertyName = "Events")]
        public List<Event> Events { get; set; }
    }
}
