namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of a document upload: the reference string of the stored document.
    /// </summary>
    public class RestIDocUploadResponse : RestResponseBase
    {
        public string IDocID { get; set; } = "";
    }
}
