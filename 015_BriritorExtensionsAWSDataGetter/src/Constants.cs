/*
 * Holds the fixed text the AWS data getter shares: folder, file and XML naming pieces, an ARN
 * format string, translated log and error messages, and one nested class per AWS service that
 * names the service and its actions. Message strings are static readonly fields filled by
 * ExtensionsTr.Translate when their nested class is initialized, so each is translated once and
 * then reused, while the other values are const and compiled into every place that uses them.
 * Messages containing {0}, {1} or {2} are format templates whose arguments the caller supplies in
 * placeholder order, as the SQS client does with a count, a resource label and a region.
 */
#region

using Briritor.Extensions.Helpers;

#endregion

namespace Briritor.Extensions.AWSDataGetter
{
    public static class Constants
    {
        /// <summary>
        /// Folder name for AWS data; it carries no path separators, so it is a single path segment.
        /// </summary>
        internal const string AWS_DIRECTORY_NAME = "AWS";
        /// <summary>
        /// Prepending this gives a name that starts with a letter. XML element names may not begin
        /// with a digit, so for example 123456789012 becomes A_123456789012.
        /// </summary>
        internal const string AWS_ACCOUNT_XML_NODE_PREFIX = "A_";
        /// <summary>
        /// The leading dot is part of the value, so appending it directly to a base name gives a
        /// name such as ListQueues.data; adding another dot would double it.
        /// </summary>
        internal const string AWS_SERVICE_ACTION_FILE_EXTENSION = ".data";
        /// <summary>
        /// The five placeholders follow the well-known ARN layout after the partition: service,
        /// region, account, resource type and resource id. For example, formatting it with rds,
        /// us-east-1, 123456789012, db and mydb gives arn:aws:rds:us-east-1:123456789012:db:mydb,
        /// which fits the ResourceType values declared under RDS and ElastiCache.
        /// </summary>
        internal const string AWS_ARN_TEMPLATE = "arn:aws:{0}:{1}:{2}:{3}:{4}";

        /// <summary>
        /// Messages are grouped by severity into Info, Warning and Error. Each group is a separate
        /// static class, so a group is initialized on its own, and only when one of its fields is
        /// first used.
        /// </summary>
        internal static class Messages
        {
            internal static class Info
            {
                /// <summary>
                /// {0} is a count and {1} a resource label. For example, 5 and S3 Buckets give
                /// "Data for 5 S3 Buckets was imported."
                /// </summary>
                internal static readonly string AWS_IMPORT_SUCCESS = ExtensionsTr.Translate("Data for {0} {1} was imported.", true);
                /// <summary>
                /// Used by the SQS client: with the arguments 5, "SQS Queues" and eu-west-1 it
                /// reads "Data for 5 SQS Queues was imported from the region eu-west-1." The client
                /// passes the translated template through ExtensionsTr.Tr again before formatting
                /// it.
                /// </summary>
                internal static readonly string AWS_IMPORT_SUCCESS_FOR_REGION = ExtensionsTr.Translate("Data for {0} {1} was imported from the region {2}.", true);
                /// <summary>
                /// {0} is the kind of data being imported and {1} the connection name.
                /// </summary>
                internal static readonly string AWS_IMPORT_START = ExtensionsTr.Translate("Attempting to import {0} data for the connection {1}.", true);
                /// <summary>
                /// {0} is expected to hold the affected connections already joined into one string,
                /// because the template has only one placeholder.
                /// </summary>
                internal static readonly string AWS_ADIF_IMPORT_ASSISTANT_COMMENTS = ExtensionsTr.Translate("This import scheme will be executed for the following connection(s): {0}", true);
                internal static readonly string AWS_ADIF_IMPORT_ASSISTANT_LOGOUT_MSG = ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.", true);
            }

            /// <summary>
            /// The warnings cover two separate cases: no connections configured at all, and
            /// connections present but none of them active.
            /// </summary>
            internal static class Warning
            {
                internal static readonly string AWS_NO_DATA_CONNECTIONS = ExtensionsTr.Translate("No connections have been found for the XML object AmazonWebServicesConfig.", true);
                internal static readonly string AWS_NO_ACTIVE_DATA_CONNECTIONS = ExtensionsTr.Translate("No active connections have been found for the XML object AmazonWebServicesConfig.", true);
            }

