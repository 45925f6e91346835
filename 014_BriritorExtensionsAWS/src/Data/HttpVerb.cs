namespace Briritor.Extensions.AWS.Data
{
    /// <summary>
    /// HTTP method a service request is sent with; its name is the method string on the wire.
    /// </summary>
    public enum HttpVerb
    {
        GET,
        POST
    }
}
