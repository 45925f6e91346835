namespace Briritor.Extensions.AWS.Data
{
    /// <summary>
    /// Body format a service answers in: the query-style and REST services answer in XML, the
    /// JSON-protocol services (X-Amz-Target) in JSON. Error responses are read in the same format.
    /// </summary>
    public enum HttpResponseType
    {
        XML,
        JSON
    }
}
