using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifLog
    //
    public class TorlafenRestClientMethodInfo_AdifLog : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/adiflog/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_AdifLog(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adiflog/")
        {
        }
    }
}
