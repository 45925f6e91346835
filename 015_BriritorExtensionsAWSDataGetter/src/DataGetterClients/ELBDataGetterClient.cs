/*
 * Retrieves classic and application load balancers through an IELBClient, plus the tags of either
 * kind. Each describe call sends a request, passes the raw response stream to
 * SaveResponseDataToFile, closes the response, then calls UnmarshallResponseData. That call takes
 * no response argument, so it works from what the base class kept during the save, and the save
 * must come first. Load balancer lists are paged: each response's Marker goes into a fresh request
 * until a response has none, and all pages accumulate into one data object. Tag calls are single
 * requests whose load balancer names or ARNs come from Parameters, which the constructors copy
 * from the request.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data.Requests.ELB;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.ELB;
using Briritor.Extensions.AWSDataGetter.Data.Response.ELB;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.ELB;
using Briritor.Extensions.Helpers;
using QuanoLix;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class ELBDataGetterClient : DataGetterClient
    {
        /// <summary>
        /// Client that issues the raw load balancer requests; it is set once by a constructor and
        /// used by each of the four fetch methods.
        /// </summary>
        private IELBClient _client;

        public ELBDataGetterClient(IDataGetterRequest request, IELBClient client) : base(request)
        {
            _client = client;
            // The tag methods look up their name and ARN lists in Parameters, so both constructors
            // copy the request's parameters into it.
            Parameters = request.Parameters;
        }

        public ELBDataGetterClient(IDataGetterRequest request, IELBClient client, IAlfaLogWriter logWriter) : base(request, logWriter)
        {
            _client = client;
            Parameters = request.Parameters;
        }

        /// <summary>
        /// Paging starts from a request with no Marker, which asks for the first page.
        /// </summary>
        public DescribeClassicLoadBalancersData DescribeClassicLoadBalancers()
        {
            DescribeClassicLoadBalancersActionRequest request = new DescribeClassicLoadBalancersActionRequest();
            return DescribeClassicLoadBalancers(request);
        }

        private DescribeClassicLoadBalancersData DescribeClassicLoadBalancers(DescribeClassicLoadBalancersActionRequest request)
        {
            // Declared outside the try so the finally block can still reach a response that is
            // open when an exception is thrown.
            AWS.Data.IHttpWebResponse response = null;
            DescribeClassicLoadBalancersData describeClassicElbData = new DescribeClassicLoadBalancersData();
            try
            {
                // Each page's response is closed once its data is saved; the finally block closes
                // one left open when an exception interrupts a page.
                do
                {
                    response = _client.DescribeClassicLoadBalancers(request);

                    SaveResponseDataToFile(response.GetResponseStream);
                    response.Close();
                    response.Dispose();
                    // Nulling the reference after closing keeps the finally block from closing the
                    // same response twice.
                    response = null;
                    // A new unmarshaller is built for each page with Region; it gets no response
                    // object, so its input comes from the save step above.
                    var describeClassicElbsResponse = this.UnmarshallResponseData<DescribeClassicLoadBalancersResponse>(new DescribeClassicLoadBalancersUnmarshaller(Region));
                    describeClassicElbData.LoadBalancers.AddRange(describeClassicElbsResponse.LoadBalancers);
                    // Each new request carries only the Marker. For example, a first page
                    // returning marker m1 triggers a second call with Marker m1, and a page
                    // returning no marker leaves Marker null and ends the loop.
                    request = new DescribeClassicLoadBalancersActionRequest();
                    request.Marker = describeClassicElbsResponse.Marker;
                }
                while (request.Marker != null);
                
                // Logged once after all pages, with the total count across pages, a fixed resource
                // label and Region.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeClassicElbData.LoadBalancers.Count, "EC2 Classic Load Balancers", Region), LogWriter, AlfaLogEntryType.INFO);
                return describeClassicElbData;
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

        public DescribeTagsData DescribeTagsForClassicElb()
        {
            // Without a "loadBalancerNames" entry no request is sent and an empty result is
            // returned; the entry is read with an as-cast to List<string>.
            if (Parameters.TryGetValue("loadBalancerNames", out object elbNames))
            {
                DescribeClassicElbTagsActionRequest request = new DescribeClassicElbTagsActionRequest(elbNames as List<string>);
                return DescribeTagsForClassicElb(request);
            }
            return new DescribeTagsData();
        }

        private DescribeTagsData DescribeTagsForClassicElb(DescribeClassicElbTagsActionRequest request)
        {
            DescribeTagsData data = new DescribeTagsData();
            // One request with no paging; the using block disposes the response right after saving
            // it, before unmarshalling.
            using (AWS.Data.IHttpWebResponse response = _client.DescribeTagsForClassicLoadBalancers(request))
            {
                SaveResponseDataToFile(response.GetResponseStream);
            }
            DescribeTagsResponse describeTagsResponse = this.UnmarshallResponseData<DescribeTagsResponse>(new DescribeTagsForClassicElbUnmarshaller());

            data.Tags.AddRange(describeTagsResponse.Tags);
            return data;
        }

        public DescribeApplicationLoadBalancersData DescribeApplicationLoadBalancers()
        {
            DescribeApplicationLoadBalancersActionRequest request = new DescribeApplicationLoadBalancersActionRequest();
            return DescribeApplicationLoadBalancers(request);
        }

        /// <summary>
        /// Follows the same Marker paging and close-before-unmarshal order as the classic variant,
        /// with the application load balancer request, unmarshaller and log label.
        /// </summary>
        private DescribeApplicationLoadBalancersData DescribeApplicationLoadBalancers(DescribeApplicationLoadBalancersActionRequest request)
        {
            AWS.Data.IHttpWebResponse response = null;
            DescribeApplicationLoadBalancersData describeApplicationLoadBalancersData = new DescribeApplicationLoadBalancersData();
            try
            {
                do
                {
                    response = _client.DescribeApplicationLoadBalancers(request);

                    SaveResponseDataToFile(response.GetResponseStream);
                    response.Close();
                    response.Dispose();
                    response = null;
                    var describeApplicationLoadBalancersResponse = this.UnmarshallResponseData<DescribeApplicationLoadBalancersResponse>(new DescribeApplicationLoadBalancersUnmarshaller(Region));
                    describeApplicationLoadBalancersData.LoadBalancers.AddRange(describeApplicationLoadBalancersResponse.LoadBalancers);
                    request = new DescribeApplicationLoadBalancersActionRequest();
                    request.Marker = describeApplicationLoadBalancersResponse.Marker;
                }
                while (request.Marker != null);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeApplicationLoadBalancersData.LoadBalancers.Count, "EC2 Application Load Balancers", Region), LogWriter, AlfaLogEntryType.INFO);
                return describeApplicationLoadBalancersData;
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

        public DescribeTagsData DescribeTagsForApplicationElb()
        {
            // Looks up ARNs under "loadBalancerArns"; a missing entry yields empty tag data
            // without a request.
            if (Parameters.TryGetValue("loadBalancerArns", out object elbArns))
            {
                DescribeApplicationElbTagsActionRequest request = new DescribeApplicationElbTagsActionRequest(elbArns as List<string>);
                return DescribeTagsForApplicationElb(request);
            }
            return new DescribeTagsData();
        }

        private DescribeTagsData DescribeTagsForApplicationElb(DescribeApplicationElbTagsActionRequest request)
        {
            DescribeTagsData data = new DescribeTagsData();

            // The response is disposed once saved; the application-tag unmarshaller then works
            // from the saved data.
            using (AWS.Data.IHttpWebResponse response = _client.DescribeTagsForApplicationLoadBalancers(request))
            {
                SaveResponseDataToFile(response.GetResponseStream);
            }
            DescribeTagsResponse describeTagsResponse = this.UnmarshallResponseData<DescribeTagsResponse>(new DescribeTagsForApplicationElbUnmarshaller());

            data.Tags.AddRange(describeTagsResponse.Tags);
            return data;
        }
    }
}
