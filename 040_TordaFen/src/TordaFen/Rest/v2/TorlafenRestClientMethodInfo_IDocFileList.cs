using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_IDocFileList
    //
    public class TorlafenRestClientMethodInfo_IDocFileList : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/idocfilelist/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_IDocFileList(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/idocfilelist/")
        {
        }
    }
}
