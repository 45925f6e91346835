/*
 * Lists Import/Export jobs by setting the request up with the client's Region and executing it
 * through the base class, returning the response untouched.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.ImportExport;

namespace Briritor.Extensions.AWS.Clients
{
    public class ImportExportClient : ServiceClient, IImportExportClient
    {
        public ImportExportClient(string accessKey, string secretKey, string region)
            : base(accessKey, secretKey, region)
        {
        }

        public ImportExportClient(string accessKey, string secretKey)
            : base(accessKey, secretKey)
        {
        }

        public IHttpWebResponse ListJobs(ListJobsActionRequests request)
        {
            // Setup comes before execution so the sent request reflects this client's Region.
            request.SetupRequest(Region);

            return ExecuteServiceCall(request);
        }
    }
}
