/*
 * Binds a token to a POST on "/v2/adifsessionstatus/"; CallAdifSessionStatus uses it with a token
 * obtained without internal access.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifSessionStatus
    //
    public class AlfaRestClientMethodInfo_AdifSessionStatus : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_AdifSessionStatus(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/adifsessionstatus/")
        {
        }
    }
}
