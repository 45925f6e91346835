namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    using System;
    using System.Collections.Generic;

    using QuanoLix;

    using Briritor.Extensions.AWSDataGetter.Data;
    using Briritor.Extensions.AWSDataGetter.Unmarshallers.SNS;
    using Briritor.Extensions.AWS.Clients.Interfaces;
    using Briritor.Extensions.AWS.Data;
    using Briritor.Extensions.AWS.Data.Requests.SNS;
    using Briritor.Extensions.Helpers;
    using AWSDataGetter.Data.Response.SNS;
    using AWSDataGetter.Data.Models.SNS;

    /// <summary>
    /// The aws data getter client implementation for SNS service
    /// </summary>
    public class SNSDataGetterClient : DataGetterClient
    {
        /// <summary>
        /// The SNS client implementation
        /// </summary>
        private ISNSClient _client;

        /// <summary>
        /// The accountNo
        /// </summary>
        private string _accountNo;

        /// <summary>
        /// Initializes a new instance of the <see cref="SNSDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        public SNSDataGetterClient(IDataGetterRequest request, ISNSClient client)
            : base(request)
        {
            this._client = client;
            // The account number is stored but not used by the listing shown here.
            this._accountNo = request.AccountNo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SNSDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        /// <param name="logWriter">The log writer.</param>
        public SNSDataGetterClient(IDataGetterRequest request, ISNSClient client, IAlfaLogWriter logWriter)
            : base(request, logWriter)
        {
            this._client = client;
            this._accountNo = request.AccountNo;
        }

        /// <summary>
        /// Lists the subscriptions.
        /// </summary>
        /// <returns></returns>
        public ListSubscriptionsData ListSubscriptions()
        {
            ListSubscriptionsActionRequest req = new ListSubscriptionsActionRequest();
            return ListSubscriptions(req);
        }

        /// <summary>
        /// Lists the subscriptions.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private ListSubscriptionsData ListSubscriptions(ListSubscriptionsActionRequest request)
        {
            IHttpWebResponse resp = null;
            ListSubscriptionsData helper = new ListSubscriptionsData();
            try
            {
                do
                {
                    // Each earlier page response is closed before the next is fetched; the finally
                    // block disposes the last one.
                    if (resp != null)
                    {
                        resp.Close();
                        resp.Dispose();
                    }

                    resp = this._client.ListSubscriptions(request);
                    this.SaveResponseDataToFile(resp.GetResponseStream);
                    ListSubscriptionsResponse r = this.UnmarshallXmlResponseData<ListSubscriptionsResponse>(new ListSubscriptionsUnmarshaller());
                    helper.Subscriptions.AddRange(r.Subscriptions);
                    // Each page gets a fresh request that carries only the continuation token from
                    // the previous reply.
                    request = new ListSubscriptionsActionRequest();
                    request.NextToken = r.NextToken;
                }
                while (request.NextToken != null);

                // Logs the number of subscriptions collected in this region over all pages.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), helper.Subscriptions.Count, "SNS Subscriptions", Region), LogWriter, AlfaLogEntryType.INFO);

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
