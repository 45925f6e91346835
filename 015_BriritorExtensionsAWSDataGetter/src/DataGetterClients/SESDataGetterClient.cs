namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    using System;
    using System.Collections.Generic;

    using QuanoLix;

    using Briritor.Extensions.AWSDataGetter.Data;
    using Briritor.Extensions.AWSDataGetter.Unmarshallers.SES;
    using Briritor.Extensions.AWS.Clients.Interfaces;
    using Briritor.Extensions.AWS.Data;
    using Briritor.Extensions.AWS.Data.Requests.SES;
    using Briritor.Extensions.Helpers;
    using AWSDataGetter.Data.Response.SES;
    using AWSDataGetter.Data.Models.SES;

    /// <summary>
    /// The aws data getter client implementation for SES service
    /// </summary>
    public class SESDataGetterClient : DataGetterClient
    {
        /// <summary>
        /// The SES client implementation
        /// </summary>
        private ISESClient _client;

        /// <summary>
        /// The accountNo
        /// </summary>
        private string _accountNo;

        /// <summary>
        /// Initializes a new instance of the <see cref="SESDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        public SESDataGetterClient(IDataGetterRequest request, ISESClient client)
            : base(request)
        {
            this._client = client;
            // The account number is stored but not used by the listing shown here.
            this._accountNo = request.AccountNo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SESDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        /// <param name="logWriter">The log writer.</param>
        public SESDataGetterClient(IDataGetterRequest request, ISESClient client, IAlfaLogWriter logWriter)
            : base(request, logWriter)
        {
            this._client = client;
            this._accountNo = request.AccountNo;
        }

        /// <summary>
        /// Lists the identities.
        /// </summary>
        /// <returns></returns>
        public ListIdentitiesData ListIdentities()
        {
            ListIdentitiesActionRequest req = new ListIdentitiesActionRequest();
            return ListIdentities(req);
        }

        /// <summary>
        /// Lists the identities.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private ListIdentitiesData ListIdentities(ListIdentitiesActionRequest request)
        {
            IHttpWebResponse resp = null;
            ListIdentitiesData helper = new ListIdentitiesData();
            try
            {
                do
                {
                    // Each earlier page response is closed before the next is fetched; the finally block
                    // disposes the last one.
                    if (resp != null)
                    {
                        resp.Close();
                        resp.Dispose();
                        resp = null;
                    }

                    resp = this._client.ListIdentities(request);
                    this.SaveResponseDataToFile(resp.GetResponseStream);
                    ListIdentitiesResponse r = this.UnmarshallXmlResponseData<ListIdentitiesResponse>(new ListIdentitiesUnmarshaller());
                    helper.Identities.AddRange(r.Identities);
                    // Each page gets a fresh request that carries only the continuation token from
                    // the previous reply.
                    request = new ListIdentitiesActionRequest();
                    request.NextToken = r.NextToken;
                }
                while (request.NextToken != null);

                // Logs the number of identities collected in this region over all pages.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), helper.Identities.Count, "SES Identities", Region), LogWriter, AlfaLogEntryType.INFO);

                return helper;
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }
        }
    }
}
