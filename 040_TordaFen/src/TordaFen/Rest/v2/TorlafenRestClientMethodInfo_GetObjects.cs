using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetObjects
    //
    public class TorlafenRestClientMethodInfo_GetObjects : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends POST to "&lt;Service&gt;/api/v2/objects/".
        /// </summary>
        public TorlafenRestClientMethodInfo_GetObjects(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/objects/")
        {
        }
    }
}
