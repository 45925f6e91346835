/*
 * Binds a token to a POST on "/v2/adifimport/" and copies any given file names into UploadFiles to
 * go with the request.
 */
using QuanoLix;
using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
    //
    // TorlafenRestClientMethodInfo_AdifImport
    //
    public class AlfaRestClientMethodInfo_AdifImport : AlfaRestClientMethodInfo
    {
        public AlfaRestClientMethodInfo_AdifImport(RestClientToken token, List<string> uploadFiles = null)
            : base(token, RestMethodTypes.POST, "/v2/adifimport/")
        {
            // A null or empty list leaves UploadFiles untouched.
            if (uploadFiles != null && uploadFiles.Count > 0)
            {
                UploadFiles.AddRange(uploadFiles);
            }
        }
    }
}
