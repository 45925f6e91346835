/*
 * Binds a token to a POST on "/v2/rescanindicators/", with nothing added beyond what the base
 * class is given.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_RescanIndicators
    //
    public class AlfaRestClientMethodInfo_RescanIndicators : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_RescanIndicators(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/rescanindicators/")
        {
        }
    }
}
