/*
 * Declares one client contract per AWS service, each operation taking a typed request object from
 * that service's Requests namespace and returning the raw IHttpWebResponse. Reading and
 * interpreting the response stream is left to the caller. The interfaces share no state and
 * require no particular call order. Only IKinesisClient adds asynchronous variants, and those
 * return the body as a string rather than a response object.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.DirectConnect;
using Briritor.Extensions.AWS.Data.Requests.EC2;
using Briritor.Extensions.AWS.Data.Requests.ECS;
using Briritor.Extensions.AWS.Data.Requests.ELB;
using Briritor.Extensions.AWS.Data.Requests.ElasticBeanstalk;
using Briritor.Extensions.AWS.Data.Requests.ElastiCache;
using Briritor.Extensions.AWS.Data.Requests.Elasticsearch;
using Briritor.Extensions.AWS.Data.Requests.Glacier;
using Briritor.Extensions.AWS.Data.Requests.IAM;
using Briritor.Extensions.AWS.Data.Requests.ImportExport;
using Briritor.Extensions.AWS.Data.Requests.Kinesis;
using Briritor.Extensions.AWS.Data.Requests.MachineLearning;
using Briritor.Extensions.AWS.Data.Requests.RDS;
using Briritor.Extensions.AWS.Data.Requests.Redshift;
using Briritor.Extensions.AWS.Data.Requests.Route53;
using Briritor.Extensions.AWS.Data.Requests.S3;
using Briritor.Extensions.AWS.Data.Requests.SES;
using Briritor.Extensions.AWS.Data.Requests.SNS;
using Briritor.Extensions.AWS.Data.Requests.SQS;
using Briritor.Extensions.AWS.Data.Requests.StorageGateway;
using System.Threading.Tasks;

namespace Briritor.Extensions.AWS.Clients.Interfaces
{
    /// <summary>
    /// The returned response is disposable, so the caller owns it and must dispose or close it
    /// after reading its stream; the same holds for every synchronous method in these interfaces.
    /// </summary>
    public interface ISESClient
    {
        IHttpWebResponse ListIdentities(ListIdentitiesActionRequest request);
    }

    /// <summary>
    /// A single synchronous listing operation, with no async form.
    /// </summary>
    public interface ISQSClient
    {
        IHttpWebResponse ListQueues(ListQueuesActionRequest request);
    }
    public interface ISNSClient
    {
        IHttpWebResponse ListSubscriptions(ListSubscriptionsActionRequest request);
    }
    /// <summary>
    /// Each S3 setting is fetched through its own request type and call, so reading several
    /// settings yields several separate responses to dispose.
    /// </summary>
    public interface IS3Client
    {
        IHttpWebResponse ListBuckets(ListBucketsActionRequest request);
        IHttpWebResponse GetBucketTagging(GetBucketTaggingActionRequest request);
        IHttpWebResponse GetBucketLocation(GetBucketLocationActionRequest request);
        IHttpWebResponse GetBucketEncryption(GetBucketEncryptionActionRequest request);
        IHttpWebResponse GetPublicAccessBlock(GetPublicAccessBlockActionRequest request);
        IHttpWebResponse GetBucketVersioning(GetBucketVersioningActionRequest request);
    }
    public interface IKinesisClient
    {
        IHttpWebResponse ListStreams(ListStreamsActionRequest request);
        /// <summary>
        /// Takes the same request type as ListStreams but yields the body as a string, so there is
        /// no response object for the caller to dispose.
        /// </summary>
        Task<string> ListStreamsAsync(ListStreamsActionRequest request);
        IHttpWebResponse ListTagsForStream(ListTagsForStreamActionRequest request);
        IHttpWebResponse DescribeStream(DescribeStreamActionRequest request);
        /// <summary>
        /// Async counterpart of DescribeStream, likewise returning the body as a string.
        /// </summary>
        Task<string> DescribeStreamAsync(DescribeStreamActionRequest request);
        /// <summary>
        /// The delivery-stream operations have no async variants, unlike the stream operations
        /// above.
        /// </summary>
        IHttpWebResponse ListDeliveryStreams(ListDeliveryStreamsActionRequest request);
        IHttpWebResponse DescribeDeliveryStream(DescribeDeliveryStreamActionRequest request);
    }

    public interface IElasticBeanstalkClient
    {
        IHttpWebResponse DescribeEnvironments(DescribeEnvironmentsActionRequest request);
        IHttpWebResponse DescribeApplications(DescribeApplicationsActionRequest request);
    }

    public interface IDirectConnectClient
    {
        IHttpWebResponse DescribeConnections(DescribeConnectionsActionRequest request);
        IHttpWebResponse DescribeVirtualGateways(DescribeVirtualGatewaysActionRequest request);
        IHttpWebResponse DescribeVirtualInterfaces(DescribeVirtualInterfacesActionRequest request);
    }

    public interface IEC2Client
    {
        IHttpWebResponse DescribeVpcs(DescribeVpcsActionRequest request);
        IHttpWebResponse DescribeInstances(DescribeInstancesActionRequest request);
        IHttpWebResponse DescribeImages(DescribeImagesActionRequest request);
        IHttpWebResponse DescribeVolumes(DescribeVolumesActionRequest request);
        IHttpWebResponse DescribeSecurityGroups(DescribeSecurityGroupsActionRequest request);
        IHttpWebResponse DescribeSubnets(DescribeSubnetsActionRequest request);
    }

    public interface IELBClient
    {
        /// <summary>
        /// Classic and application load balancers use distinct request types for both describing
        /// and tagging, so each kind needs its own pair of calls.
        /// </summary>
        IHttpWebResponse DescribeClassicLoadBalancers(DescribeClassicLoadBalancersActionRequest request);
        IHttpWebResponse DescribeTagsForClassicLoadBalancers(DescribeClassicElbTagsActionRequest request);
        IHttpWebResponse DescribeApplicationLoadBalancers(DescribeApplicationLoadBalancersActionRequest request);
        IHttpWebResponse DescribeTagsForApplicationLoadBalancers(DescribeApplicationElbTagsActionRequest request);
    }

    public interface IRDSClient
    {
        IHttpWebResponse DescribeDBInstances(DescribeDBInstancesActionRequest request);
        /// <summary>
        /// Fully qualified because the StorageGateway and ElastiCache namespaces, both imported
        /// above, also declare ListTagsForResourceActionRequest; the unqualified name would be
        /// ambiguous.
        /// </summary>
        IHttpWebResponse ListTagsForResource(Briritor.Extensions.AWS.Data.Requests.RDS.ListTagsForResourceActionRequest request);
    }

    public interface IRedshiftClient
    {
        IHttpWebResponse DescribeClusters(DescribeClustersActionRequest request);
        /// <summary>
        /// Qualified because the imported MachineLearning namespace declares a
        /// DescribeTagsActionRequest of the same name.
        /// </summary>
        IHttpWebResponse DescribeTags(Briritor.Extensions.AWS.Data.Requests.Redshift.DescribeTagsActionRequest request);
    }

    public interface IElasticsearchClient
    {
        IHttpWebResponse ListDomainNames(ListDomainNamesActionRequest request);
        IHttpWebResponse DescribeElasticsearchDomains(DescribeElasticsearchDomainsActionRequest request);
        IHttpWebResponse ListTags(ListTagsActionRequest request);
    }

    public interface IIAMClient
    {
        IHttpWebResponse ListUsers(ListUsersActionRequest request);
    }

    public interface IMachineLearningClient
    {
        IHttpWebResponse DescribeMLModels(DescribeMLModelsActionRequest request);
        /// <summary>
        /// Qualified for the same reason as Redshift's DescribeTags, which uses the other
        /// DescribeTagsActionRequest.
        /// </summary>
        IHttpWebResponse DescribeTags(Briritor.Extensions.AWS.Data.Requests.MachineLearning.DescribeTagsActionRequest request);
    }

    public interface IGlacierClient
    {
        IHttpWebResponse ListVaults(ListVaultsActionRequest request);
    }

    public interface IStorageGatewayClient
    {
        IHttpWebResponse ListGateways(ListGatewaysActionRequest request);
        IHttpWebResponse DescribeGatewayInformation(DescribeGatewayInformationActionRequest request);
        /// <summary>
        /// Qualified to pick the StorageGateway type among the same-named request types in the RDS
        /// and ElastiCache namespaces.
        /// </summary>
        IHttpWebResponse ListTagsForResource(Briritor.Extensions.AWS.Data.Requests.StorageGateway.ListTagsForResourceActionRequest request);
    }

    public interface IRoute53Client
    {
        IHttpWebResponse ListHostedZones(ListHostedZonesActionRequest request);
        IHttpWebResponse ListResourceRecordSets(ListResourceRecordSetsActionRequest request);
    }

    public interface IImportExportClient
    {
        /// <summary>
        /// The request type name is plural here, unlike every other request type in these
        /// interfaces.
        /// </summary>
        IHttpWebResponse ListJobs(ListJobsActionRequests request);
    }

    public interface IElastiCacheClient
    {
        IHttpWebResponse DescribeCacheClusters(DescribeCacheClustersActionRequest request);
        /// <summary>
        /// Qualified to select the ElastiCache variant of the request type that RDS and
        /// StorageGateway also declare.
        /// </summary>
        IHttpWebResponse ListTagsForResource(Briritor.Extensions.AWS.Data.Requests.ElastiCache.ListTagsForResourceActionRequest request);
    }

    public interface IECSClient
    {
        /// <summary>
        /// Synchronous only, returning the raw response like the other clients.
        /// </summary>
        IHttpWebResponse ListContainerInstances(ListContainerInstancesActionRequest request);
    }
}
