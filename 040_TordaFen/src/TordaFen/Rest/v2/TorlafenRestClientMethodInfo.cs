using System.Net;
using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo
    //
    public abstract class TorlafenRestClientMethodInfo : RestClientMethodInfo
    {
        private const string API = "/api";

        public TorlafenRestClientMethodInfo(RestClientToken token, RestMethodTypes aMethodType, string aMethodPath)
        {
            Authorization = token.Authorization;
            Service = token.Service;
            Url = Service + API + aMethodPath;
            MethodType = aMethodType;
        }
    }
}
