using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifSessionStatus
    //
    public class TorlafenRestClientMethodInfo_AdifSessionStatus : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/adifsessionstatus/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_AdifSessionStatus(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adifsessionstatus/")
        {
        }
    }
}
