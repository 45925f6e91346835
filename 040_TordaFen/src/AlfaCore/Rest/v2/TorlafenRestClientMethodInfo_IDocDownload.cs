/*
 * Binds a token to a POST on "/v2/idocdownload/"; CallIDocDownload accepts either a JSON reply or
 * a binary reply from it.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_IDocDownload
    //
    public class AlfaRestClientMethodInfo_IDocDownload : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_IDocDownload(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/idocdownload/")
        {
        }
    }
}
