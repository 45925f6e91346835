/*
 * Collects the fixed names used when calling the API repository's REST interface and when reading
 * operation, method and parameter properties: relative path segments under a base path, HTTP
 * verbs, content types, header names and property names. Two enums choose the API description
 * style and the kind of item being imported.
 */
namespace Briritor.Extensions.APIPortalInterface
{
    public enum APITypes
    {
        restObject = 0,
        soapObject
    }

    public enum ImportType
    {
        /// <summary>
        /// Values run from API as 0 to PROVIDER as 4 in declaration order, so inserting or
        /// reordering members changes their numeric values.
        /// </summary>
        API = 0,
        PACKAGE,
        PLAN,
        EVENT,
        PROVIDER
    }

    public static class APIPath
    {
        /// <summary>
        /// Only basePath begins with a slash; the other path values are relative segments, some
        /// with a v1/ prefix and some without.
        /// </summary>
        public const string basePath = @"/abs/apirepository";
        public const string apis = @"apis";
        /// <summary>
        /// Both upload paths post with async=false and differ only in the type query value, swagger
        /// for REST or wsdl for SOAP.
        /// </summary>
        public const string apiPostRest = @"v1/apis?async=false&type=swagger";
        public const string apiPostSoap = @"v1/apis?async=false&type=wsdl";
        public const string package = @"v1/packages";
        public const string plan = "v1/plans";
        public const string packageplan = "plans";
        public const string provider = "providers";
        public const string events = "v1/events";
    }

    public static class HttpMethods
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
        public const string PATCH = "PATCH";
    }

    public static class ContentTypes
    {
        public const string ApplicationJson = "application/json";
        /// <summary>
        /// Adds the charset parameter to the plain JSON media type.
        /// </summary>
        public const string ApplicationJsonUtf8 = "application/json; charset=utf-8";
        public const string multipart_form_data = "multipart/form-data";
        public const string text = "text/plain";
    }

    public static class HeaderFields
    {
        public const string Authorization = "Authorization";
        public const string Accept = "Accept";
    }

    public static class AlfaOperationProperty
    {
        public const string Name = "Name";
        public const string Description = "Description";
        public const string Stereotype = "Stereotype";
        /// <summary>
        /// The constant is called HttpMethod, but the property name it holds is MethodType.
        /// </summary>
        public const string HttpMethod = "MethodType";
        public const string ServiceRegistryID = "ServiceRegistryID";
    }

    public static class AlfaOperationMethodProperty
    {
        public const string Name = "Name";
        public const string Description = "Description";
        public const string Stereotype = "Stereotype";
        public const string Operation = "Operation";
        public const string Binding = "Binding";
        public const string PortType = "PortType";
    }

    public static class AlfaOperationMethodParamProperty
    {
        public const string Name = "Name";
        public const string Description = "Description";
        public const string Method = "Method";
        public const string Mandatory = "Mandatory";
        public const string DataType = "DataType";
        public const string Type = "Type";
    }
}
