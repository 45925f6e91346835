/*
 * Binds a token to a POST on "/v2/update/", adding nothing beyond the method, path and token given
 * to the base class.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_UpdateObjects
    //
    public class AlfaRestClientMethodInfo_UpdateObjects : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_UpdateObjects(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/update/")
        {
        }
    }
}
