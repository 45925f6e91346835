/*
 * Lists IAM users through an IIAMClient, following Marker values page by page until a response
 * returns none, and gathers every page's users into one ListUsersData. Each page's raw response is
 * saved with SaveResponseDataToFile and parsed with UnmarshallXmlResponseData. The total is logged
 * once, without a region.
 */
#region Using Directives

using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.IAM;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.IAM;
using Briritor.Extensions.AWSDataGetter.Data.Response.IAM;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.IAM;
using Briritor.Extensions.Helpers;
using QuanoLix;

#endregion



namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class IAMDataGetterClient : DataGetterClient
    {

        #region Private Fields

        private IIAMClient _client;

        #endregion
        #region Constructors

        public IAMDataGetterClient(IDataGetterRequest request, IIAMClient client) : base(request)
        {
            _client = client;
        }

        public IAMDataGetterClient(IDataGetterRequest request, IIAMClient client, IAlfaLogWriter logWriter) : base(request, logWriter)
        {
            _client = client;
        }

        #endregion
        #region Methods

        public ListUsersData ListUsers()
        {
            // A request without a Marker starts from the first page.
            ListUsersActionRequest requestRequest = new ListUsersActionRequest();
            return ListUsers(requestRequest);
        }

        private ListUsersData ListUsers(ListUsersActionRequest request)
        {
            AWS.Data.IHttpWebResponse response = null;
            ListUsersData listUsersData = new ListUsersData();
            try
            {
                do
                {
                    // The previous page's response stays open through its unmarshalling and is
                    // closed only here, at the start of the next iteration; the finally block
                    // closes the last one.
                    if (response != null)
                    {
                        response.Close();
                        response.Dispose();
                        response = null;
                    }
                    response = _client.ListUsers(request);

                    SaveResponseDataToFile(response.GetResponseStream);
                    var listUsersResponse = this.UnmarshallXmlResponseData<ListUsersResponse>(new ListUsersUnmarshaller());
                    listUsersData.Users.AddRange(listUsersResponse.Users);
                    // Each next request carries only the Marker from the page just parsed; a null
                    // Marker ends the loop.
                    request = new ListUsersActionRequest();
                    request.Marker = listUsersResponse.Marker;
                }
                while (request.Marker != null);

                // The count covers users from all pages.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS), listUsersData.Users.Count, "IAM Users"), LogWriter, AlfaLogEntryType.INFO);
                return listUsersData;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response.Dispose();
                }
            }
        }

        #endregion
    }
}
