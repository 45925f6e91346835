/*
 * Binds a token to a GET on "/v2/classes/"; CallClasses adds the requested names as "names=" query
 * text.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetClasses
    //
    public class AlfaRestClientMethodInfo_GetClasses : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_GetClasses(RestClientToken token)
            : base(token, RestMethodTypes.GET, "/v2/classes/")
        {
        }
    }
}
