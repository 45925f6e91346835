/*
 * Declares enumerations and constant names shared across the API integration, covering REST
 * methods, parameter and content kinds, security schemes, OAuth2 flows, paging styles and mapping
 * choices. Most enums start at zero by default, while APIFileType, APIInputType and
 * APIInputMappingType start at 1, so their default value matches no named member.
 */
using AlfaCore;
using QuanoLix;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi;
using System.Net.Http;

namespace Briritor.Extensions.APIIntegration
{
    public enum APIFileType
    { AlfaTextTemplate = 1, AlfaString = 2 }

    public enum RestMethod { GET, POST, PUT, DELETE, HEAD, OPTIONS, PATCH, MERGE, COPY }

    public enum RestParameterType { HttpHeader, RequestBody, QueryString, FormData, FormURLEncoded, Path, Binary, Paging }

    public enum RestContentType { ApplicationJson, ApplicationJsonUtf8, MultipartFormData, FormData, ApplicationFormURLEncoded, None }

    /// <summary>
    /// ApiKey (0) and APIKey (5) are distinct members, so they compare unequal even though their
    /// names differ only in letter case.
    /// </summary>
    public enum AlfaSecuritySchemeType { ApiKey, Http, OAuth2, OpenIdConnect, OAuth, APIKey }

    public enum OAuth2Flow { None, AuthorizationCode, PasswordGrant, Custom, ClientCredentials }

    public enum RowType { Property, Parameter }

    public enum ReadFrom { None, Header, TokenRequest }

    public enum AuthMode { None, Static, Dynamic }

    public enum ParameterSubType { None, StringEnum }

    public enum OperationStatus { None, Active }

    public enum PageType { None, Offset, ContinuationToken, Link, PayloadOffset }

    public enum ADIFSchemeType { Import, Export }

    public static class RestParameterNames
    {
        /// <summary>
        /// Constant strings for standard HTTP header names.
        /// </summary>
        public const string Authorization = "Authorization";

        public const string Accept = "Accept";
    }

    public enum APIInputType { Simple = 1, Complex }

    public enum APIInputMappingType { Class = 1, Report }

    public enum OASPropertyType
    {
        None = 0,
        OASResource = 1,
        OASOperation = 2,
        OASOperationParameter = 3,
        OASSchemaParameter = 4
    }

}
