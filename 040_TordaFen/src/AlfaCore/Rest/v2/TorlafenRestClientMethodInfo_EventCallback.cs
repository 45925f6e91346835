/*
 * Binds a token to a POST on "/v2/eventcallback/"; CallEventCallback sends through it and discards
 * the reply.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_EventCallback
    //
    public class AlfaRestClientMethodInfo_EventCallback : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_EventCallback(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/eventcallback/")
        {
        }
    }
}