            /// <summary>
            /// Most error templates take the underlying error text as one of their arguments and
            /// add a hint about which configuration item to check.
            /// </summary>
            internal static class Error
            {
                /// <summary>
                /// The three credential messages share the same opening and differ only in the
                /// configuration item they point to: AWSAccessKey, AWSSecretKey, or the Proxy
                /// element.
                /// </summary>
                internal static readonly string AWS_INVALID_ACCESS_KEY_ID = ExtensionsTr.Translate("Error occurred while attempting to retrieve data from AWS: {0} Please check the specification of the XML attribute AWSAccessKey in the XML object AmazonWebServicesConfig.", true);
                internal static readonly string AWS_INVALID_SECRET_KEY = ExtensionsTr.Translate("Error occurred while attempting to retrieve data from AWS: {0} Please check the specification of the XML attribute AWSSecretKey in the XML object AmazonWebServicesConfig.", true);
                internal static readonly string AWS_INVALID_CREDENTIALS = ExtensionsTr.Translate("Error occurred while attempting to retrieve data from AWS: {0} Please check the specification of the XML element Proxy in the XML object AmazonWebServicesConfig.", true);
                /// <summary>
                /// The placeholders are ordered service, region, then error text, which is a
                /// different order from AWS_IMPORT_ERROR below.
                /// </summary>
                internal static readonly string AWS_SERVICE_ERROR = ExtensionsTr.Translate("Error occurred while attempting to retrieve data for service {0} at region {1}: {2}", true);
                internal static readonly string AWS_IMPORT_ERROR = ExtensionsTr.Translate("Error occurred while attempting to import {0} data: {1}", true);
                /// <summary>
                /// Takes only a region; its wording treats an unreachable endpoint as possibly
                /// expected when the service does not exist in that region.
                /// </summary>
                internal static readonly string AWS_UNREACHABLE_ENDPOINT = ExtensionsTr.Translate("The service endpoint cannot be reached for the region {0}. Please ignore if the region is not supported for the service.", true);
                /// <summary>
                /// The RDS and ElastiCache tag errors both take an identifier, a region and the
                /// error text, matching the two actions below that declare component identifier
                /// node names.
                /// </summary>
                internal static readonly string AWS_RDS_TAGS_ERROR = ExtensionsTr.Translate("Error occurred while attempting to retrieve the data for the TAG variable for the RDS instance {0} at region {1}: {2}", true);
                internal static readonly string AWS_ELASTICACHE_TAGS_ERROR = ExtensionsTr.Translate("Error occurred while attempting to retrieve the data for the TAG variable for the ElastiCache cluster {0} at region {1}: {2}", true);
                /// <summary>
                /// {0} is the server variable name and {1} the XML attribute that referenced it.
                /// </summary>
                internal static readonly string AWS_INVALID_SERVER_VARIABLE = ExtensionsTr.Translate("Server variable {0} specified for XML attribute {1} in the XML object AmazonWebServicesConfig is not defined.", true);
                /// <summary>
                /// The plural message says the whole import is skipped; the singular message after
                /// it introduces the errors for one named DataConnection and ends with a colon, so
                /// the error details are expected to follow it.
                /// </summary>
                internal static readonly string AWS_INVALID_DATA_CONNECTIONS = ExtensionsTr.Translate("Invalid configurations for the XML element DataConnection were found. No data will be imported. Please correct the errors and try again.", true);
                internal static readonly string AWS_INVALID_DATA_CONNECTION = ExtensionsTr.Translate("The configuration of the XML element DataConnection {0} is not valid due to the following errors:", true);
                /// <summary>
                /// Of the three proxy messages, only the default-proxy one has no placeholder; the
                /// other two take a proxy name.
                /// </summary>
                internal static readonly string InvalidDefaultProxyUrlFormat = ExtensionsTr.Translate("Proxy URL is incorrectly formatted for default proxy.", true);
                internal static readonly string InvalidAdditionalProxyUrlFormat = ExtensionsTr.Translate("Proxy URL is incorrectly formatted for additional proxy {0}.", true);
                internal static readonly string InvalidProxyName = ExtensionsTr.Translate("No proxy found with name {0}.", true);
                internal static readonly string AWS_ADIF_ASSISTANT_LOAD_ERROR = ExtensionsTr.Translate("Error occurred while loading the assistant: {0}", true);
                /// <summary>
                /// The text is the same as the Warning AWS_NO_DATA_CONNECTIONS, but this one is
                /// filed under Error for the ADIF assistant path.
                /// </summary>
                internal static readonly string AWS_ADIF_ASSISTANT_NO_DATA_CONNECTIONS = ExtensionsTr.Translate("No connections have been found for the XML object AmazonWebServicesConfig.", true);
                internal static readonly string AWS_ADIF_ASSISTANT_GET_CONTROL_DATA_ERROR = ExtensionsTr.Translate("Error occurred while getting control data: {0}", true);
                internal static readonly string AWS_ADIF_ASSISTANT_IMPORT_ENTRIES_CREATION_ERROR = ExtensionsTr.Translate("Error occured while creating import entries: {0}", true);
                /// <summary>
                /// Ends with a trailing space so that error details can be appended directly after
                /// it.
                /// </summary>
                internal static readonly string XmlValidationErrorIntro = ExtensionsTr.Translate("Errors were found in the configuration of the XML object AmazonWebServicesConfig. Please correct them and try again. Errors found: ", true);
                /// <summary>
                /// {0} is the validation message, followed by the line and the position at which it
                /// was reported.
                /// </summary>
                internal static readonly string XmlValidationErrorDetails = ExtensionsTr.Translate("{0} Line: {1}, Position: {2}", true);
                internal static readonly string CertificateError = ExtensionsTr.Translate("You are trying to connect to a service that is protected with a certificate. This certificate has not been accepted. Please contact your system administrator for support.", true);
            }
        }

