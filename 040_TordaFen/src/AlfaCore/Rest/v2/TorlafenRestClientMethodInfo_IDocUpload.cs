/*
 * Binds a token to a POST on "/v2/idocupload/" and adds the given file name to UploadFiles when it
 * is not blank.
 */
using System;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_IDocUpload
    //
    public class AlfaRestClientMethodInfo_IDocUpload : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_IDocUpload(RestClientToken token, string aFileName)
            : base(token, RestMethodTypes.POST, "/v2/idocupload/")
        {
            // Null, empty or whitespace-only names are skipped, which leaves no file to send.
            if (!String.IsNullOrWhiteSpace(aFileName))
                UploadFiles.Add(aFileName);
        }
    }
}
