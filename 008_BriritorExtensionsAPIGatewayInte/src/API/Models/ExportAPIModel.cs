/*
 * Models the nested JSON of an exported API. ExportResponse holds "apiResponse", whose "api" is an
 * ExportGatewayAPI, whose "apiDefinition" is an ExportRestAPI carrying info, paths, definitions,
 * parameters, responses and operationsInfo. Reading {"apiResponse":{"api":{...}}} therefore walks
 * ExportResponse, then ExportAPIResponse, then ExportGatewayAPI, then ExportRestAPI, and any level
 * whose key is missing stays null. Members tagged JsonIgnore take no part in JSON even where a
 * JsonProperty also names a key, so only constructors or assignments fill them. Free-form parts
 * such as request-body content and parameter schemas are held as JToken, so whatever JSON appears
 * there is kept as parsed.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    public  class ExportResponse
    {
        /// <summary>
        /// This is the outer wrapper. When the JSON lacks "apiResponse", APIResponse is null, so
        /// callers must check it before reading Api.
        /// </summary>
        [JsonProperty(PropertyName = "apiResponse")]
        public ExportAPIResponse APIResponse { get; set; }
    }

    public  class ExportAPIResponse
    {
        [JsonProperty(PropertyName = "api")]
        public ExportGatewayAPI Api { get; set; }
    }

    /// <summary>
    /// Matches GatewayAPI member for member, with three differences: it holds an ExportRestAPI
    /// definition, adds "apiDocuments", and lacks "apiGroups" and "schemes". Apart from the
    /// ConnectionInfo base the two classes are separate, so a member added to one does not appear
    /// in the other.
    /// </summary>
    public class ExportGatewayAPI : ConnectionInfo
    {
        /// <summary>
        /// JsonIgnore keeps this out of JSON in both directions. It starts as AlfaReference.Empty
        /// rather than null.
        /// </summary>
        [JsonIgnore] public AlfaReference AlfaRef { get; set; } = AlfaReference.Empty;

        public ExportGatewayAPI() { }

        /// <summary>
        /// Assigns every listed field. ApiDocuments, Host and BasePath are not parameters, so they
        /// stay null unless set later or deserialized. From outside, this is the only way to set
        /// the private-set members.
        /// </summary>
        public ExportGatewayAPI(ExportRestAPI apiDefinition = default,
            IList<Endpoint> nativeEndpoint = default,
            string apiName = default,
            string apiVersion = default,
            string apiDescription = default,
            string maturityState = default,
            bool? isActive = default,
            string type = default,
            string owner = default,
            IList<string> policies = default,
            string rootFileName = default,
            IList<Scope> scopes = default,
            IList<string> publishedPortals = default,
            string creationDate = default,
            string lastModified = default,
            string prevVersion = default,
            string nextVersion = default,
            int? systemVersion = default,
            string id = default,
            string oauth2ScopeName = default)
        {
            ApiDefinition = apiDefinition;
            NativeEndpoint = nativeEndpoint;
            ApiName = apiName;
            ApiVersion = apiVersion;
            ApiDescription = apiDescription;
            MaturityState = maturityState;
            IsActive = isActive;
            Type = type;
            Owner = owner;
            Policies = policies;
            RootFileName = rootFileName;
            Scopes = scopes;
            PublishedPortals = publishedPortals;
            CreationDate = creationDate;
            LastModified = lastModified;
            PrevVersion = prevVersion;
            NextVersion = nextVersion;
            SystemVersion = systemVersion;
            Id = id;
            Oauth2ScopeName = oauth2ScopeName;
        }

        [JsonProperty(PropertyName = "apiDefinition")]
        public ExportRestAPI ApiDefinition { get; set; }

        /// <summary>
        /// Newtonsoft still fills this private setter from "nativeEndpoint" because JsonProperty
        /// lets it use non-public setters.
        /// </summary>
        [JsonProperty(PropertyName = "nativeEndpoint")]
        public IList<Endpoint> NativeEndpoint { get; private set; }

        [JsonProperty(PropertyName = "apiName")]
        public string ApiName { get; set; }

        [JsonProperty(PropertyName = "apiVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty(PropertyName = "apiDescription")]
        public string ApiDescription { get; set; }

        [JsonProperty(PropertyName = "maturityState")]
        public string MaturityState { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool? IsActive { get; private set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "apiDocuments")]
        public IList<string> ApiDocuments { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        [JsonProperty(PropertyName = "policies")]
        public IList<string> Policies { get; set; }

        /// <summary>
        /// JsonIgnore overrides the key named here. With the private setter, only the constructor
        /// can give this a value.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "rootFileName")]
        public string RootFileName { get; private set; }

        [JsonProperty(PropertyName = "scopes")]
        public IList<Scope> Scopes { get; set; }

        [JsonProperty(PropertyName = "publishedPortals")]
        public IList<string> PublishedPortals { get; set; }

        /// <summary>
        /// These date fields stay unparsed strings exactly as they arrive.
        /// </summary>
        [JsonProperty(PropertyName = "creationDate")]
        public string CreationDate { get; private set; }

        [JsonProperty(PropertyName = "lastModified")]
        public string LastModified { get; private set; }

        [JsonProperty(PropertyName = "prevVersion")]
        public string PrevVersion { get; private set; }

        [JsonProperty(PropertyName = "nextVersion")]
        public string NextVersion { get; private set; }

        [JsonProperty(PropertyName = "systemVersion")]
        public int? SystemVersion { get; private set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Ignored by JSON in both directions; it is set only by the constructor or by assignment.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "oauth2ScopeName")]
        public string Oauth2ScopeName { get; set; }

        /// <summary>
        /// These Host and BasePath belong to the gateway record. ExportRestAPI has its own pair
        /// under "apiDefinition", and nothing here keeps the two in step.
        /// </summary>
        [JsonProperty(PropertyName = "host")]
        public string Host { get; set; }

        [JsonProperty(PropertyName = "basePath")]
        public string BasePath { get; set; }
    }

    /// <summary>
    /// Holds the API definition body. Its keys match Swagger 2.0 document fields (info, host,
    /// basePath, schemes, consumes, produces, paths, definitions, parameters, responses), plus
    /// operationsInfo, nativeUri and wsdl.
    /// </summary>
    public class ExportRestAPI : API
    {
        public ExportRestAPI() { }

        /// <summary>
        /// Passes title, version, description and uri to the API base constructor and stores the
        /// rest here. Type, OperationsInfo, nativeUri and wsdl are not parameters, so they are set
        /// only by deserialization or assignment.
        /// </summary>
        public ExportRestAPI(string title = default,
            string version = default,
            string description = default,
            IList<string> uri = default,
            Info info = default,
            string host = default,
            string basePath = default,
            IList<Tag> tags = default,
            IList<string> schemes = default,
            IList<string> consumes = default,
            IList<string> produces = default,
            IDictionary<string, Path> paths = default,
            IDictionary<string, Model> definitions = default,
            IDictionary<string, Parameter> parameters = default,
            IList<AbstractParameter> baseUriParameters = default,
            IDictionary<string, Response> responses = default,
            IList<ExternalDocs> externalDocs = default,
            IDictionary<string, object> vendorExtensions = default) : base(title, version, description, uri)
        {
            Info = info;
            Host = host;
            BasePath = basePath;
            Tags = tags;
            Schemes = schemes;
            Consumes = consumes;
            Produces = produces;
            Paths = paths;
            Definitions = definitions;
            Parameters = parameters;
            BaseUriParameters = baseUriParameters;
            Responses = responses;
            ExternalDocs = externalDocs;
            VendorExtensions = vendorExtensions;
        }

        [JsonProperty(PropertyName = "info")]
        public Info Info { get; set; }

        [JsonProperty(PropertyName = "host")]
        public string Host { get; set; }

        [JsonProperty(PropertyName = "basePath")]
        public string BasePath { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Tags, BaseUriParameters, ExternalDocs and VendorExtensions are all JsonIgnore'd. Any
        /// values the JSON has for those keys are dropped on read and never written back.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "tags")]
        public IList<Tag> Tags { get; set; }

        [JsonProperty(PropertyName = "schemes")]
        public IList<string> Schemes { get; set; }

        [JsonProperty(PropertyName = "consumes")]
        public IList<string> Consumes { get; set; }

        [JsonProperty(PropertyName = "produces")]
        public IList<string> Produces { get; set; }

        /// <summary>
        /// Keyed by path string, for example "/orders/{id}", with each entry holding a Path object.
        /// </summary>
        [JsonProperty(PropertyName = "paths")]
        public IDictionary<string, Path> Paths { get; set; }

        /// <summary>
        /// Each entry gives an operation's name, enabled flag, namespace, bindings and soapAction.
        /// </summary>
        [JsonProperty(PropertyName = "operationsInfo")]
        public IList<OperationsInfo> OperationsInfo { get; set; }

        [JsonProperty(PropertyName = "definitions")]
        public IDictionary<string, Model> Definitions { get; set; }

        [JsonProperty(PropertyName = "parameters")]
        public IDictionary<string, Parameter> Parameters { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "baseUriParameters")]
        public IList<AbstractParameter> BaseUriParameters { get; set; }

        [JsonProperty(PropertyName = "responses")]
        public IDictionary<string, Response> Responses { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "externalDocs")]
        public IList<ExternalDocs> ExternalDocs { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        /// <summary>
        /// The JsonProperty attributes fix the keys "nativeUri" and "wsdl" whatever the C# member
        /// names are. Both values are kept as given, without parsing.
        /// </summary>
        [JsonProperty(PropertyName = "nativeUri")] public IList<string> nativeUri { get; set; }

        [JsonProperty(PropertyName = "wsdl")] public string wsdl { get; set; }

    }

    /// <summary>
    /// All three members serialize. However, the ExternalDocs properties on ExportRestAPI and
    /// Operation are ignored, so within these models this type reaches JSON only through
    /// Model.ExternalDocs.
    /// </summary>
    public class ExternalDocs
    {
        public ExternalDocs() { }

        public ExternalDocs(string description = default,
            string url = default,
            IDictionary<string, object> vendorExtensions = default)
        {
            Description = description;
            Url = url;
            VendorExtensions = vendorExtensions;
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }
    }

    /// <summary>
    /// Only description, version and title take part in JSON. vendorExtensions, termsOfService,
    /// contact and license are ignored, so Contact and License are filled only through the
    /// constructor or by assignment.
    /// </summary>
    public class Info
    {
        public Info() { }

        public Info(IDictionary<string, object> vendorExtensions = default,
            string description = default,
            string version = default,
            string title = default,
            string termsOfService = default,
            Contact contact = default,
            Licence license = default)
        {
            VendorExtensions = vendorExtensions;
            Description = description;
            Version = version;
            Title = title;
            TermsOfService = termsOfService;
            Contact = contact;
            License = license;
        }

        [JsonIgnore]
        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "termsOfService")]
        public string TermsOfService { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "contact")]
        public Contact Contact { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "license")]
        public Licence License { get; set; }
    }

    /// <summary>
    /// Its three members serialize normally. It is reachable only through Info.License, which is
    /// ignored, so in these models a Licence comes only from code.
    /// </summary>
    public class Licence
    {
        public Licence() { }

        public Licence(IDictionary<string, object> vendorExtensions = default,
            string name = default,
            string url = default)
        {
            VendorExtensions = vendorExtensions;
            Name = name;
            Url = url;
        }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// Type is not a constructor parameter. Properties maps each property name to a Schema, which
    /// carries either a reference or a type with Items.
    /// </summary>
    public class Model
    {
        public Model() { }

        public Model(string reference = default,
            string title = default,
            string description = default,
            IDictionary<string, object> vendorExtensions = default,
            object example = default,
            ExternalDocs externalDocs = default,
            IDictionary<string, Schema> properties = default)
        {
            Reference = reference;
            Title = title;
            Description = description;
            VendorExtensions = vendorExtensions;
            Example = example;
            ExternalDocs = externalDocs;
            Properties = properties;
        }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "reference")]
        public string Reference { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        /// <summary>
        /// Typed object, so Newtonsoft turns a primitive here into its CLR value (string, long,
        /// double or bool) and an object or array into a JObject or JArray.
        /// </summary>
        [JsonProperty(PropertyName = "example")]
        public object Example { get; set; }

        [JsonProperty(PropertyName = "externalDocs")]
        public ExternalDocs ExternalDocs { get; set; }

        [JsonProperty(PropertyName = "properties")]
        public IDictionary<string, Schema> Properties { get; set; }
    }

    /// <summary>
    /// Of its keyed members, vendorExtensions, tags, summary, externalDocs and scopes are ignored,
    /// so only the constructor sets them. RequestBody is not a constructor parameter and is filled
    /// only from JSON or by assignment.
    /// </summary>
    public class Operation
    {
        public Operation() { }

        public Operation(IDictionary<string, object> vendorExtensions = default,
            IList<string> tags = default,
            string summary = default,
            string description = default,
            string operationId = default,
            IList<string> schemes = default,
            IList<string> consumes = default,
            IList<string> produces = default,
            IList<Parameter> parameters = default,
            IDictionary<string, Response> responses = default,
            ExternalDocs externalDocs = default,
            bool? deprecated = default,
            bool? enabled = default,
            IList<string> scopes = default)
        {
            VendorExtensions = vendorExtensions;
            Tags = tags;
            Summary = summary;
            Description = description;
            OperationId = operationId;
            Schemes = schemes;
            Consumes = consumes;
            Produces = produces;
            Parameters = parameters;
            Responses = responses;
            ExternalDocs = externalDocs;
            Deprecated = deprecated;
            Enabled = enabled;
            Scopes = scopes;

        }

        [JsonIgnore]
        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "tags")]
        public IList<string> Tags { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "summary")]
        public string Summary { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "operationId")]
        public string OperationId { get; set; }

        [JsonProperty(PropertyName = "schemes")]
        public IList<string> Schemes { get; set; }

        [JsonProperty(PropertyName = "consumes")]
        public IList<string> Consumes { get; set; }

        [JsonProperty(PropertyName = "produces")]
        public IList<string> Produces { get; set; }

        [JsonProperty(PropertyName = "parameters")]
        public IList<Parameter> Parameters { get; set; }

        [JsonProperty(PropertyName = "responses")]
        public IDictionary<string, Response> Responses { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "externalDocs")]
        public ExternalDocs ExternalDocs { get; set; }

        /// <summary>
        /// Nullable, so an absent key stays null and remains distinguishable from an explicit
        /// false.
        /// </summary>
        [JsonProperty(PropertyName = "deprecated")]
        public bool? Deprecated { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        public bool? Enabled { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "scopes")]
        public IList<string> Scopes { get; set; }

        /// <summary>
        /// Passing the name positionally to JsonProperty is the same as setting PropertyName.
        /// </summary>
        [JsonProperty("requestBody")]
        public RequestBody RequestBody { get; set; }

    }

    /// <summary>
    /// Content is a raw JToken, so a content map such as {"application/json": {...}} of any depth
    /// is kept without a typed model. Required is a plain bool, so a missing key reads as false.
    /// </summary>
    public  class RequestBody
    {

        [JsonProperty(PropertyName = "content")]
        public Newtonsoft.Json.Linq.JToken Content { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "required")]
        public bool Required { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        public RequestBody()
        {

        }
    }

    /// <summary>
    /// Enabled and defined are plain bool, so an absent key reads as false rather than null, while
    /// bindings stays null when absent.
    /// </summary>
    public  class OperationsInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; }

        [JsonProperty(PropertyName = "namespace")]
        public string Namespace { get; set; }

        [JsonProperty("bindings")]
        public IList<Binding> bindings { get; set; }

        [JsonProperty("defined")]
        public bool defined { get; set; }

        [JsonProperty("soapAction")]
        public string soapAction { get; set; }

        public OperationsInfo()
        {

        }
    }

    /// <summary>
    /// Five plain strings, taken from JSON as given with no checks or links between them.
    /// </summary>
    public class Binding
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("specifier")]
        public string specifier { get; set; }

        [JsonProperty("inputMessage")]
        public string inputMessage { get; set; }

        [JsonProperty("outputMessage")]
        public string outputMessage { get; set; }

        public Binding()
        {

        }
    }

    public class Parameter
    {
        public Parameter() { }

        /// <summary>
        /// Required is a non-nullable bool that defaults to false. Type, Schema, Items and
        /// ParameterSchema are not parameters.
        /// </summary>
        public Parameter(string description = default,
            IDictionary<string, object> vendorExtensions = default,
            string inProperty = default,
            bool required = default,
            string access = default,
            string pattern = default,
            string name = default,
            string @ref = default)
        {
            Description = description;
            VendorExtensions = vendorExtensions;
            InProperty = inProperty;
            Required = required;
            Access = access;
            Pattern = pattern;
            Name = name;
            this.@ref = @ref;
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonProperty(PropertyName = "in")]
        public string InProperty { get; set; }

        [JsonProperty("$ref")]
        public string @ref { get; set; }

        [JsonProperty(PropertyName = "required")]
        public bool Required { get; set; }

        [JsonProperty(PropertyName = "access")]
        public string Access { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "pattern")]
        public string Pattern { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Unlike Model.Properties, which uses the typed Schema class, this is a JToken, so an
        /// inline schema of any shape is kept whole.
        /// </summary>
        [JsonProperty(PropertyName = "schema")]
        public Newtonsoft.Json.Linq.JToken Schema { get; set; }

        [JsonProperty("items")]
        public Items Items { get; set; }

        [JsonProperty("parameterSchema")]
        public ParameterSchema ParameterSchema { get; set; }
    }

    /// <summary>
    /// Offers several reference slots ($ref, refFormat, reference, simpleRef) alongside type and
    /// Items. All are independent strings, and nothing here requires them to agree or forces
    /// exactly one to be set.
    /// </summary>
    public  class Schema
    {

        [JsonProperty("$ref")] 
        public string @ref { get; set; }

        [JsonProperty("refFormat")]
        public string refFormat { get; set; }

        [JsonProperty("reference")]
        public string reference { get; set; }

        [JsonProperty("simpleRef")]
        public string simpleRef { get; set; }


        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("items")]
        public Items Items { get; set; }

        public Schema()
        {
        }
    }

    public class Items
    {
        /// <summary>
        /// This is a public field rather than a property. Newtonsoft still maps it to "$ref"
        /// through JsonProperty, but anything that reflects only over properties will not see it.
        /// </summary>
        [JsonProperty("$ref")] 
        public  string @ref;

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("simpleRef")]
        public string simpleRef { get; set; }

        /// <summary>
        /// A plain bool, so an absent "required" key reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "required")]
        public bool Required { get; set; }
    }
}
