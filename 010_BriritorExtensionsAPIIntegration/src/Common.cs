/*
 * Defines the data model the integration code shares. It has three groups of types:
 * XmlSerializer-mapped types for the configuration XML rooted at GenericAPIIntegrationConfig
 * (connections, authentications, proxy and HTTP client settings), Newtonsoft-serialized
 * descriptions of resources and their input and response mappings, and the mutable context objects
 * APICntx and GAICntx that carry these through a run. GAIConfig links the XML parts by name: a
 * connection's Authentication attribute is resolved against the Authentications list. Its
 * three-argument lookup then overlays tokens read from a database object. Members marked XmlIgnore
 * or JsonIgnore are left at their defaults by deserialization and are set at run time.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;
using System;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using System.Xml;
using System.IO;
using System.CodeDom.Compiler;
using System.Linq;
using System.Net.Http;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Extensions;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Wraps a RestParameterList that the constructor creates, so ParameterList is non-null right
    /// after construction unless a caller later replaces the public field.
    /// </summary>
    public class CustomValues
    {
        public RestParameterList ParameterList;
        public CustomValues()
        {
            ParameterList = new RestParameterList();
        }

        /// <summary>
        /// Removes every parameter whose name matches, using case-sensitive ordinal comparison, and
        /// returns how many were removed (0 when none match). A parameter with a null Name matches only a null name.
        /// </summary>
        public int RemoveParameter(string name)
        {
            return ParameterList.RemoveAll(p => string.Equals(p.Name, name));
        }
    }

    /// <summary>
    /// One entry of the Authentications list. GAIConfig looks it up by Name, using an ordinal
    /// case-sensitive comparison, from the Authentication attribute of a GAIConnection.
    /// </summary>
    [XmlRoot(ElementName = "Authentication")]
    public class Authentication
    {

        [XmlElement(ElementName = "Authorization")]
        public Authorization Authorization { get; set; }

        [XmlElement(ElementName = "TokenRequest")]
        public TokenRequest TokenRequest { get; set; }

        /// <summary>
        /// Refresh requests use the same TokenRequest shape as the initial token request: a URL
        /// with request and response parameters.
        /// </summary>
        [XmlElement(ElementName = "RefreshTokenRequest")]
        public TokenRequest RefreshTokenRequest { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer maps enum attributes by member name (or by an XmlEnum override), so an
        /// attribute value that matches no member makes deserialization fail.
        /// </summary>
        [XmlAttribute(AttributeName = "Type")]
        public AlfaSecuritySchemeType Type { get; set; }

        [XmlAttribute(AttributeName = "Flow")]
        public OAuth2Flow Flow { get; set; }

        [XmlAttribute(AttributeName = "ClientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "Scope")]
        public string Scope { get; set; }

        [XmlAttribute(AttributeName = "ClientSecret")]
        public string ClientSecret { get; set; }

        [XmlAttribute(AttributeName = "AuthCode")]
        public string AuthCode { get; set; }

        /// <summary>
        /// These two token properties are replaced on the shared instance by GAIConfig's
        /// three-argument GetAuthentication with values read from the database connection object.
        /// Whatever the XML holds is overwritten on that path.
        /// </summary>
        [XmlAttribute(AttributeName = "AccessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// If the attribute is absent, the property keeps the int default of 0.
        /// </summary>
        [XmlAttribute(AttributeName = "ExpiresIn")]
        public int ExpiresIn { get; set; }

        [XmlAttribute(AttributeName = "RefreshToken")]
        public string RefreshToken { get; set; }

        [XmlAttribute(AttributeName = "CallBackURL")]
        public string CallBackURL { get; set; }

        /// <summary>
        /// XmlSerializer writes and reads DateTime attributes in xs:dateTime format.
        /// </summary>
        [XmlAttribute(AttributeName = "LastUpdate")]
        public DateTime LastUpdate { get; set; }

        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }

        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }

        [XmlElement(ElementName = "ResourceRequest")]
        public ResourceRequest ResourceRequest { get; set; }

        [XmlAttribute(AttributeName = "Mode")]
        public AuthMode Mode { get; set; }

        [XmlElement(ElementName = "APIKey")]
        public APIKey APIKey { get; set; }
    }

    [XmlRoot(ElementName = "APIKey")]
    public class APIKey
    {
        [XmlAttribute(AttributeName = "Key")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }

    }

    [XmlRoot(ElementName = "ResourceRequest")]
    public class ResourceRequest
    {
        [XmlElement(ElementName = "RequestParameters")]
        public RequestParameters RequestParameters { get; set; }
    }

    [XmlRoot(ElementName = "Authentications")]
    public class Authentications
    {
        [XmlElement(ElementName = "Authentication")]
        public List<Authentication> Authentication { get; set; }
    }

    /// <summary>
    /// A single name/value entry used in both request and response parameter lists. Path, From,
    /// DBColumn and In are optional attributes, and an absent string attribute deserializes as
    /// null.
    /// </summary>
    [XmlRoot(ElementName = "Parameter")]
    public class Parameter
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }

        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }

        /// <summary>
        /// ReadFrom enum, so the attribute text must match one of its member names.
        /// </summary>
        [XmlAttribute(AttributeName = "From")]
        public ReadFrom From { get; set; }
        [XmlAttribute(AttributeName = "DBColumn")]
        public string DBColumn { get; set; }

        [XmlAttribute(AttributeName = "In")]
        public string In { get; set; }
    }

    [XmlRoot(ElementName = "RequestParameters")]
    public class RequestParameters
    {
        /// <summary>
        /// The list is created here, so a RequestParameters built in code can take Add calls at
        /// once without a null check.
        /// </summary>
        public RequestParameters()
        {
            Parameter = new List<Parameter>();
        }

        [XmlElement(ElementName = "Parameter")]
        public List<Parameter> Parameter { get; set; }
    }

    [XmlRoot(ElementName = "Authorization")]
    public class Authorization
    {
        [XmlElement(ElementName = "RequestParameters")]
        public RequestParameters RequestParameters { get; set; }

        [XmlAttribute(AttributeName = "Url")]
        public string Url { get; set; }

    }

    [XmlRoot(ElementName = "TokenRequest")]
    public class TokenRequest
    {
        [XmlElement(ElementName = "RequestParameters")]
        public RequestParameters RequestParameters { get; set; }

        [XmlAttribute(AttributeName = "Url")]
        public string Url { get; set; }
        [XmlElement(ElementName = "ResponseParameters")]
        public ResponseParameters ResponseParameters { get; set; }
    }

    /// <summary>
    /// Has no constructor, so unlike RequestParameters its list is null on an instance built with
    /// new until it is assigned.
    /// </summary>
    [XmlRoot(ElementName = "ResponseParameters")]
    public class ResponseParameters
    {
        [XmlElement(ElementName = "Parameter")]
        public List<Parameter> Parameter { get; set; }
    }

    [XmlRoot(ElementName = "APIAuthenticationInfo")]
    public class APIAuthenticationInfo
    {

        [XmlElement(ElementName = "Authentications")]
        public Authentications Authentications { get; set; }
    }

    /// <summary>
    /// Per-run context for the API side. Both constructors create an empty APIExecInfo. With the
    /// parameterless constructor, OAS and RPXml stay null until they are set.
    /// </summary>
    public class APICntx
    {
        public IAlfaContext Cntx;
        public APIExecInfo APIExecInfo { get; set; }
        public OpenApiDocument OAS { get; set; }
        public APIResponseProcess RPXml { get; set; }
        public APIFileInfo FileInfo;
        /// <summary>
        /// Plain field, false by default, so a context is treated as non-export unless this is set.
        /// </summary>
        public bool IsExport;
        public MMUseCaseManager.UseCases ReportCategory { get; set; }
        public object Temp { get; set; }

        public APICntx()
        {
            APIExecInfo = new APIExecInfo();
        }
        public APICntx(OpenApiDocument oas, APIResponseProcess rpXml)
        {
            APIExecInfo = new APIExecInfo();
            OAS = oas;
            RPXml = rpXml;
        }

    }

    public class APIExecInfo
    {
        /// <summary>
        /// All three lists start empty, not null, so callers can add to them directly.
        /// </summary>
        public APIExecInfo()
        {
            ResourceList = new List<APIResource>();
            ExportResourceList = new List<APIExportResource>();
            GAIResourceList = new List<GAIResource>();
        }
        public List<APIResource> ResourceList { get; set; }
        public List<APIExportResource> ExportResourceList { get; set; }
        public List<GAIResource> GAIResourceList { get; set; }

    }

    /// <summary>
    /// A resource to import and its input data. Paging starts as true unless it is set otherwise.
    /// SimpleInputData starts empty, while ComplexInputData stays null until assigned.
    /// </summary>
    public class APIResource
    {
        public APIResource()
        {
            SimpleInputData = new List<Simple>();
        }
        public string Name { get; set; }
        public bool Paging { get; set; } = true;
        public string OperationId { get; set; }
        public APIInputType APIInputType { get; set; }
        public List<Simple> SimpleInputData { get; set; }
        public Complex ComplexInputData { get; set; }
        /// <summary>
        /// JsonIgnore keeps these UI flags out of the JSON, so after deserialization both are false
        /// whatever they were before saving.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected { get; set; }
        [JsonIgnore]
        public bool IsChanged { get; set; }
    }

    public class Simple
    {
        public Simple()
        {
            Inputs = new List<SimpleInput>();
        }

        public List<SimpleInput> Inputs { get; set; }

    }
    public class SimpleInput
    {
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
    }

    /// <summary>
    /// Input data taken from a report: the report reference and its arguments, plus which report
    /// column feeds each parameter. Only Inputs is created by the constructor; ReportArgs stays
    /// null until set.
    /// </summary>
    public class Complex
    {
        public Complex()
        {
            Inputs = new List<ComplexInput>();
        }
        public AlfaReference Report { get; set; }
        public string ReportName { get; set; }
        public NameValueCollection ReportArgs { get; set; }
        public List<ComplexInput> Inputs { get; set; }
    }

    public class ComplexInput
    {
        public string ParameterName { get; set; }
        public string ReportColumn { get; set; }
    }

    /// <summary>
    /// Export-side counterpart of APIResource. It has no constructor, so ClassMappingInputData,
    /// ReportMappingInputData and ResponseMappings are null until assigned. IsSelected and
    /// IsChanged are not written to JSON.
    /// </summary>
    public class APIExportResource
    {
        public string Name { get; set; }
        public string OperationId { get; set; }
        public APIInputMappingType APIInputMapType { get; set; }
        public ClassMapping ClassMappingInputData { get; set; }
        public ReportMapping ReportMappingInputData { get; set; }
        [JsonIgnore]
        public bool IsSelected { get; set; }
        [JsonIgnore]
        public bool IsChanged { get; set; }
        public AlfaReference ImportScheme { get; set; }
        public string ImportSchemeName { get; set; }
        public List<ResponseMapping> ResponseMappings { get; set; }

    }

    /// <summary>
    /// Like APIExportResource but with report and user-parameter input mappings. Paging defaults to
    /// true, the mapping lists are null until assigned, and the two JsonIgnore flags come back
    /// false after a JSON round trip.
    /// </summary>
    public class GAIResource
    {
        public string Name { get; set; }
        public bool Paging { get; set; } = true;
        public string OperationId { get; set; }
        public APIInputMappingType APIInputMapType { get; set; }
        public ReportMapping ReportMappingInputData { get; set; }
        public UserInputMapping UserParameterMappingInputData { get; set; }
        [JsonIgnore]
        public bool IsSelected { get; set; }
        [JsonIgnore]
        public bool IsChanged { get; set; }
        public AlfaReference ImportScheme { get; set; }
        public string ImportSchemeName { get; set; }
        public List<ResponseMapping> ResponseMappings { get; set; }

    }

    /// <summary>
    /// Maps response parameters onto one class, identified both by name and by integer id. An unset
    /// AlfaClassId is 0.
    /// </summary>
    public class ResponseMapping
    {
        public string AlfaClassName { get; set; }
        public int AlfaClassId { get; set; }
        public List<ParameterMapping> ParameterMapping { get; set; }

    }

    public class UserInputMapping
    {
        public List<ParameterMapping> ParameterMapping { get; set; }
    }

    public class ClassMapping
    {
        public string Class { get; set; }
        public List<ContentMapping> ContentMapping { get; set; }
        public List<ParameterMapping> ParameterMapping { get; set; }
    }
    public class ContentMapping
    {
        public string ParameterName { get; set; }
        public string ParameterPath { get; set; }
        public string ClassPropertyName { get; set; }
        public string SubClass { get; set; }
        public string SubClassPropertyName { get; set; }
        public string ReportColumn { get; set; }
        public AlfaReference SecondaryReport { get; set; }
        public string SecondaryReportName { get; set; }
        public AlfaReference PrimaryReport { get; set; }
        public string PrimaryReportName { get; set; }
        public string PrimaryReportColumn { get; set; }
        public string SecondaryReportColumn { get; set; }
        public string ParameterType { get; set; }
        /// <summary>
        /// Parent and ID are plain ints defaulting to 0. Nothing in this type checks that they are
        /// unique or that a Parent value matches some other entry's ID.
        /// </summary>
        public int Parent { get; set; }
        public int ID { get; set; }
        public string Extensions { get; set; }
    }

    public class PageParameter
    {
        public string ParameterName { get; set; }
        public string ParameterPath { get; set; }
        public string Extension { get; set; }
    }

    /// <summary>
    /// Report-based input mapping. All collection members, including PageParameters, are null until
    /// assigned.
    /// </summary>
    public class ReportMapping
    {
        public AlfaReference Report { get; set; }
        public string ReportName { get; set; }
        public NameValueCollection ReportArgs { get; set; }
        public List<ContentMapping> ContentMapping { get; set; }
        public List<ParameterMapping> ParameterMapping { get; set; }
        public List<PageParameter> PageParameters { get; set; }
    }

    public class ParameterMapping
    {
        public string ParameterName { get; set; }
        public string ReportColumn { get; set; }
        public string ClassPropertyName { get; set; }
        public string ParameterValue { get; set; }
    }

    /// <summary>
    /// Per-run context for the GAI side. The constructor creates only an empty RPXml; every other
    /// reference starts as null, and SplitData starts as true.
    /// </summary>
    public class GAICntx
    {
        public IAlfaContext Cntx;
        public APICntx APICntx;
        public APIResponseProcess RPXml;
        public GAIResponseMapCntx ResponseMapCntx;
        public bool SplitData { get; set; } = true;
        public GAICntx()
        {
            RPXml = new APIResponseProcess();
        }
        public OpenApiDocument InputOAS { get; set; }
        public OpenApiDocument AlfaOAS { get; set; }
        public GAIDBConnection ActiveDBConn { get; set; }
        public GAIResource ActiveResource { get; set; }
        public List<GAIDBConnection> DBConnections { get; set; }
        public GAIConfig Config { get; set; }
        public MMUseCaseManager.UseCases ReportCategory { get; set; }

        public GAIExecInfo GAIExecInfo { get; set; }
        public ADIFSchemeType SchemeType { get; set; }
        public bool ProcessImport { get; set; }
        public string ImportFileName { get; set; }
        public AlfaReference EventBaseObject { get; set; }
        /// <summary>
        /// Restores only SplitData to true. The active connection, resource, documents and other
        /// state are kept, so anything else that has to be cleared needs its own reset.
        /// </summary>
        public void ReSet()
        {
            SplitData = true;
        }

    }

    public class GAIExecInfo
    {
        /// <summary>
        /// The three JsonIgnore strings are left out when GAIExecInfo is saved as JSON, so after a
        /// reload they are null and must be supplied again.
        /// </summary>
        [JsonIgnore]
        public string AlfaOAS { get; set; }
        [JsonIgnore]
        public string InputOAS { get; set; }
        [JsonIgnore]
        public string RPXml { get; set; }
        public APIExecInfo APIExecInfo { get; set; }
        public string Connection { get; set; }
        public string Name { get; set; }
        public string DatabaseConnection { get; set; }
        public AlfaReference DBConReference { get; set; }
    }

    /// <summary>
    /// One connection entry from the configuration XML. The serialized attributes are strings or
    /// enums. Timeout in particular stays text and is not parsed here. The XmlIgnore members hold
    /// runtime objects (proxy, parsed OpenAPI document, response-process data, resolved
    /// authentication, client setting) that deserialization leaves null.
    /// </summary>
    [XmlRoot(ElementName = "GenericAPIIntegrationConnection")]
    public class GAIConnection
    {

        [XmlIgnore]
        public ProxyDetail ActiveProxyInfo;

        [XmlIgnore]
        public OpenApiDocument OAS { get; set; }
        [XmlIgnore]
        public APIResponseProcess RPXml { get; set; }

        [XmlIgnore]
        public Authentication Auth;

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "IntegrationType")]
        public IntegrationType IntegrationType { get; set; }

        [XmlAttribute(AttributeName = "InstanceURL")]
        public string InstanceURL { get; set; }

        [XmlAttribute(AttributeName = "Proxy")]
        public string Proxy { get; set; }

        /// <summary>
        /// Holds the Name of an Authentication entry rather than the entry itself;
        /// GAIConfig.GetAuthentication resolves it with a case-sensitive match.
        /// </summary>
        [XmlAttribute(AttributeName = "Authentication")]
        public string Authentication { get; set; }

        [XmlAttribute(AttributeName = "Timeout")]
        public string Timeout { get; set; }

        [XmlAttribute(AttributeName = "HttpClient")]
        public string HttpClient { get; set; }

        [XmlIgnore]
        public string FileOAS { get; set; }
        [XmlIgnore]
        public string FileResponseProcessXML { get; set; }

        [XmlIgnore]
        public HttpClientSetting HttpClientSetting { get; set; }





    }

    [XmlRoot(ElementName = "GenericAPIIntegrationConnections")]
    public class GAIConnections
    {
        [XmlElement(ElementName = "GenericAPIIntegrationConnection")]
        public List<GAIConnection> GAIConnection { get; set; }
    }

    /// <summary>
    /// Root of the configuration XML. Its lookup methods assume every section element is present: a
    /// missing section leaves its property null, and the lookup that uses it then throws
    /// NullReferenceException.
    /// </summary>
    [XmlRoot(ElementName = "GenericAPIIntegrationConfig")]
    public class GAIConfig
    {
        [XmlElement(ElementName = "Proxy")]
        public ProxyInfo Proxy { get; set; }
        [XmlElement(ElementName = "Authentications")]
        public Authentications Authentications { get; set; }
        [XmlElement(ElementName = "GenericAPIIntegrationConnections")]
        public GAIConnections GAIConnections { get; set; }
        [XmlElement(ElementName = "HttpClientSettings")]
        public HttpClientSettings HttpClientSettings { get; set; }

        /// <summary>
        /// Resolves a connection's authentication in two steps, taking the first match by
        /// case-sensitive name each time. For example, with connection {Name "A", Authentication
        /// "oauth"} and authentications ["basic", "oauth"], GetAuthentication("A") returns the
        /// second entry. If no connection matches, connection is null and the second step throws.
        /// If no authentication matches, the result is null.
        /// </summary>
        public Authentication GetAuthentication(string connectionName)
        {
            var connection = GAIConnections.GAIConnection.FirstOrDefault(s => s.Name.Equals(connectionName));
            return Authentications.Authentication.FirstOrDefault(s => s.Name.Equals(connection.Authentication));
        }

        /// <summary>
        /// Returns the first setting whose Name equals name, or null if none does. A setting with a
        /// null Name throws when it is reached in the scan.
        /// </summary>
        public HttpClientSetting GetHttpClientSetting(string name)
        {
            return HttpClientSettings.HttpClientSetting.FirstOrDefault(s => s.Name.Equals(name));
        }

        /// <summary>
        /// Same two-step lookup as the overload above, then overwrites RefreshToken and AccessToken
        /// with the OAuth2RefreshToken and OAuth2Token values of the object dbConRef points to. The
        /// returned object is the config's own list entry, so the overwritten tokens also show up
        /// in later calls of the one-argument overload and in every connection that names the same
        /// authentication. An unmatched authentication name throws on the first assignment.
        /// </summary>
        public Authentication GetAuthentication(IAlfaContext aCntx, string connectionName, AlfaReference dbConRef)
        {
            var connection = GAIConnections.GAIConnection.FirstOrDefault(s => s.Name.Equals(connectionName));
            var auth = Authentications.Authentication.FirstOrDefault(s => s.Name.Equals(connection.Authentication));
            auth.RefreshToken = aCntx.GetStrValue(dbConRef, "OAuth2RefreshToken");
            auth.AccessToken = aCntx.GetStrValue(dbConRef, "OAuth2Token");
            return auth;
        }
        
        /// <summary>
        /// First connection whose Name equals connectionName (ordinal, case-sensitive), or null
        /// when none matches. A connection with a null Name throws once the scan reaches it.
        /// </summary>
        public GAIConnection GetConnectionByName(string connectionName)
        {
            return GAIConnections.GAIConnection.FirstOrDefault(s => s.Name.Equals(connectionName));
        }


    }

    [XmlRoot(ElementName = "HttpClientSettings")]
    public class HttpClientSettings
    {

        [XmlElement(ElementName = "HttpClientSetting")]
        public List<HttpClientSetting> HttpClientSetting { get; set; }

    }

    [XmlRoot(ElementName = "HttpClientSetting")]
    public class HttpClientSetting
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer reads xs:boolean here, so only "true", "false", "1" or "0" are accepted,
        /// and an absent attribute gives false.
        /// </summary>
        [XmlAttribute(AttributeName = "KeepCookies")]
        public bool KeepCookies { get; set; }

        /// <summary>
        /// Kept as text; it is not parsed or checked in this type.
        /// </summary>
        [XmlAttribute(AttributeName = "TimeOut")]
        public string TimeOut { get; set; }
    }


}
