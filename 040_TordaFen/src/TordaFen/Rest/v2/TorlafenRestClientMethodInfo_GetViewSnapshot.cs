using QuanoLix;

namespace TordaFen.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_GetViewSnapshot
    //
    public class TorlafenRestClientMethodInfo_GetViewSnapshot : TorlafenRestClientMethodInfo
    {
        /// <summary>
        /// Sends GET "&lt;Service&gt;/api/v2/viewsnapshot". Unlike the other paths, this one has no
        /// trailing slash.
        /// </summary>
        public TorlafenRestClientMethodInfo_GetViewSnapshot(RestClientToken token)
            : base(token, RestMethodTypes.GET, "/v2/viewsnapshot")
        {
        }
    }
}
