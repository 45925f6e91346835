/*
 * Declares Newtonsoft.Json data classes that map JSON objects to and from C# properties, plus a
 * holder for one HTTP exchange. APIResponseWrapper holds a list of APIResponse, which nests
 * endpoints, resources with their REST methods, parameters, status codes and responses, and SOAP
 * methods with their messages. The create, post and status classes carry status text and links,
 * and the status class also holds a map of published APIs. SearchContext and SearchField form a
 * search request body. The only code is constructors that set properties, so the JsonProperty and
 * JsonIgnore attributes decide what is read and written.
 */
namespace Briritor.Extensions.APIPortalInterface
{
    using Newtonsoft.Json;
    using System.Net.Http;
    using System.Collections.Generic;

    /// <summary>
    /// A short summary record in which every field is a string.
    /// </summary>
    public class APIRefResponse
    {
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
        /// <summary>
        /// The JSON description value is read into link; this class has no separate description
        /// property and no link key.
        /// </summary>
        [JsonProperty("description")]
        public string link { get; set; }
        [JsonProperty("apiType")]
        public string apiType { get; set; }
        [JsonProperty("databaseId")]
        public string databaseId { get; set; }
        [JsonProperty("version")]
        public string version { get; set; }
        [JsonProperty("externalAPI")]
        public string externalAPI { get; set; }
    }
    /// <summary>
    /// Full API record; no property is initialized here, so a nested list stays null when its key
    /// is absent from the JSON.
    /// </summary>
    public class APIResponse
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("createDate")]
        public string createDate { get; set; }
        [JsonProperty("lastModified")]
        public string lastModified { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
        [JsonProperty("version")]
        public string version { get; set; }
        /// <summary>
        /// JsonIgnore overrides the JsonProperty under it, so icon is skipped when reading and
        /// writing; the same holds for versionFamilyRef, attachments, accessToken and policyList
        /// below.
        /// </summary>
        [JsonIgnore]
        [JsonProperty("icon")]
        public string icon { get; set; }
        [JsonProperty("systemVersion")]
        public string systemVersion { get; set; }
        [JsonIgnore]
        [JsonProperty("versionFamilyRef")]
        public string versionFamilyRef { get; set; }
        /// <summary>
        /// Endpoints for the API as a whole; each SoapMethodList entry carries its own endPointList
        /// of the same type.
        /// </summary>
        [JsonProperty("endPointList")]
        public IList<EndPointList> endPointList { get; set; }
        [JsonIgnore]
        [JsonProperty("attachments")]
        public IList<Attachment> attachments { get; set; }
        [JsonProperty("resources")]
        public IList<Resource> resources { get; set; }
        /// <summary>
        /// The C# name is isProtected and the JSON key is protected; a missing key leaves it false.
        /// </summary>
        [JsonProperty("protected")]
        public bool isProtected { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        /// <summary>
        /// SOAP operations for the API, each with its own message and endpoint lists, alongside the
        /// REST tree held under resources.
        /// </summary>
        [JsonProperty("soapMethodList")]
        public IList<SoapMethodList> soapMethodList { get; set; }
        [JsonIgnore]
        [JsonProperty("accessToken")]
        public string accessToken { get; set; }
        [JsonIgnore]
        [JsonProperty("policyList")]
        public IList<PolicyList> policyList { get; set; }
    }
    /// <summary>
    /// Matches a JSON object whose array sits under the key APIResponse and exposes it as root.
    /// </summary>
    public class APIResponseWrapper
    {
        [JsonProperty(PropertyName = "APIResponse")]
        public List<APIResponse> root { get; set; }

    }
    /// <summary>
    /// Endpoint entry used by both APIResponse and SoapMethodList; longDescription is ignored by
    /// the serializer, while the other six keys are read and written.
    /// </summary>
    public class EndPointList
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonIgnore]
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
        [JsonProperty("baseUrl")]
        public string baseUrl { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("type")]
        public string type { get; set; }
    }
    public class Attachment
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("uri")]
        public string uri { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
        [JsonProperty("adsGUID")]
        public string adsGUID { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    /// <summary>
    /// A REST method parameter; mandatory and multivalue are non-nullable bools, so an absent key
    /// and an explicit false both give false.
    /// </summary>
    public class Parameter
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("paramType")]
        public string paramType { get; set; }
        [JsonProperty("dataType")]
        public string dataType { get; set; }
        [JsonProperty("mandatory")]
        public bool mandatory { get; set; }
        [JsonProperty("multivalue")]
        public bool multivalue { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("defaultValue")]
        public string defaultValue { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
    }
    /// <summary>
    /// Used directly in a RestMethod and also inside each Respons entry.
    /// </summary>
    public class StatusCode
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    /// <summary>
    /// Describes a request or response body, with its schema kept as a plain string; Respons below
    /// has the same fields plus a statusCodes list.
    /// </summary>
    public class RequestRespons
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("schema")]
        public string schema { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    public class Respons
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("statusCodes")]
        public IList<StatusCode> statusCodes { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("schema")]
        public string schema { get; set; }
    }
    /// <summary>
    /// One HTTP operation under a Resource; httpMethod, inputContentType and outputContentType are
    /// free strings whose values are not checked here.
    /// </summary>
    public class RestMethod
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
        [JsonProperty("httpMethod")]
        public string httpMethod { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("inputContentType")]
        public string inputContentType { get; set; }
        [JsonProperty("outputContentType")]
        public string outputContentType { get; set; }
        [JsonProperty("parameters")]
        public IList<Parameter> parameters { get; set; }
        [JsonProperty("statusCodes")]
        public IList<StatusCode> statusCodes { get; set; }
        [JsonProperty("requestResponses")]
        public IList<RequestRespons> requestResponses { get; set; }
        [JsonProperty("responses")]
        public IList<Respons> responses { get; set; }
    }
    /// <summary>
    /// A path within the API together with the REST methods listed under it.
    /// </summary>
    public class Resource
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
        [JsonProperty("path")]
        public string path { get; set; }
        [JsonProperty("restMethods")]
        public IList<RestMethod> restMethods { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    public class SoapMessageList
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("inputMessage")]
        public string inputMessage { get; set; }
        [JsonProperty("outputMessage")]
        public string outputMessage { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    public class SoapMethodList
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("centraSiteKey")]
        public string centraSiteKey { get; set; }
        [JsonProperty("soapMessageList")]
        public IList<SoapMessageList> soapMessageList { get; set; }
        [JsonProperty("endPointList")]
        public IList<EndPointList> endPointList { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    public class PolicyList
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("shortDescription")]
        public string shortDescription { get; set; }
        [JsonProperty("longDescription")]
        public string longDescription { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
    }
    /// <summary>
    /// CreateAPIResponse and APIPostResponse share status, message and link; APIPostResponse adds
    /// itemLink and name.
    /// </summary>
    public class CreateAPIResponse
    {
        [JsonProperty("status")]
        public string status { get; set; }
        [JsonProperty("message")]
        public string message { get; set; }
        [JsonProperty("link")]
        public string link { get; set; }
    }
    public class APIPostResponse
    {
        [JsonProperty("status")]
        public string status { get; set; }
        [JsonProperty("message")]
        public string message { get; set; }
        [JsonProperty("link")]
        public string link { get; set; }
        [JsonProperty("itemLink")]
        public string itemLink { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
    }
    /// <summary>
    /// Processing status reply; msgCreationDate is a 64-bit number, while processedCount and
    /// pendingCount are 32-bit, so a count above 2,147,483,647 makes Newtonsoft.Json throw while
    /// reading.
    /// </summary>
    public class CreatedAPIStatusResponse
    {    
        [JsonProperty("msgCreationDate")]
        public long msgCreationDate { get; set; }   
        [JsonProperty("processedCount")]
        public int processedCount { get; set; }   
        [JsonProperty("pendingCount")]
        public int pendingCount { get; set; }                    
        [JsonProperty("message")]
        public string message { get; set; }
        [JsonProperty("status")]
        public string status { get; set; }
        /// <summary>
        /// Failures declares no members, so no value inside the JSON failures object is kept on it.
        /// </summary>
        [JsonProperty("failures")]
        public Failures failures { get; set; }
        /// <summary>
        /// Keyed by the property names inside the JSON publishedAPIs object; each value carries an
        /// API name, GUID and item identifier.
        /// </summary>
        [JsonProperty("publishedAPIs")]
        public IDictionary<string, APIDetails> publishedAPIs { get; set; }
    }
    public class Failures { }
    
    public class APIDetails
    {
        [JsonProperty("apiName")]
        public string apiName { get; set; }
        [JsonProperty("apiGUID")]
        public string apiGUID { get; set; }
        [JsonProperty("apiItemIdentifier")]
        public string apiItemIdentifier { get; set; }
    }
    /// <summary>
    /// Holds one HTTP request and response, with the body either as a single string in
    /// ResponseContent or as several strings in ResponseContentList; it has no JsonProperty
    /// attributes.
    /// </summary>
    public class HttpOperationResponse 
    {
        public HttpOperationResponse()
        {
            // Starting with an empty list lets callers add to it without a null check, though the
            // public setter can still replace it with null.
            ResponseContentList = new System.Collections.Generic.List<string>();
        }
        public HttpRequestMessage Request { get; set; }
        public HttpResponseMessage Response { get; set; }
        public List<string> ResponseContentList { get; set; }
        public string ResponseContent { get; set; }
    }
    /// <summary>
    /// SearchContext encapsulates the search criteria to be passed to the Rest api URL
    /// </summary>
    public class SearchContext
    {
        /// <summary>
        /// SearchTypes specifies the fields which can be used to search the objects in the portal
        /// </summary>
        public enum SearchTypes
        {
            /// <summary>
            /// EnumMember sets the text that an EnumMember-aware serializer, such as Newtonsoft's
            /// StringEnumConverter, writes for each member, and here each text equals the member
            /// name. SearchContext.Types is a list of strings, not of SearchTypes, so these values
            /// reach the JSON only after a caller turns them into text.
            /// </summary>
            [System.Runtime.Serialization.EnumMember(Value = "USER")]
            USER = 0,
            [System.Runtime.Serialization.EnumMember(Value = "GROUP")]
            GROUP = 1,
            [System.Runtime.Serialization.EnumMember(Value = "ASSERTION")]
            ASSERTION = 2,
            [System.Runtime.Serialization.EnumMember(Value = "APPLICATION")]
            APPLICATION = 3,
            [System.Runtime.Serialization.EnumMember(Value = "API")]
            API = 4,
            [System.Runtime.Serialization.EnumMember(Value = "ALIAS")]
            ALIAS = 5,
            [System.Runtime.Serialization.EnumMember(Value = "POLICY")]
            POLICY = 6,
            [System.Runtime.Serialization.EnumMember(Value = "POLICY_ACTION")]
            POLICY_ACTION = 7,
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SearchContext()
        { }
        /// <summary>
        /// Only types is required and the other arguments default to null; for example new
        /// SearchContext(new List&lt;string&gt; { "API" }, size: 10) sets Types to a one-item list
        /// and Size to 10, leaving Scope, Condition, ResponseFields and From null.
        /// </summary>
        public SearchContext(IList<string> types,
                          IList<SearchField> scope = null,
                          string condition = null,
                          IList<string> responseFields = null,
                          int? from = null,
                          int? size = null)
        {
            // The lists are stored by reference, not copied, so later changes to the caller's
            // lists show up in this object.
            Types = types;
            Scope = scope;
            Condition = condition;
            ResponseFields = responseFields;
            // From and Size are nullable so that null means not set; Newtonsoft.Json writes such a
            // null as JSON null unless the serializer settings drop null values.
            From = from;
            Size = size;
        }


        /// <summary>
        /// Specifies one or more types of objects that the search task searches.
        /// </summary>
        [JsonProperty(PropertyName = "types")]
        public IList<string> Types { get; set; }

        /// <summary>
        ///  Specifies the name and/or value of one or more fields on which search is to be done.
        /// </summary>
        [JsonProperty(PropertyName = "scope")]
        public IList<SearchField> Scope { get; set; }

        /// <summary>
        /// Encapsulates a search criteria. An empty string searches all objects, Note: this is case-sensitive
        /// </summary>
        [JsonProperty(PropertyName = "condition")]
        public string Condition { get; set; }

        /// <summary>
        /// Specifies the fields for which you want to display information about the objects returned in the search task response. 
        /// </summary>
        [JsonProperty(PropertyName = "responseFields")]
        public IList<string> ResponseFields { get; set; }

        /// <summary>
        /// Specifies the index for the first object to be returned in a page boundary.
        /// </summary>
        [JsonProperty(PropertyName = "from")]
        public int? From { get; set; }

        /// <summary>
        /// Specifies the number of objects returned in the search result.
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public int? Size { get; set; }

    }
    /// <summary>
    /// SearchField Consists of the attributes to specify the search criteria and attribute name on which the search is to be done.
    /// </summary>
    public class SearchField
    {
        /// <summary>
        /// new SearchField() binds to this parameterless constructor rather than to the
        /// all-optional one, because C# prefers the overload that needs no default arguments.
        /// </summary>
        public SearchField()
        { }
        /// <summary>
        /// Instantiate SearchField with the parameters.
        /// </summary>
        public SearchField(string attributeName = null, string keyword = null)
        {
            // Both values are assigned as given with no validation, so either may stay null.
            AttributeName = attributeName;
            Keyword = keyword;
        }
        /// <summary>
        /// Specifies the name of the Centrasite attribute on which the search is to be done.
        /// </summary>
        [JsonProperty(PropertyName = "attributeName")]
        public string AttributeName { get; set; }

        /// <summary>
        /// Specifies the attribute value or pattern used to search the given attributes.
        /// The search is case-insensitive and supports wildcards ie.,all character.
        /// Set it to null to return all the API Portal objects that are specified in the type.
        /// </summary>
        [JsonProperty(PropertyName = "keyword")]
        public string Keyword { get; set; }
    }
}
