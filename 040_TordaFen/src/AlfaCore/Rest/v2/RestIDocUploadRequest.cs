using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Uploads a document into the document-repository folder FolderPath under Name. UploadFile
    /// is the local file the client sends along with the request; it is not written into the body.
    /// </summary>
    public class RestIDocUploadRequest : RestRequestBase
    {
        public string Name { get; set; } = "";

        public string FolderPath { get; set; } = "";

        public bool OverwriteExistingFile { get; set; }

        [JsonIgnore]
        public string UploadFile { get; set; } = "";
    }
}
