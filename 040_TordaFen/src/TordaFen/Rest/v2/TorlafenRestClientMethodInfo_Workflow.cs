using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_Workflow
    //
    public class TorlafenRestClientMethodInfo_Workflow : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/workflow/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_Workflow(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/workflow/")
        {
        }
    }
}
