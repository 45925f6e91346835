/*
 * Data shapes for reading and writing gateway API descriptions as JSON through Newtonsoft.Json,
 * plus one record mapped for XML. A RestAPI holds Path values keyed by string, and each Path has
 * one Operation slot per HTTP verb; Property, Xml, Tag, Scope, Response and Version describe the
 * pieces around them. ResponseData and APIResponse wrap a GatewayAPI so that a body shaped like
 * {"apiResponse":{"api":{...}}} deserializes in one call. The classes hold no logic and share no
 * state, and most pair a parameterless constructor for the serializer with an all-optional one for
 * building values in code.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.API.Models
{
    /// <summary>
    /// Has no constructor, so keys absent from the JSON leave Description and Type null and
    /// ReadOnly false.
    /// </summary>
    public class ParameterSchema
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("readOnly")]
        public bool ReadOnly { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// One entry of RestAPI.Paths, holding seven optional verb operations, shared parameters and
    /// scopes, and an Enabled flag.
    /// </summary>
    public class Path
    {
        /// <summary>
        /// new Path() binds here rather than to the all-optional constructor, because C# prefers
        /// the overload that needs no defaulted arguments; Json.NET also uses it and then sets
        /// properties.
        /// </summary>
        public Path() { }

        /// <summary>
        /// Copies each argument straight into its property; enabled defaults to false, so
        /// Path(displayName: "x") builds a disabled path with every verb null.
        /// </summary>
        public Path(IDictionary<string, object> vendorExtensions = null, Operation get = null, Operation put = null, Operation post = null, Operation head = null, Operation delete = null, Operation patch = null, Operation options = null, IList<Parameter> parameters = null, IList<string> scopes = null, string displayName = null, string description = null, bool enabled = false)
        {
            VendorExtensions = vendorExtensions;
            Get = get;
            Put = put;
            Post = post;
            Head = head;
            Delete = delete;
            Patch = patch;
            Options = options;
            Parameters = parameters;
            Scopes = scopes;
            DisplayName = displayName;
            Description = description;
            Enabled = enabled;
        }

        /// <summary>
        /// JsonIgnore takes precedence over the JsonProperty below, so vendorExtensions is skipped
        /// both when writing and when reading JSON.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonProperty(PropertyName = "get")]
        public Operation Get { get; set; }

        [JsonProperty(PropertyName = "put")]
        public Operation Put { get; set; }

        [JsonProperty(PropertyName = "post")]
        public Operation Post { get; set; }

        [JsonProperty(PropertyName = "head")]
        public Operation Head { get; set; }

        [JsonProperty(PropertyName = "delete")]
        public Operation Delete { get; set; }

        [JsonProperty(PropertyName = "patch")]
        public Operation Patch { get; set; }
        
        [JsonProperty(PropertyName = "options")]
        public Operation Options { get; set; }
        
        [JsonProperty(PropertyName = "parameters")]
        public IList<Parameter> Parameters { get; set; }
        
        [JsonProperty(PropertyName = "scopes")]
        public IList<string> Scopes { get; set; }
        
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
        
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Mapped for XmlSerializer rather than Json.NET; property_id and parent are int, so an element
    /// whose text is not an integer makes deserialization fail, while id stays a string.
    /// </summary>
    public class Properties
    {
        [XmlElement(ElementName = "property_id")]
        public int property_id { get; set; }

        [XmlElement(ElementName = "name")]
        public string name { get; set; }

        [XmlElement(ElementName = "value")]
        public string value { get; set; }

        [XmlElement(ElementName = "parent")]
        public int parent { get; set; }

        [XmlElement(ElementName = "id")]
        public string id { get; set; }
    }
    /// <summary>
    /// Describes one schema field; the flags and Position are nullable so that a key missing from
    /// the JSON stays null instead of reading as false or 0.
    /// </summary>
    public class Property
    {
        public Property() { }

        public Property(string title = null, string description = null, IDictionary<string, object> vendorExtensions = null, bool? required = null, string access = null, object example = null, string format = null, Xml xml = null, bool? readOnlyProperty = null, int? position = null, string name = null)
        {
            Title = title;
            Description = description;
            VendorExtensions = vendorExtensions;
            Required = required;
            Access = access;
            Example = example;
            Format = format;
            Xml = xml;
            ReadOnlyProperty = readOnlyProperty;
            Position = position;
            Name = name;
        }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonProperty(PropertyName = "required")]
        public bool? Required { get; set; }

        [JsonProperty(PropertyName = "access")]
        public string Access { get; set; }

        /// <summary>
        /// Typed object, so Json.NET fills it with a primitive for a scalar and a JToken for an
        /// object or array.
        /// </summary>
        [JsonProperty(PropertyName = "example")]
        public object Example { get; set; }

        [JsonProperty(PropertyName = "format")]
        public string Format { get; set; }

        /// <summary>
        /// Nested naming hints for this field, taken from the xml key.
        /// </summary>
        [JsonProperty(PropertyName = "xml")]
        public Xml Xml { get; set; }

        /// <summary>
        /// Named ReadOnlyProperty in C# but read from and written to the JSON key readOnly.
        /// </summary>
        [JsonProperty(PropertyName = "readOnly")]
        public bool? ReadOnlyProperty { get; set; }

        [JsonProperty(PropertyName = "position")]
        public int? Position { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The constructor leaves Schema and Content unset, so those two come from JSON or later
    /// assignment.
    /// </summary>
    public class Response
    {
        public Response() { }

        public Response(string description = null, IDictionary<string, object> examples = null, IDictionary<string, object> headers = null, IDictionary<string, object> vendorExtensions = null)
        {
            Description = description;
            Examples = examples;
            Headers = headers;
            VendorExtensions = vendorExtensions;
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Keyed by string, each value a Schema, whereas Content below keeps its JSON untyped.
        /// </summary>
        [JsonProperty(PropertyName = "schema")]
        public IDictionary<string, Schema> Schema { get; set; }

        [JsonProperty(PropertyName = "examples")]
        public IDictionary<string, object> Examples { get; set; }

        [JsonProperty(PropertyName = "headers")]
        public IDictionary<string, object> Headers { get; set; }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        /// <summary>
        /// JToken keeps whatever JSON sits under content, object or array alike, without mapping it
        /// to a class.
        /// </summary>
        [JsonProperty(PropertyName = "content")]
        public Newtonsoft.Json.Linq.JToken Content { get; set; }
    }

    /// <summary>
    /// Outer wrapper: Json.NET reads {"apiResponse":{"api":{...}}} into ResponseData, then
    /// APIResponse, then GatewayAPI in one pass.
    /// </summary>
    public class ResponseData
    {
        [JsonProperty(PropertyName = "apiResponse")]
        public APIResponse APIResponse { get; set; }
    }

    public class APIResponse
    {
        [JsonProperty(PropertyName = "api")]
        public GatewayAPI Api { get; set; }
    }
    /// <summary>
    /// Title, version, description and uri go to the API base constructor; everything else is set
    /// here.
    /// </summary>
    public class RestAPI : API
    {
        public RestAPI() { }

        /// <summary>
        /// Type, OperationsInfo, nativeUri, wsdl and JParameters are not constructor arguments and
        /// stay null until assigned.
        /// </summary>
        public RestAPI(string title = null, string version = null, string description = null, IList<string> uri = null, Info info = null, string host = null, string basePath = null, IList<Tag> tags = null, IList<string> schemes = null, IList<string> consumes = null, IList<string> produces = null, IDictionary<string, Path> paths = null, IDictionary<string, Model> definitions = null, IDictionary<string, Parameter> parameters = null, IList<AbstractParameter> baseUriParameters = null, IDictionary<string, Response> responses = null, IList<ExternalDocs> externalDocs = null, IDictionary<string, object> vendorExtensions = null) : base(title, version, description, uri)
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
        /// Tags, Parameters, JParameters, BaseUriParameters, Responses, ExternalDocs,
        /// VendorExtensions and wsdl all carry JsonIgnore, so serializing a RestAPI emits none of
        /// them.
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
        /// Keys become the property names under paths, each value a Path with its verb operations.
        /// </summary>
        [JsonProperty(PropertyName = "paths")]
        public IDictionary<string, Path> Paths { get; set; }
        [JsonProperty(PropertyName = "operationsInfo")]
        public IList<OperationsInfo> OperationsInfo { get; set; }

        [JsonProperty(PropertyName = "definitions")]
        public IDictionary<string, Model> Definitions { get; set; }

        /// <summary>
        /// Parameters and JParameters both claim the name parameters, which works only while both
        /// are ignored, since Json.NET rejects a type whose two serialized members share one name.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "parameters")]
        public IDictionary<string, Parameter> Parameters { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "parameters")]
        public Newtonsoft.Json.Linq.JToken JParameters { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "baseUriParameters")]
        public IList<AbstractParameter> BaseUriParameters { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "responses")]
        public IDictionary<string, Response> Responses { get; set; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "externalDocs")]
        public IList<ExternalDocs> ExternalDocs { get; set; }
        [JsonIgnore]
        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        /// <summary>
        /// Keeps the C# name of its JSON key and, unlike the ignored wsdl below, is serialized.
        /// </summary>
        [JsonProperty("nativeUri")]
        public IList<string> nativeUri { get; set; }

        [JsonIgnore]
        [JsonProperty("wsdl")]
        public string wsdl { get; set; }
    }

    /// <summary>
    /// Scope record with a list of policy names; GetoAuth2ScopeName maps to the identically spelled
    /// JSON key.
    /// </summary>
    public class Scope
    {
        public Scope() { }

        public Scope(string name = null, string description = null, string getoAuth2ScopeName = null, IList<string> policies = null)
        {
            Name = name;
            Description = description;
            GetoAuth2ScopeName = getoAuth2ScopeName;
            Policies = policies;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "getoAuth2ScopeName")]
        public string GetoAuth2ScopeName { get; set; }

        [JsonProperty(PropertyName = "policies")]
        public IList<string> Policies { get; set; }
    }

    /// <summary>
    /// Carries its own ExternalDocs and vendor extensions; because RestAPI.Tags is ignored, tags
    /// held there are not written with the API.
    /// </summary>
    public class Tag
    {
        public Tag() { }

        public Tag(IDictionary<string, object> vendorExtensions = null, string name = null, string description = null, ExternalDocs externalDocs = null)
        {
            VendorExtensions = vendorExtensions;
            Name = name;
            Description = description;
            ExternalDocs = externalDocs;
        }

        [JsonProperty(PropertyName = "vendorExtensions")]
        public IDictionary<string, object> VendorExtensions { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "externalDocs")]
        public ExternalDocs ExternalDocs { get; set; }
    }

    /// <summary>
    /// Inside this namespace Version binds to this class, not System.Version, because the enclosing
    /// namespace is searched before using directives.
    /// </summary>
    public class Version
    {
        public Version() { }

        /// <summary>
        /// Both arguments are stored as given; versionNumber is a string and is not parsed or
        /// checked.
        /// </summary>
        public Version(string versionNumber = null, string apiId = null)
        {
            VersionNumber = versionNumber;
            ApiId = apiId;
        }

        [JsonProperty(PropertyName = "versionNumber")]
        public string VersionNumber { get; set; }
        [JsonProperty(PropertyName = "apiId")]
        public string ApiId { get; set; }
    }

    /// <summary>
    /// Naming hints for a Property, mirroring the name, namespace, prefix, attribute and wrapped
    /// keys.
    /// </summary>
    public class Xml
    {
        public Xml() { }

        public Xml(string name = null, string namespaceProperty = null, string prefix = null, bool? attribute = null, bool? wrapped = null)
        {
            Name = name;
            NamespaceProperty = namespaceProperty;
            Prefix = prefix;
            Attribute = attribute;
            Wrapped = wrapped;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// namespace is a C# keyword, so the property is named NamespaceProperty and mapped back to
        /// the namespace key.
        /// </summary>
        [JsonProperty(PropertyName = "namespace")]
        public string NamespaceProperty { get; set; }

        [JsonProperty(PropertyName = "prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// Nullable so an absent attribute or wrapped key stays null rather than false.
        /// </summary>
        [JsonProperty(PropertyName = "attribute")]
        public bool? Attribute { get; set; }

        [JsonProperty(PropertyName = "wrapped")]
        public bool? Wrapped { get; set; }
    }
}
