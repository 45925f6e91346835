/*
 * Binds a token to a POST on "/v2/rescancolorrules/", with nothing added beyond what the base
 * class is given.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_RescanColorRules
    //
    public class AlfaRestClientMethodInfo_RescanColorRules : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_RescanColorRules(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/rescancolorrules/")
        {
        }
    }
}
