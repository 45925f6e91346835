using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Request of an ADIF import. ImportFileName names the file the scheme imports; UploadFiles
    /// are local files that the client sends along with the request, so they are not written into
    /// the body.
    /// </summary>
    public class RestAdifImportRequest : RestAdifRequestBase
    {
        public string ImportFileName { get; set; } = "";

        /// <summary>When true the imported file is deleted after the import.</summary>
        public bool DeleteImportFile { get; set; } = true;

        [JsonIgnore]
        public List<string> UploadFiles { get; set; } = new List<string>();
    }
}
