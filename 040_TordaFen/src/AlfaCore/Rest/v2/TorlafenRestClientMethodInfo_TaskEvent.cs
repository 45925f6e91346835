/*
 * Binds a token to a POST on "/v2/taskevent/", the target of CallTaskEvent's serialized request.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_TaskEvent
    //
    public class AlfaRestClientMethodInfo_TaskEvent : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_TaskEvent(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/taskevent/")
        {
        }
    }
}
