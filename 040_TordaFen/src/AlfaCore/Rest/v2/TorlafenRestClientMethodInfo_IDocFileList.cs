/*
 * Binds a token to a POST on "/v2/idocfilelist/", where CallIDocFileList posts its serialized list
 * request.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_IDocFileList
    //
    public class AlfaRestClientMethodInfo_IDocFileList : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_IDocFileList(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/idocfilelist/")
        {
        }
    }
}