        /// <summary>
        /// Each service class holds a serviceName, plus one nested class per action holding its
        /// actionName. Most action names match members of Enumerations.AmazonServiceActions;
        /// Kinesis ListTagsForStream has no matching enum member.
        /// </summary>
        internal static class CloudFormation
        {
            internal const string serviceName = "CloudFormation";

            internal static class DescribeStacks
            {
                internal const string actionName = "DescribeStacks";
            }

            internal static class ListStackResources
            {
                internal const string actionName = "ListStackResources";
            }

        }

        internal static class DirectConnect
        {
            /// <summary>
            /// Unlike the other service names, this one contains a space.
            /// </summary>
            internal const string serviceName = "Direct Connect";

            internal static class DescribeConnections
            {
                internal const string actionName = "DescribeConnections";
            }

            internal static class DescribeVirtualGateways
            {
                internal const string actionName = "DescribeVirtualGateways";
            }

            internal static class DescribeVirtualInterfaces
            {
                internal const string actionName = "DescribeVirtualInterfaces";
            }
        }

        internal static class EC2
        {
            internal const string serviceName = "EC2";

            internal static class DescribeImages
            {
                internal const string actionName = "DescribeImages";
            }

            internal static class DescribeInstances
            {
                internal const string actionName = "DescribeInstances";
            }

            internal static class DescribeSecurityGroups
            {
                internal const string actionName = "DescribeSecurityGroups";
            }

            internal static class DescribeSubnets
            {
                internal const string actionName = "DescribeSubnets";
            }

            internal static class DescribeVolumes
            {
                internal const string actionName = "DescribeVolumes";
            }
        }

        /// <summary>
        /// Groups the classic and application load balancer actions, each with a matching tags
        /// action.
        /// </summary>
        internal static class ELB
        {
            internal const string serviceName = "ELB";

            internal static class DescribeApplicationElbTags
            {
                internal const string actionName = "DescribeApplicationElbTags";
            }

            internal static class DescribeApplicationLoadBalancers
            {
                internal const string actionName = "DescribeApplicationLoadBalancers";
            }

