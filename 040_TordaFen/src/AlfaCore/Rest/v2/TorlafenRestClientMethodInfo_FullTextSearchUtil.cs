/*
 * Binds a token to a POST on "/v2/fulltextsearchutil/", adding nothing beyond the method, path and
 * token handed to the base class.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_FullTextSearchUtil
    //
    public class AlfaRestClientMethodInfo_FullTextSearchUtil : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_FullTextSearchUtil(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/fulltextsearchutil/")
        {
        }
    }
}
