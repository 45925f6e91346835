namespace AlfaCore.Net
{
    /// <summary>
    /// Where a REST parameter goes in the request: a header, the body, the query string or
    /// multipart form data.
    /// </summary>
    public enum RestParameterType
    {
        HttpHeader,
        RequestBody,
        QueryString,
        FormData
    }
}
