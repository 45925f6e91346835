namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a document download: the file the document was written to, or, when the server
    /// sends the content itself, the bytes in ResultData.
    /// </summary>
    public class RestIDocDownloadResponse : RestResponseBase
    {
        public string ExportFile { get; set; } = "";
    }
}
