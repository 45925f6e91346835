/*
 * Builds the object that fetches data for one named AWS operation. A single switch on the action
 * name picks a service-specific `ServiceClient`, which is built from the request's credentials. It
 * then receives the request's proxy and server certificate path and is wrapped in the matching
 * data getter client together with the request and the log writer. The action name only chooses
 * which pair of classes to build and is not passed on, so actions in the same case group produce
 * identical objects for the same request. An action that no case lists yields null.
 */
using Briritor.Extensions.AWS.Clients;
using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.DataGetterClients;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Factories
{
    /// <summary>
    /// Has no fields, so every call to `Create` builds a fresh service client and data getter
    /// client; nothing is cached or shared between calls.
    /// </summary>
    public static class DataGetterClientFactory
    {
        /// <summary>
        /// Creates a DataGetterClient for the given Action name and the given request
        /// </summary>
        /// <param name="request">Request data for the corresponding AWS Service method</param>
        public static IDataGetterClient Create(string serviceAction, IDataGetterRequest request, IAlfaLogWriter logWriter)
        {
            // Stays null unless a case below matches, and is returned as it is, so callers get
            // null for an unknown action rather than an exception.
            IDataGetterClient dataGetterClient = null;
            // Typed as the `ServiceClient` base so that `Proxy` and `ServerCertificatePath` can be
            // set through the shared members; each case then casts it to its service interface.
            ServiceClient client = null;

            // C# string switch matching is ordinal and case-sensitive, so "describevpcs" matches
            // nothing. A null `serviceAction` also matches no case and returns null without
            // throwing.
            switch (serviceAction)
            {
                //EC2
                case "DescribeVpcs":
                // All six EC2 actions fall through to one body, so the resulting
                // `EC2DataGetterClient` is built the same way whichever of them was named.
                case "DescribeInstances":
                case "DescribeImages":
                case "DescribeVolumes":
                case "DescribeSubnets":
                case "DescribeSecurityGroups":

                    // Region-scoped client: `request.Region` is passed here, unlike the IAM, S3
                    // ListBuckets and Route53 cases. A null `request` throws
                    // `NullReferenceException` at this first access.
                    client = new EC2Client(request.AccessKey, request.SecretKey, request.Region);

                    // The proxy is only assigned when the request supplies one, so otherwise the
                    // client keeps whatever proxy its constructor set.
                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    // Assigned unconditionally, unlike `Proxy`, so a null path in the request is
                    // copied onto the client as null.
                    client.ServerCertificatePath = request.ServerCertificatePath;

                    // The cast succeeds only if `EC2Client` implements `IEC2Client`; otherwise it
                    // throws `InvalidCastException` at runtime, and the same holds for every
                    // case's cast.
                    dataGetterClient = new EC2DataGetterClient(request, (IEC2Client)client, logWriter);

                    break;

                //RDS
                case "DescribeDBInstances":

                    client = new RDSClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new RDSDataGetterClient(request, (IRDSClient)client, logWriter);

                    break;

                //SNS
                case "ListSubscriptions":

                    client = new SNSClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new SNSDataGetterClient(request, (ISNSClient)client, logWriter);

                    break;

                //SES
                case "ListIdentities":

                    client = new SESClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new SESDataGetterClient(request, (ISESClient)client, logWriter);

                    break;

                //IAM
                case "ListUsers":
                    // Built without a region, so `request.Region` has no effect on ListUsers.
                    client = new IAMClient(request.AccessKey, request.SecretKey);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new IAMDataGetterClient(request, (IIAMClient)client, logWriter);

                    break;

                //S3
                case "ListBuckets":
                    // ListBuckets builds its S3 client without a region, whereas the per-bucket
                    // actions below pass `request.Region`.
                    client = new S3Client(request.AccessKey, request.SecretKey);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    // `S3DataGetterClient` is the only wrapper here built without `logWriter`, in
                    // both S3 cases.
                    dataGetterClient = new S3DataGetterClient(request, (IS3Client)client);

                    break;

                //S3 per bucket
                case "GetBucketLocation":
                case "GetBucketEncryption":
                case "GetBucketVersioning":
                case "GetBucketTagging":
                case "GetPublicAccessBlock":
                    // Per-bucket S3 actions use a region-scoped client, so the request's region
                    // should be the one the bucket calls are made against.
                    client = new S3Client(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new S3DataGetterClient(request, (IS3Client)client);

                    break;

                //ELB
                case "DescribeClassicElbTags":
                // Classic and application load balancer actions, including their tag lookups, all
                // share one `ELBClient`/`ELBDataGetterClient` pair.
                case "DescribeClassicLoadBalancers":
                case "DescribeApplicationLoadBalancers":
                case "DescribeApplicationElbTags":

                    client = new ELBClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new ELBDataGetterClient(request, (IELBClient)client, logWriter);

                    break;

                //Route53
                case "ListHostedZones":
                case "ListResourceRecordSets":
                    // Route53 is built without a region, like IAM and S3 ListBuckets.
                    client = new Route53Client(request.AccessKey, request.SecretKey);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new Route53DataGetterClient(request, (IRoute53Client)client, logWriter);

                    break;

                //CloudFormation
                case "DescribeStacks":
                    client = new CloudFormationClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new CloudFormationDataGetterClient(request, (ICloudFormationClient)client, logWriter);

                    break;

                // Builds exactly the same objects as DescribeStacks; the two CloudFormation
                // actions differ only in the case label.
                case "ListStackResources":
                    client = new CloudFormationClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new CloudFormationDataGetterClient(request, (ICloudFormationClient)client, logWriter);

                    break;

                //SQS
                case "ListQueues":

                    client = new SQSClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new SQSDataGetterClient(request, (ISQSClient)client, logWriter);

                    break;

                //Redshift
                case "DescribeClusters":
                    client = new RedshiftClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new RedshiftDataGetterClient(request, (IRedshiftClient)client, logWriter);

                    break;

                //ElastiCache
                case "DescribeCacheClusters":

                    client = new ElastiCacheClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new ElastiCacheDataGetterClient(request, (IElastiCacheClient)client, logWriter);

                    break;

                //DirectConnect
                case "DescribeConnections":
                case "DescribeVirtualGateways":
                case "DescribeVirtualInterfaces":
                    // All three Direct Connect actions share one client type, built with the
                    // request's region.
                    client = new DirectConnectClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new DirectConnectDataGetterClient(request, (IDirectConnectClient)client, logWriter);

                    break;

                //Elasticsearch
                case "DescribeElasticsearchDomains":
                    client = new ElasticsearchClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new ElasticsearchDataGetterClient(request, (IElasticsearchClient)client, logWriter);

                    break;

                //Kinesis
                case "DescribeStream":
                case "DescribeDeliveryStream":
                case "ListDeliveryStreams":
                case "ListStreams":
                    // Stream and delivery stream actions, both describe and list, all go to the
                    // same `KinesisClient`/`KinesisDataGetterClient` pair.
                    client = new KinesisClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new KinesisDataGetterClient(request, (IKinesisClient)client, logWriter);

                    break;

                //MachineLearning
                case "DescribeMLModels":
                    client = new MachineLearningClient(request.AccessKey, request.SecretKey, request.Region);

                    if (request.Proxy != null)
                        client.Proxy = request.Proxy;

                    client.ServerCertificatePath = request.ServerCertificatePath;

                    dataGetterClient = new MachineLearningDataGetterClient(request, (IMachineLearningClient)client, logWriter);
                    break;

            }

            // Null when no case matched, so callers must check before using the result.
            return dataGetterClient;
        }
    }
}
