/*
 * Defines the JSON shapes exchanged with the API portal and serialized with Newtonsoft.Json.
 * Request types for events, packages, plans, providers and the links between them derive from
 * ConnectionInfo. Response types stand alone and are read through wrapper classes whose only
 * property, root, holds a list. JsonProperty fixes the wire key of each property regardless of its
 * C# name or casing, and a few properties are kept out of JSON entirely by JsonIgnore.
 */
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json;

namespace Briritor.Extensions.APIPortalInterface
{

    /////////////////////API POST EVENTS

    public class Event : ConnectionInfo
    {
        /// <summary>
        /// The Event request carries executor, consumer, package, plan, provider and tenant details
        /// as flat top-level keys, while EventResponse groups similar values under executor and
        /// contextdata objects.
        /// </summary>
        [JsonProperty(PropertyName = "source_id")]
        public string sourceId { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string type { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string status { get; set; }

        [JsonProperty(PropertyName = "creationdate")]
        public string creationdate { get; set; }

        [JsonProperty(PropertyName = "executor_firstname")]
        public string executorFirstname { get; set; }

        [JsonProperty(PropertyName = "executor_name")]
        public string executorName { get; set; }

        [JsonProperty(PropertyName = "executor_lastname")]
        public string executorLastname { get; set; }

        [JsonProperty(PropertyName = "executor_email")]
        public string executorEmail { get; set; }

        [JsonProperty(PropertyName = "executor_id")]
        public string executorId { get; set; }

        /// <summary>
        /// On serialization the key is written exactly as given, mixed case included.
        /// </summary>
        [JsonProperty(PropertyName = "consumer_appName")]
        public string consumerAppName { get; set; }

        [JsonProperty(PropertyName = "package_id")]
        public string packageId { get; set; }

        [JsonProperty(PropertyName = "plan_id")]
        public string planId { get; set; }

        [JsonProperty(PropertyName = "external_provider_id")]
        public string externalProviderId { get; set; }

        [JsonProperty(PropertyName = "tenant")]
        public string tenant { get; set; }

        [JsonProperty(PropertyName = "api_id")]
        public string apiId { get; set; }

    }

    public class EventResponseWrapper
    {
        /// <summary>
        /// Responses are read as an object whose root key holds the array of events; if root is
        /// absent the list stays null.
        /// </summary>
        [JsonProperty(PropertyName = "root")]
        public List<EventResponse> root { get; set; }

    }

    public class EventResponse
    {
        /// <summary>
        /// Executor, source and context data arrive as nested objects rather than as flat keys.
        /// </summary>
        [JsonProperty(PropertyName = "executor")]
        public Executor executor { get; set; }

        [JsonProperty(PropertyName = "source")]
        public Source source { get; set; }

        [JsonProperty(PropertyName = "contextdata")]
        public Contextdata contextdata { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string type { get; set; }

        /// <summary>
        /// The response names its identifier eventid, unlike the id key of the Event request.
        /// </summary>
        [JsonProperty(PropertyName = "eventid")]
        public string eventid { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string status { get; set; }

        [JsonProperty(PropertyName = "creationdate")]
        public string creationdate { get; set; }
    }

    public class Executor
    {
        [JsonProperty(PropertyName = "firstname")]
        public string firstname { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "lastname")]
        public string lastname { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string email { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
    }

    public class Source
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "externalref")]
        public string externalref { get; set; }
    }

    public class Contextdata
    {
        /// <summary>
        /// These properties use the wire key as their C# name, so renaming one changes nothing on
        /// the wire while its JsonProperty stays.
        /// </summary>
        [JsonProperty(PropertyName = "consumer_appName")]
        public string consumer_appName { get; set; }

        [JsonProperty(PropertyName = "consumer_appDesc")]
        public string consumer_appDesc { get; set; }

        /// <summary>
        /// In Newtonsoft.Json, JsonIgnore takes precedence over JsonProperty, so this value is
        /// neither written nor read and the key given here has no effect.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "consumer_app_redirect_uri")]
        public string consumer_app_redirect_uri { get; set; }

        [JsonProperty(PropertyName = "domain_id")]
        public string domain_id { get; set; }

        [JsonProperty(PropertyName = "plan_id")]
        public string plan_id { get; set; }

        [JsonProperty(PropertyName = "provider_id")]
        public string provider_id { get; set; }

        /// <summary>
        /// Also ignored, so redirect_uris stays null after deserialization.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "redirect_uris")]
        public IList<string> redirect_uris { get; set; }

        [JsonProperty(PropertyName = "tenant")]
        public string tenant { get; set; }

        /// <summary>
        /// The dot is part of a literal key named api.id, not a path into a nested api object.
        /// </summary>
        [JsonProperty(PropertyName = "api.id")]
        public string api_id { get; set; }
    }

    /////////////////////API POST PACKAGE

    public class Package : ConnectionInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public string lastModified { get; set; }

        [JsonProperty(PropertyName = "createDate")]
        public string createDate { get; set; }

        [JsonProperty(PropertyName = "identifier")]
        public string identifier { get; set; }

        /// <summary>
        /// The PascalCase C# name still maps to the camelCase key externalKey.
        /// </summary>
        [JsonProperty(PropertyName = "externalKey")]
        public string ExternalKey { get; set; }

        /// <summary>
        /// A non-nullable bool is always written, as false when it was never set.
        /// </summary>
        [JsonProperty(PropertyName = "deprecated")]
        public bool deprecated { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string description { get; set; }
    }

    public class PackageResponseWrapper
    {
        /// <summary>
        /// The package list sits under root, in the same wrapper form as events.
        /// </summary>
        [JsonProperty(PropertyName = "root")]
        public List<PackageResponse> root { get; set; }

    }

    /////////////////////API POST PACKAGE API
    public class PackageAPI : ConnectionInfo
    {
        /// <summary>
        /// Links one package to one API through their ids.
        /// </summary>
        [JsonProperty(PropertyName = "package_id")]
        public string package_id { get; set; }

        [JsonProperty(PropertyName = "api_id")]
        public string api_id { get; set; }
    }

    /////////////////////API POST PACKAGE PLAN
    public class PackagePlan : ConnectionInfo
    {

        /// <summary>
        /// Links one plan to one package through their ids.
        /// </summary>
        [JsonProperty(PropertyName = "package_id")]
        public string package_id { get; set; }

        [JsonProperty(PropertyName = "plan_id")]
        public string plan_id { get; set; }
    }

    /////////////////////API POST PACKAGE RESPONSE
    public class PackageResponse
    {
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public string lastModified { get; set; }

        [JsonProperty(PropertyName = "createDate")]
        public string createDate { get; set; }

        [JsonProperty(PropertyName = "identifier")]
        public string identifier { get; set; }

        [JsonProperty(PropertyName = "centraSiteKey")]
        public string centraSiteKey { get; set; }

        [JsonProperty(PropertyName = "deprecated")]
        public bool deprecated { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string description { get; set; }

    }
    /////////////////////API POST PLAN

    public class Plan : ConnectionInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "deprecated")]
        public bool deprecated { get; set; }

