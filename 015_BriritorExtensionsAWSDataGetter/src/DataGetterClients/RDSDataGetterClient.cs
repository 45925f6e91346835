namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    using QuanoLix;

    using Briritor.Extensions.AWSDataGetter.Data;
    using Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS;
    using Briritor.Extensions.AWS.Clients.Interfaces;
    using Briritor.Extensions.AWS.Data;
    using Briritor.Extensions.AWS.Data.Requests.RDS;
    using Briritor.Extensions.AWS.Exceptions;
    using Briritor.Extensions.Helpers;
    using AWSDataGetter.Data.Response.RDS;
    using AWSDataGetter.Data.Models.RDS;

    /// <summary>
    /// The aws data getter client implementation for RDS service
    /// </summary>
    public class RDSDataGetterClient : DataGetterClient
    {
        /// <summary>
        /// The rds client implementation
        /// </summary>
        private IRDSClient _client;

        /// <summary>
        /// Initializes a new instance of the <see cref="RDSDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        public RDSDataGetterClient(IDataGetterRequest request, IRDSClient client)
            : base(request)
        {
            this._client = client;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RDSDataGetterClient"/> class.
        /// </summary>
        /// <param name="request">The request object.</param>
        /// <param name="client">The client.</param>
        /// <param name="logWriter">The log writer.</param>
        public RDSDataGetterClient(IDataGetterRequest request, IRDSClient client, IAlfaLogWriter logWriter)
            : base(request, logWriter)
        {
            this._client = client;
        }

        /// <summary>
        /// Describes the db instances.
        /// </summary>
        /// <returns></returns>
        public DescribeDBInstancesData DescribeDBInstances()
        {
            DescribeDBInstancesActionRequest req = new DescribeDBInstancesActionRequest();
            return DescribeDBInstances(req);
        }

        /// <summary>
        /// Describes the db instances.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private DescribeDBInstancesData DescribeDBInstances(DescribeDBInstancesActionRequest request)
        {
            IHttpWebResponse resp = null;
            DescribeDBInstancesData helper = new DescribeDBInstancesData();
            try
            {
                do
                {
                    // Each pass closes the previous response before fetching the next one; the
                    // finally block disposes the last response.
                    if (resp != null)
                    {
                        resp.Close();
                        resp.Dispose();
                        resp = null;
                    }

                    resp = this._client.DescribeDBInstances(request);
                    // The page is written to the service temp file first, because both the tag
                    // lookup and the unmarshaller read that file rather than the stream.
                    this.SaveResponseDataToFile(resp.GetResponseStream);
                    // This has to run between saving and unmarshalling, so the tags it merges into
                    // the saved file are in place before the instances are parsed; moving it after
                    // the unmarshall drops the tags.
                    AddTagsInfoToResponse();
                    DescribeDBInstancesResponse r = this.UnmarshallXmlResponseData<DescribeDBInstancesResponse>(new DescribeDBInstancesUnmarshaller(Region));
                    helper.DBInstances.AddRange(r.DBInstances);
                    // A fresh request is built for every page, so only the marker carries over
                    // from the previous page.
                    request = new DescribeDBInstancesActionRequest();
                    request.Marker = r.Marker;
                }
                while (request.Marker != null);

                // The count covers every page collected in this region, not just the last one.
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION), helper.DBInstances.Count, "RDS Instances", Region), LogWriter, AlfaLogEntryType.INFO);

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

        /// <summary>
        /// Adds the tags info to response.
        /// </summary>
        private void AddTagsInfoToResponse()
        {
            // Identifiers are read from the saved page, so only instances on the current page get
            // tags.
            foreach (string id in GetDBInstanceIds())
            {
                // Builds the resource name the tag lookup needs from the service, the resource
                // type and the instance identifier.
                string arn = GetAmazonResourceName("rds", "db", id);
                try
                {
                    using (IHttpWebResponse tagsResponse = ListTagsForResource(arn))
                    {
                        // The tag list is placed under the DBInstance element whose
                        // DBInstanceIdentifier matches id, at depth 2, in place of the raw TagSet
                        // element.
                        AddTagsToResponse(tagsResponse, "DBInstance", "DBInstanceIdentifier", id, "TagList", 2, "TagSet"); 
                    }
                }
                catch (AWSDBInstanceNotFoundException awsEx)
                {
                    FileHelper.WriteLogs(string.Format(CultureInfo.InvariantCulture, ExtensionsTr.Tr(AWSDataGetter.Constants.Messages.Error.AWS_RDS_TAGS_ERROR), arn, Region, awsEx.Message), LogWriter, AlfaLogEntryType.WARNING);
                }
            }
        }

        /// <summary>
        /// Lists the tags for resource.
        /// </summary>
        /// <param name="instanceARN">The instance arn.</param>
        /// <returns>http response</returns>
        private IHttpWebResponse ListTagsForResource(string instanceARN)
        {
            ListTagsForResourceActionRequest request = new ListTagsForResourceActionRequest(instanceARN);
            return this._client.ListTagsForResource(request);
        }

        /// <summary>
        /// Gets the db instance ids.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> GetDBInstanceIds()
        {
            IEnumerable<string> xpathValues = null;
            // The reader is disposed before the values are returned, so the XmlHelper call has to
            // have produced its values by then rather than read them lazily.
            using (XmlReader reader = XmlReader.Create(FileInfo.ServiceTempFileName))
            {
                // Only DBInstanceIdentifier nodes at depth 4 are taken, which leaves out
                // identically named elements that sit elsewhere in the response.
                xpathValues = XmlHelper.GetXmlNodeValuesFromReader(reader, "DBInstanceIdentifier", 4);
            }

            return xpathValues;
        }
    }
}