            internal static class DescribeClassicElbTags
            {
                internal const string actionName = "DescribeClassicElbTags";
            }

            internal static class DescribeClassicLoadBalancers
            {
                internal const string actionName = "DescribeClassicLoadBalancers";
            }

        }

        internal static class ElastiCache
        {
            internal const string serviceName = "ElastiCache";

            /// <summary>
            /// Only this action and RDS DescribeDBInstances declare a component node name, an
            /// identifier node name and an identifier node depth; here the depth is 4.
            /// </summary>
            internal static class DescribeCacheClusters
            {
                internal const string actionName = "DescribeCacheClusters";
                internal const string componentNodeName = "CacheCluster";
                internal const string componentIdentifierNodeName = "CacheClusterId";
                internal const int componentIdentifierNodeDepth = 4;
            }

            /// <summary>
            /// The value goes into the resource-type segment of an ARN built from AWS_ARN_TEMPLATE.
            /// </summary>
            internal static class ResourceType
            {
                internal const string cluster = "cluster";
            }
        }

        internal static class Elasticsearch
        {
            internal const string serviceName = "Elasticsearch";

            internal static class DescribeElasticsearchDomains
            {
                internal const string actionName = "DescribeElasticsearchDomains";
            }
        }

        internal static class IAM
        {
            internal const string serviceName = "IAM";

            internal static class ListUsers
            {
                internal const string actionName = "ListUsers";
            }
        }

        internal static class Kinesis
        {
            internal const string serviceName = "Kinesis";

            internal static class DescribeDeliveryStream
            {
                internal const string actionName = "DescribeDeliveryStream";
            }

            internal static class DescribeStream
            {
                internal const string actionName = "DescribeStream";
            }

            internal static class ListDeliveryStreams
            {
                internal const string actionName = "ListDeliveryStreams";
            }

            internal static class ListStreams
            {
                internal const string actionName = "ListStreams";
            }

            internal static class ListTagsForStream
            {
                internal const string actionName = "ListTagsForStream";
            }
        }

        /// <summary>
        /// Declares only DescribeMLModels, although the enumeration also has a DescribeMLModelTags
        /// member.
        /// </summary>
        internal static class MachineLearning
        {
            internal const string serviceName = "MachineLearning";

            internal static class DescribeMLModels
            {
                internal const string actionName = "DescribeMLModels";
            }
        }

        internal static class RDS
        {
            internal const string serviceName = "RDS";

            /// <summary>
            /// Same shape as ElastiCache DescribeCacheClusters: an element name for each instance,
            /// the element holding its identifier, and a depth of 4.
            /// </summary>
            internal static class DescribeDBInstances
            {
                internal const string actionName = "DescribeDBInstances";
                internal const string componentNodeName = "DBInstance";
                internal const string componentIdentifierNodeName = "DBInstanceIdentifier";
                internal const int componentIdentifierNodeDepth = 4;
            }

            internal static class ResourceType
            {
                /// <summary>
                /// ARN resource-type segment for database instances, as in the rds ARN example
                /// given for AWS_ARN_TEMPLATE.
                /// </summary>
                internal const string database = "db";
            }
        }

        internal static class Redshift
        {
            internal const string serviceName = "Redshift";

            internal static class DescribeClusters
            {
                internal const string actionName = "DescribeClusters";
            }
        }