        /// <summary>
        /// The request flattens cost into three cost_ keys, while PlanResponse reads them as a
        /// nested cost object with currency, value and duration.
        /// </summary>
        [JsonProperty(PropertyName = "cost_currency")]
        public string cost_currency { get; set; }

        /// <summary>
        /// The amount is a string on both the request and the response, so any numeric conversion
        /// is left to callers.
        /// </summary>
        [JsonProperty(PropertyName = "cost_value")]
        public string cost_value { get; set; }

        [JsonProperty(PropertyName = "cost_duration")]
        public string cost_duration { get; set; }

        [JsonProperty(PropertyName = "externalKey")]
        public string ExternalKey { get; set; }
    }

    /////////////////////API GET PLAN
    public class PlanResponse
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string description { get; set; }

        [JsonProperty(PropertyName = "deprecated")]
        public bool deprecated { get; set; }

        [JsonProperty(PropertyName = "cost")]
        public Cost cost { get; set; }

        /// <summary>
        /// An absent security key leaves this list null.
        /// </summary>
        [JsonProperty(PropertyName = "security")]
        public IList<string> security { get; set; }

        [JsonProperty(PropertyName = "centraSiteKey")]
        public string centraSiteKey { get; set; }
    }

    public class Cost
    {
        [JsonProperty(PropertyName = "currency")]
        public string currency { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string value { get; set; }

        [JsonProperty(PropertyName = "duration")]
        public string duration { get; set; }
    }

    public class PlanResponseWrapper
    {
        [JsonProperty(PropertyName = "root")]
        public List<PlanResponse> root { get; set; }

    }

    /////////////////////API POST PROVIDER
    public class Provider : ConnectionInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string description { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public string lastModified { get; set; }

        [JsonProperty(PropertyName = "createDate")]
        public string createDate { get; set; }

        [JsonProperty(PropertyName = "externalKey")]
        public string externalKey { get; set; }

        [JsonProperty(PropertyName = "providerurl")]
        public string providerurl { get; set; }

        [JsonProperty(PropertyName = "credentials")]
        public string credentials { get; set; }

        /// <summary>
        /// retryCount is an int, so a missing key reads as 0 and an unset value is written as 0.
        /// </summary>
        [JsonProperty(PropertyName = "retryCount")]
        public int retryCount { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string version { get; set; }

        /// <summary>
        /// Ignored here, so hasExternalKeyProvider is never sent, although ProviderResponse does
        /// read the same key.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "hasExternalKeyProvider")]
        public bool hasExternalKeyProvider { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
    }

    /////////////////////API POST PROVIDER API
    public class ProviderAPI : ConnectionInfo
    {
        /// <summary>
        /// The key written is provider_id even though the property is named package_id, so callers
        /// set package_id to fill provider_id.
        /// </summary>
        [JsonProperty(PropertyName = "provider_id")]
        public string package_id { get; set; }

        [JsonProperty(PropertyName = "api_id")]
        public string api_id { get; set; }
    }

    /////////////////////API POST PROVIDER RESPONSE
    public class ProviderResponse
    {
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonProperty(PropertyName = "shortDescription")]
        public string shortDescription { get; set; }

        [JsonProperty(PropertyName = "longDescription")]
        public string longDescription { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public string lastModified { get; set; }

        [JsonProperty(PropertyName = "createDate")]
        public string createDate { get; set; }

        /// <summary>
        /// apiportaluuid appears only on the response, next to the id key.
        /// </summary>
        [JsonProperty(PropertyName = "apiportaluuid")]
        public string apiportaluuid { get; set; }

        [JsonProperty(PropertyName = "providerurl")]
        public string providerurl { get; set; }

        [JsonProperty(PropertyName = "credentials")]
        public string credentials { get; set; }

        [JsonProperty(PropertyName = "retryCount")]
        public int retryCount { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string version { get; set; }

        /// <summary>
        /// Read here, unlike in Provider, where the same key is ignored.
        /// </summary>
        [JsonProperty(PropertyName = "hasExternalKeyProvider")]
        public bool hasExternalKeyProvider { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

    }

    public class ProviderResponseWrapper
    {
        /// <summary>
        /// Provider responses also arrive as a list under root.
        /// </summary>
        [JsonProperty(PropertyName = "root")]
        public List<ProviderResponse> root { get; set; }

    }
}
