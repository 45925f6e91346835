using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_IDocDownload
    //
    public class TorlafenRestClientMethodInfo_IDocDownload : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// The server may answer with JSON or with file bytes.
        /// </summary>
        public TorlafenRestClientMethodInfo_IDocDownload(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/idocdownload/")
        {
        }
    }
}
