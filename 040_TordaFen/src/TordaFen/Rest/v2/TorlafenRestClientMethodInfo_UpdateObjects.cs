using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_UpdateObjects
    //
    public class TorlafenRestClientMethodInfo_UpdateObjects : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/update/", which performs object updates.
        /// </summary>
        public TorlafenRestClientMethodInfo_UpdateObjects(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/update/")
        {
        }
    }
}
