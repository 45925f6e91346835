using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_RescanColorRules
    //
    public class TorlafenRestClientMethodInfo_RescanColorRules : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/rescancolorrules/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_RescanColorRules(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/rescancolorrules/")
        {
        }
    }
}
