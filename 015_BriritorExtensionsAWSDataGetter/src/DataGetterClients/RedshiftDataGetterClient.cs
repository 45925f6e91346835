namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    using System;

    using QuanoLix;

    using Briritor.Extensions.AWSDataGetter.Data;
    using Briritor.Extensions.AWSDataGetter.Unmarshallers.Redshift;
    using Briritor.Extensions.AWS.Clients.Interfaces;
    using Briritor.Extensions.AWS.Data;
    using Briritor.Extensions.AWS.Data.Requests.Redshift;
    using Briritor.Extensions.AWS.Exceptions;
    using Briritor.Extensions.Helpers;
    using AWSDataGetter.Data.Response.Redshift;
    using AWSDataGetter.Data.Models.Redshift;

    /// <summary>
    /// The aws data getter client implementation for Redshift service
    /// </summary>
    public class RedshiftDataGetterClient : DataGetterClient
    {
        /// <summary>
        /// The redshift client implementation
        /// </summary>
        private IRedshiftClient _client;

        /// <summary>
        /// Initializes a new instance of the <see cref="RedshiftDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        public RedshiftDataGetterClient(IDataGetterRequest request, IRedshiftClient client)
            : base(request)
        {
            this._client = client;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedshiftDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        /// <param name="logWriter">The log writer.</param>
        public RedshiftDataGetterClient(IDataGetterRequest request, IRedshiftClient client, IAlfaLogWriter logWriter)
            : base(request, logWriter)
        {
            this._client = client;
        }

        /// <summary>
        /// Describes the clusters.
        /// </summary>
        /// <returns></returns>
        public DescribeClustersData DescribeClusters()
        {
            DescribeClustersActionRequest req = new DescribeClustersActionRequest();
            return DescribeClusters(req);
        }

        /// <summary>
        /// Describes the clusters implementation.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private DescribeClustersData DescribeClusters(DescribeClustersActionRequest request)
        {
            IHttpWebResponse resp = null;
            DescribeClustersData helper = new DescribeClustersData();
            try
            {
                do
                {
                    // Earlier page responses are closed before being replaced; the finally block
                    // disposes the last one.
                    if (resp != null)
                    {
                        resp.Close();
                        resp.Dispose();
                        resp = null;
                    }

                    resp = this._client.DescribeClusters(request);
                    this.SaveResponseDataToFile(resp.GetResponseStream);
                    // Unlike the RDS path, this parses with UnmarshallResponseData and adds no tag
                    // information.
                    DescribeClustersResponse r = this.UnmarshallResponseData<DescribeClustersResponse>(new DescribeClustersUnmarshaller(Region));
                    helper.Clusters.AddRange(r.Clusters);
                    // Every page gets a fresh request that carries only the marker from the
                    // previous reply.
                    request = new DescribeClustersActionRequest();
                    request.Marker = r.Marker;
                }
                while (request.Marker != null);

                // Logs the total number of clusters found in this region across all pages.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), helper.Clusters.Count, "Redshift Clusters", Region), LogWriter, AlfaLogEntryType.INFO);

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
