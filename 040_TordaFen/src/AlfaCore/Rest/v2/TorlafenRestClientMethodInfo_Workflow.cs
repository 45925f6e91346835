/*
 * Binds a token to a POST on "/v2/workflow/", where CallWorkflow posts its serialized workflow
 * request.
 */
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_Workflow
    //
    public class AlfaRestClientMethodInfo_Workflow : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_Workflow(RestClientToken token)
            : base(token, RestMethodTypes.POST, "/v2/workflow/")
        {
        }
    }
}
