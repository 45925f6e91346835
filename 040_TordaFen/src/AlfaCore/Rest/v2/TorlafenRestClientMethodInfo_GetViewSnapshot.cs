/*
 * Binds a token to a GET on "/v2/viewsnapshot"; it is the one path among these method infos
 * written without a trailing slash.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetViewSnapshot
    //
    public class AlfaRestClientMethodInfo_GetViewSnapshot : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_GetViewSnapshot(RestClientToken token)
            : base(token, RestMethodTypes.GET, "/v2/viewsnapshot")
        {
        }
    }
}
