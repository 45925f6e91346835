/*
 * Gathers Route53 data by calling an IRoute53Client, passing each raw response to the base class,
 * unmarshalling it and collecting the results into data objects. ListHostedZones pages on the
 * NextMarker each response returns. ListResourceRecordSets first reads a "HostedZoneId" entry from
 * the request parameters, then pages on the marker and the next record name together. In both
 * loops the previous page's response is closed before the next is fetched, and the last one is
 * closed in a finally block. Each method logs a count once paging ends.
 */
namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    using System;
    using System.Collections.Generic;

    using QuanoLix;

    using Briritor.Extensions.AWSDataGetter.Data;
    using Briritor.Extensions.AWSDataGetter.Unmarshallers.Route53;
    using Briritor.Extensions.AWS.Clients.Interfaces;
    using Briritor.Extensions.AWS.Data;
    using Briritor.Extensions.AWS.Data.Requests.Route53;
    using Briritor.Extensions.AWS.Exceptions;
    using Briritor.Extensions.Helpers;
    using AWSDataGetter.Data.Models.Route53;
    using AWSDataGetter.Data.Response.Route53;

    /// <summary>
    /// The aws data getter client implementation for Route53 service
    /// </summary>
    public class Route53DataGetterClient : DataGetterClient
    {
        /// <summary>
        /// The route53 client implementation
        /// </summary>
        private IRoute53Client _client;

        /// <summary>
        /// Zone id taken from the "HostedZoneId" parameter by ListResourceRecordSets; it is
        /// overwritten on each call that finds the parameter.
        /// </summary>
        private string _hostedZoneId;

        /// <summary>
        /// Initializes a new instance of the <see cref="Route53DataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        public Route53DataGetterClient(IDataGetterRequest request, IRoute53Client client)
            : base(request)
        {
            this._client = client;
            // ListResourceRecordSets reads "HostedZoneId" from these parameters later, so they
            // must be copied here.
            this.Parameters = request.Parameters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Route53DataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        /// <param name="logWriter">The log writer.</param>
        public Route53DataGetterClient(IDataGetterRequest request, IRoute53Client client, IAlfaLogWriter logWriter)
            : base(request, logWriter)
        {
            this._client = client;
            // Same parameter copy as the other constructor; without it ListResourceRecordSets has
            // nothing to look up.
            this.Parameters = request.Parameters;
        }

        /// <summary>
        /// Lists the hosted zones.
        /// </summary>
        /// <returns></returns>
        public ListHostedZonesData ListHostedZones()
        {
            // A new request has no marker, so the first page is fetched from the start.
            ListHostedZonesActionRequest req = new ListHostedZonesActionRequest();
            return ListHostedZones(req);
        }

        /// <summary>
        /// The list hosted zones implementation.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private ListHostedZonesData ListHostedZones(ListHostedZonesActionRequest request)
        {
            IHttpWebResponse resp = null;
            ListHostedZonesData helper = new ListHostedZonesData();
            try
            {
                do
                {
                    // Closes the previous page's response before it is replaced; on the first pass
                    // resp is still null and this is skipped.
                    if (resp != null)
                    {
                        resp.Close();
                        resp.Dispose();
                        resp = null;
                    }
                    resp = this._client.ListHostedZones(request);
                    // GetResponseStream is passed as a method group, not called here. The
                    // unmarshal call below is given no stream, so this save has to come first.
                    this.SaveResponseDataToFile(resp.GetResponseStream);
                    ListHostedZonesResponse r = this.UnmarshallXmlResponseData<ListHostedZonesResponse>(new ListHostedZonesUnmarshaller());
                    helper.HostedZones.AddRange(r.HostedZones);
                    // A fresh request carries only the next marker. Example: if responses return
                    // NextMarker "m1" and then null, there are two calls and the loop ends.
                    request = new ListHostedZonesActionRequest();
                    request.Marker = r.NextMarker;
                }
                while (request.Marker != null);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Info.AWS_IMPORT_SUCCESS), helper.HostedZones.Count, "Route53 Hosted Zones"), LogWriter, AlfaLogEntryType.INFO);

                return helper;
            }
            finally
            {
                // Runs on success and on any exception, so the last page's response is released
                // even when unmarshalling throws.
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists the resource record sets.
        /// </summary>
        /// <returns></returns>
        public ListResourceRecordSetsData ListResourceRecordSets()
        {
            // Without a "HostedZoneId" parameter no call is made, and an empty data object is
            // returned rather than null.
            if (Parameters.TryGetValue("HostedZoneId", out object hostedZoneId))
            {
                // Calls ToString on the stored object, so a null value stored under the key throws
                // here.
                _hostedZoneId = hostedZoneId.ToString();
                ListResourceRecordSetsActionRequest req = new ListResourceRecordSetsActionRequest(_hostedZoneId);
                return ListResourceRecordSets(req);
            }
            return new ListResourceRecordSetsData();
        }

        /// <summary>
        /// List Resource Record Sets
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private ListResourceRecordSetsData ListResourceRecordSets(ListResourceRecordSetsActionRequest request)
        {
            IHttpWebResponse resp = null;
            ListResourceRecordSetsData helper = new ListResourceRecordSetsData();
            try
            {
                do
                {
                    if (resp != null)
                    {
                        resp.Close();
                        resp.Dispose();
                        resp = null;
                    }
                    // Each pass sends the request built at the end of the previous pass, or the
                    // caller's request on the first pass.
                    resp = this._client.ListResourceRecordSets(request);
                    this.SaveResponseDataToFile(resp.GetResponseStream);
                    ListResourceRecordSetsResponse r = this.UnmarshallResponseData<ListResourceRecordSetsResponse>(new ListResourceRecordSetsUnmarshaller());
                    helper.ResourceRecordSets.AddRange(r.ResourceRecordSets);
                    // The zone id is carried over from the previous request, so every page queries
                    // the same zone.
                    request = new ListResourceRecordSetsActionRequest(request.HostedZoneId);
                    request.Marker = r.NextMarker;
                    // Record name and type travel together. Because the loop below continues while
                    // either a marker is set or NextRecordName is non-empty, a page that returns
                    // only a next record name still triggers another call.
                    request.NextRecordName = r.NextRecordName;
                    request.NextRecordType = r.NextRecordType;
                }
                while (request.Marker != null || !string.IsNullOrEmpty(request.NextRecordName));

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Info.AWS_IMPORT_SUCCESS), helper.ResourceRecordSets.Count, "Route53 Hosted Zones"), LogWriter, AlfaLogEntryType.INFO);

                return helper;
            }
            finally
            {
                // Releases whichever page response is still open, on both the success path and the
                // failure path.
                if (resp != null)
                {
                    resp.Close();
                    resp.Dispose();
                }
            }
        }
    }
}
