/*
 * String constants for building REST calls: HTTP method names, content type values including a
 * UTF-8 JSON variant and multipart form data, and the Authorization header name. The values use
 * the standard HTTP spellings.
 */
namespace Briritor.Extensions.APIGatewayInterface.Client
{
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
        public const string ApplicationJsonUtf8 = "application/json; charset=utf-8";
        public const string multipart_form_data = "multipart/form-data";   
       
    }

    public static class HeaderFields
    {
        public const string Authorization = "Authorization";
    }


}
