namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Downloads the document-repository document at Path.
    /// </summary>
    public class RestIDocDownloadRequest : RestRequestBase
    {
        public string Path { get; set; } = "";
    }
}
