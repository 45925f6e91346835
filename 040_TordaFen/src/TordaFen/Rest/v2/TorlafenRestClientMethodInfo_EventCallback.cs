using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_EventCallback
    //
    public class TorlafenRestClientMethodInfo_EventCallback : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/eventcallback/", and the caller ignores the reply.
        /// </summary>
        public TorlafenRestClientMethodInfo_EventCallback(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/eventcallback/")
        {
        }
    }
}
