/*
 * Binds a token to a POST on "/v2/adifexport/"; CallAdifExport sends through it, and the reply may
 * be JSON text or raw bytes.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifExport
    //
    public class AlfaRestClientMethodInfo_AdifExport : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_AdifExport(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adifexport/")
        {
        }
    }
}
