using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifExport
    //
    public class TorlafenRestClientMethodInfo_AdifExport : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// The server may answer with JSON or with binary data.
        /// </summary>
        public TorlafenRestClientMethodInfo_AdifExport(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adifexport/")
        {
        }
    }
}
