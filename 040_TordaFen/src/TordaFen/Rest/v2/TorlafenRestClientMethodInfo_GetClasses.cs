using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetClasses
    //
    public class TorlafenRestClientMethodInfo_GetClasses : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Uses GET, so the class names travel in the query string.
        /// </summary>
        public TorlafenRestClientMethodInfo_GetClasses(RestClientToken token)
            : base(token, RestMethodTypes.GET, "/v2/classes/")
        {
        }
    }
}
