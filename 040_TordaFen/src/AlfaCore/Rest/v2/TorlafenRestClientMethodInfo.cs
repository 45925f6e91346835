/*
 * Base for the endpoint classes: the token gives the authorization and server, and each subclass's
 * path becomes the URL.
 */
using System.Net;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo
    //
    public abstract class AlfaRestClientMethodInfo : RestClientMethodInfo
    {
        private const string API = "/api";

        public AlfaRestClientMethodInfo(RestClientToken token, RestMethodTypes aMethodType, string aMethodPath)
        {
            Authorization = token.Authorization;
            Service = token.Service;
            // Reads Service, so it must follow the line above; server S with path "/v2/workflow/"
            // gives "S/api/v2/workflow/".
            Url = Service + API + aMethodPath;
            MethodType = aMethodType;
        }
    }
}
