/*
 * Collects a region's EC2 inventory through the injected client: instances, VPCs, images, volumes,
 * security groups and subnets. Each public method builds a request and passes it to a private
 * overload. That overload calls the client, stores the body with SaveResponseDataToFile,
 * unmarshalls it, adds the items to a result object and logs how many were imported. Instances,
 * volumes, security groups and subnets repeat this while the response returns a NextToken; VPCs
 * and images make a single call. The shared state is _client and the Parameters bag copied in by
 * the constructors.
 */
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.EC2;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class EC2DataGetterClient : DataGetterClient
    {
        /// <summary>
        /// Every Describe call goes through this client; either constructor sets it and nothing
        /// replaces it.
        /// </summary>
        IEC2Client _client;
        /// <summary>
        /// Copies the request's parameter bag into Parameters so DescribeImages can read its
        /// ImageList entry later.
        /// </summary>
        public EC2DataGetterClient(IDataGetterRequest request, IEC2Client client) : base(request)
        {
            _client = client;
            Parameters = request.Parameters;
        }

        /// <summary>
        /// Same as the first constructor, but also hands the log writer to the base; the import
        /// messages below pass it as this.LogWriter.
        /// </summary>
        public EC2DataGetterClient(IDataGetterRequest request, IEC2Client client, QuanoLix.IAlfaLogWriter logWriter) : base(request, logWriter)
        {
            _client = client;
            Parameters = request.Parameters;
        }

        /// <summary>
        /// The new request has no NextToken, so the first call starts at the first page and the
        /// loop below continues through every later page.
        /// </summary>
        public DescribeInstancesData DescribeInstances()
        {
            var request = new DescribeInstancesActionRequest();
            return DescribeInstances(request);
        }

        /// <summary>
        /// Each pass closes the previous response, fetches one page, saves and parses it, appends
        /// its instances and moves NextToken into a fresh request. With three pages the first two
        /// responses carry a token and the third returns null, so the client is called three times
        /// and every instance is kept.
        /// </summary>
        DescribeInstancesData DescribeInstances(DescribeInstancesActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeInstancesData = new DescribeInstancesData();
            try
            {
                do
                {
                    // Releases the previous page's response before the next call, so only one
                    // response is open at a time; on the first pass response is null and the
                    // null-conditional calls do nothing.
                    response?.Close();
                    response?.Dispose();
                    response = _client.DescribeInstances(request);
                    // Runs before the unmarshalling call, which is given no stream of its own.
                    SaveResponseDataToFile(response.GetResponseStream);
                    var responseXml = UnmarshallXmlResponseData<DescribeInstancesResponse>(new DescribeInstancesUnmarshaller(Region));
                    describeInstancesData.Instances.AddRange(responseXml.Instances);
                    // The fresh request carries only NextToken, so any other setting on the
                    // caller's request affects only the first page.
                    request = new DescribeInstancesActionRequest();
                    request.NextToken = responseXml.NextToken;
                } while (request.NextToken != null);

                // Logged once after the loop, so the count is the total across all pages, not the
                // last page's count.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeInstancesData.Instances.Count, "EC2 Instances", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeInstancesData;
            }
            finally
            {
                // Closes the last page's response whether the method returns or an exception comes
                // from the client, save or unmarshall step.
                if (response != null)
                {
                    response.Close();
                    response.Dispose();
                }
            }
        }

        public DescribeVpcsData DescribeVpcs()
        {
            var request = new DescribeVpcsActionRequest();
            return DescribeVpcs(request);
        }

        /// <summary>
        /// A single call with no token handling, so only the items in that one response are
        /// returned.
        /// </summary>
        DescribeVpcsData DescribeVpcs(DescribeVpcsActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeVpcsData = new DescribeVpcsData();
            try
            {
                response = _client.DescribeVpcs(request);
                SaveResponseDataToFile(response.GetResponseStream);
                var responseXml = UnmarshallXmlResponseData<DescribeVpcsResponse>(new DescribeVpcsUnmarshaller(Region));
                describeVpcsData.Vpcs.AddRange(responseXml.Vpcs);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeVpcsData.Vpcs.Count, "VPCs", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeVpcsData;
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

        /// <summary>
        /// When Parameters has no ImageList entry, an empty result comes back and the service is
        /// never called. When the entry exists, its IDs become an image-id filter, so only those
        /// images are described.
        /// </summary>
        public DescribeImagesData DescribeImages()
        {
            var request = new DescribeImagesActionRequest();
            if (Parameters.TryGetValue("ImageList", out object imageIds))
            {
                request.Filters.Add(new AWS.Data.Filter("image-id", imageIds as List<string>));
            }
            else
            {
                return new DescribeImagesData();
            }

            return DescribeImages(request);
        }

        /// <summary>
        /// A single call with no paging, like DescribeVpcs.
        /// </summary>
        DescribeImagesData DescribeImages(DescribeImagesActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeImagesData = new DescribeImagesData();
            try
            {
                response = _client.DescribeImages(request);
                SaveResponseDataToFile(response.GetResponseStream);
                var responseXml = UnmarshallXmlResponseData<DescribeImagesResponse>(new DescribeImagesUnmarshaller(Region));
                describeImagesData.Images.AddRange(responseXml.Images);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeImagesData.Images.Count, "EC2 Images", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeImagesData;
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

        public DescribeVolumesData DescribeVolumes()
        {
            var request = new DescribeVolumesActionRequest();
            return DescribeVolumes(request);
        }

        /// <summary>
        /// Pages on NextToken exactly as DescribeInstances does, accumulating volumes across pages.
        /// </summary>
        DescribeVolumesData DescribeVolumes(DescribeVolumesActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeVolumesData = new DescribeVolumesData();
            try
            {
                do
                {
                    response?.Close();
                    response?.Dispose();
                    response = _client.DescribeVolumes(request);
                    SaveResponseDataToFile(response.GetResponseStream);
                    var responseXml = UnmarshallXmlResponseData<DescribeVolumesResponse>(new DescribeVolumesUnmarshaller(Region));
                    describeVolumesData.Volumes.AddRange(responseXml.Volumes);
                    request = new DescribeVolumesActionRequest();
                    request.NextToken = responseXml.NextToken;
                } while (request.NextToken != null);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeVolumesData.Volumes.Count, "EC2 Volumes", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeVolumesData;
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
        public DescribeSecurityGroupsData DescribeSecurityGroups()
        {
            var request = new DescribeSecurityGroupsActionRequest();
            return DescribeSecurityGroups(request);
        }

        /// <summary>
        /// Same paging loop as for instances, but each page is parsed with UnmarshallResponseData
        /// instead of UnmarshallXmlResponseData.
        /// </summary>
        DescribeSecurityGroupsData DescribeSecurityGroups(DescribeSecurityGroupsActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeSecurityGroupsData = new DescribeSecurityGroupsData();
            try
            {
                do
                {
                    response?.Close();
                    response?.Dispose();
                    response = _client.DescribeSecurityGroups(request);
                    SaveResponseDataToFile(response.GetResponseStream);
                    var responseXml = UnmarshallResponseData<DescribeSecurityGroupsResponse>(new DescribeSecurityGroupsUnmarshaller(Region));
                    describeSecurityGroupsData.SecurityGroups.AddRange(responseXml.SecurityGroups);
                    request = new DescribeSecurityGroupsActionRequest();
                    request.NextToken = responseXml.NextToken;
                } while (request.NextToken != null);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeSecurityGroupsData.SecurityGroups.Count, "EC2 Security Groups", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeSecurityGroupsData;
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

        public DescribeSubnetsData DescribeSubnets()
        {
            var request = new DescribeSubnetsActionRequest();
            return DescribeSubnets(request);
        }

        /// <summary>
        /// Same paging and parsing as DescribeSecurityGroups, accumulating subnets.
        /// </summary>
        DescribeSubnetsData DescribeSubnets(DescribeSubnetsActionRequest request)
        {
            IHttpWebResponse response = null;
            var describeSubnetsData = new DescribeSubnetsData();
            try
            {
                do
                {
                    response?.Close();
                    response?.Dispose();
                    response = _client.DescribeSubnets(request);
                    SaveResponseDataToFile(response.GetResponseStream);
                    var responseXml = UnmarshallResponseData<DescribeSubnetsResponse>(new DescribeSubnetsUnmarshaller(Region));
                    describeSubnetsData.Subnets.AddRange(responseXml.Subnets);
                    request = new DescribeSubnetsActionRequest();
                    request.NextToken = responseXml.NextToken;
                } while (request.NextToken != null);

                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), describeSubnetsData.Subnets.Count, "EC2 Subnets", Region), this.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                return describeSubnetsData;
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
    }
}
