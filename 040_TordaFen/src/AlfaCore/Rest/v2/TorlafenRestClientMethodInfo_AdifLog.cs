/*
 * Binds a token to a POST on "/v2/adiflog/", the endpoint that CallAdifLog sends its serialized
 * log request to.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifLog
    //
    public class AlfaRestClientMethodInfo_AdifLog : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_AdifLog(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adiflog/")
        {
        }
    }
}
