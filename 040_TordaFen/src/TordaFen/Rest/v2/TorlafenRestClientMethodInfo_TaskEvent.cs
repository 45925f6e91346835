using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_TaskEvent
    //
    public class TorlafenRestClientMethodInfo_TaskEvent : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/taskevent/" with a JSON body.
        /// </summary>
        public TorlafenRestClientMethodInfo_TaskEvent(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/taskevent/")
        {
        }
    }
}
