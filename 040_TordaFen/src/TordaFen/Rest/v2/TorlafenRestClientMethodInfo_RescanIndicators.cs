using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_RescanIndicators
    //
    public class TorlafenRestClientMethodInfo_RescanIndicators : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/rescanindicators/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_RescanIndicators(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/rescanindicators/")
        {
        }
    }
}
