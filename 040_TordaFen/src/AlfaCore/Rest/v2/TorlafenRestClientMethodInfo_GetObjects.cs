/*
 * Binds a token to a POST on "/v2/objects/", so object reads through this info use POST rather
 * than GET.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetObjects
    //
    public class AlfaRestClientMethodInfo_GetObjects : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_GetObjects(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/objects/")
        {
        }
    }
}