        /// <summary>
        /// Display labels for resource kinds, in the form passed as the label argument of the
        /// import messages. The SQS client passes the text "SQS Queues" as a literal that equals
        /// AWS_SQS_QUEUES.
        /// </summary>
        internal static class Resources
        {
            internal const string AWS_VPCS = "VPCs";
            internal const string AWS_EC2_INSTANCES = "EC2 Instances";
            internal const string AWS_EC2_IMAGES = "EC2 Images";
            internal const string AWS_EC2_VOLUMES = "EC2 Volumes";
            internal const string AWS_EC2_SECURITY_GROUPS = "EC2 Security Groups";
            internal const string AWS_EC2_SUBNETS = "EC2 Subnets";
            internal const string AWS_EC2_CLASSIC_LOAD_BALANCERS = "EC2 Classic Load Balancers";
            internal const string AWS_EC2_APPLICATION_LOAD_BALANCERS = "EC2 Application Load Balancers";
            internal const string AWS_RDS_INSTANCES = "RDS Instances";
            internal const string AWS_S3_BUCKETS = "S3 Buckets";
            internal const string AWS_IAM_USERS = "IAM Users";
            internal const string AWS_SES_IDENTITIES = "SES Identities";
            internal const string AWS_SNS_SUBSCRIPTIONS = "SNS Subscriptions";
            internal const string AWS_SQS_QUEUES = "SQS Queues";
            internal const string AWS_ROUTE53_HOSTED_ZONES = "Route53 Hosted Zones";
            internal const string AWS_ROUTE53_RESOURCE_RECORD_SETS = "Route53 Resource Record Sets";
            internal const string AWS_CLOUDFORMATION_STACKS = "Cloud Formation Stacks";
            internal const string AWS_CLOUDFORMATION_STACK_RESOURCES = "Cloud Formation Stack Resources";
            internal const string AWS_REDSHIFT_CLUSTERS = "Redshift Clusters";
            internal const string AWS_ELASTICACHE_CACHE_CLUSTERS = "ElastiCache Cache Clusters";
            internal const string AWS_DIRECTCONNECT_CONNECTIONS = "Direct Connect Connections";
            internal const string AWS_DIRECTCONNECT_VIRTUAL_GATEWAYS = "Direct Connect Virtual Gateways";
            internal const string AWS_DIRECTCONNECT_VIRTUAL_INTERFACES = "Direct Connect Virtual Interfaces";
            internal const string AWS_ELASTICSEARCH_DOMAINS = "Elasticsearch Domains";
            internal const string AWS_KINESIS_STREAMS = "Kinesis Streams";
            /// <summary>
            /// The label says Kinesis Firehose even though the constant name does not.
            /// </summary>
            internal const string AWS_KINESIS_DELIVERY_STREAMS = "Kinesis Firehose Delivery Streams";
            internal const string AWS_MACHINELEARNING_MODELS = "Machine Learning Models";
        }
        internal static class Route53
        {
            internal const string serviceName = "Route53";

            internal static class ListHostedZones
            {
                internal const string actionName = "ListHostedZones";
            }

            internal static class ListResourceRecordSets
            {
                internal const string actionName = "ListResourceRecordSets";
            }
        }

        internal static class S3
        {
            internal const string serviceName = "S3";

            internal static class GetBucketEncryption
            {
                internal const string actionName = "GetBucketEncryption";
            }

            internal static class GetBucketLocation
            {
                internal const string actionName = "GetBucketLocation";
            }

            internal static class GetBucketTagging
            {
                internal const string actionName = "GetBucketTagging";
            }

            internal static class GetBucketVersioning
            {
                internal const string actionName = "GetBucketVersioning";
            }

            internal static class GetPublicAccessBlock
            {
                internal const string actionName = "GetPublicAccessBlock";
            }

            internal static class ListBuckets
            {
                internal const string actionName = "ListBuckets";
            }
        }

        internal static class SES
        {
            internal const string serviceName = "SES";

            internal static class ListIdentities
            {
                internal const string actionName = "ListIdentities";
            }
        }

        internal static class SNS
        {
            internal const string serviceName = "SNS";

            internal static class ListSubscriptions
            {
                internal const string actionName = "ListSubscriptions";
            }

        }

        internal static class SQS
        {
            internal const string serviceName = "SQS";

            internal static class ListQueues
            {
                internal const string actionName = "ListQueues";
            }

        }

        /// <summary>
        /// The DescribeVpcs action is placed under this class rather than under EC2, and the VPCs
        /// label in Resources is separate from it.
        /// </summary>
        internal static class CALVINO
        {
            internal const string serviceName = "CALVINO";

            internal static class DescribeVpcs
            {
                internal const string actionName = "DescribeVpcs";
            }

        }
    }
}
