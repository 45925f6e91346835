/*
 * Binds a token to a POST on "/v2/adifresult/", adding nothing beyond the method, path and token
 * given to the base class.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifResult
    //
    public class AlfaRestClientMethodInfo_AdifResult : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_AdifResult(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adifresult/")
        {
        }
    }
}
