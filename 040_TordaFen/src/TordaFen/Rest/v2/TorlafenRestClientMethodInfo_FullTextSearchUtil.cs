using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_FullTextSearchUtil
    //
    public class TorlafenRestClientMethodInfo_FullTextSearchUtil : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/fulltextsearchutil/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_FullTextSearchUtil(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/fulltextsearchutil/")
        {
        }
    }
}
