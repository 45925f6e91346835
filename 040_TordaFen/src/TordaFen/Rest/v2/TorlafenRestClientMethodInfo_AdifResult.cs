using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifResult
    //
    public class TorlafenRestClientMethodInfo_AdifResult : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/adifresult/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_AdifResult(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adifresult/")
        {
        }
    }
}
