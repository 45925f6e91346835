/*
 * Binds a token to a POST on "/v2/updatemm/" and queues one file name for upload when it has
 * visible characters.
 */
using System;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_UpdateMM
    //
    public class AlfaRestClientMethodInfo_UpdateMM : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_UpdateMM(RestClientToken token, string aFileName)
            : base(token, RestMethodTypes.POST, "/v2/updatemm/")
        {
            // A whitespace-only name such as " " counts as blank and is not added.
            if (!String.IsNullOrWhiteSpace(aFileName))
                UploadFiles.Add(aFileName);
        }
    }
}
