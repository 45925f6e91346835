/*
 * Holds the fixed strings that the AWS request classes build their calls from: host templates
 * filled in by string.Format, translated error-message formats, and a per-service Action and
 * Version value for each operation, paired by name. The request classes read these inside
 * SetupRequest, so changing a value here changes every request that refers to it. The error
 * strings go through ExtensionsTr.Translate once, during type initialization, not each time they
 * are used.
 */
using System;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS
{
    internal static class Constants
    {
        internal const string REQUEST_ENDPOINT_TEMPLATE_COMMON = "https://{0}.{1}.amazonaws.com";
        internal const string REQUEST_ENDPOINT_TEMPLATE_NO_REGION = "https://{0}.amazonaws.com";
        internal const string REQUEST_ENDPOINT_TEMPLATE_S3_COMMON = "https://{0}-{1}.amazonaws.com";

        /// <summary>
        /// The error code fills {0} and the message fills {1}. ERROR_MESSAGE_NOCODE takes only the
        /// message, as {0}, and ERROR_MESSAGE_UNKNOWN has no placeholders.
        /// </summary>
        internal static readonly String ERROR_MESSAGE_COMMON = ExtensionsTr.Translate("Error code: {0}. Error message: {1}.", true);
        internal static readonly String ERROR_MESSAGE_NOCODE = ExtensionsTr.Translate("Error message: {0}.", true);
        internal static readonly String ERROR_MESSAGE_UNKNOWN = ExtensionsTr.Translate("Error message: Unknown error.", true);


        // Should match values of XML response SignatureDoesNotMatch.Error.Message
        internal static readonly String SIGNATURE_DOES_NOT_MATCH = ExtensionsTr.Translate("The request signature we calculated does not match the signature you provided.", true);

        /// <summary>
        /// These are the query parameter names under which each request's SetupRequestParameters
        /// stores its ACTION and VERSION values. Parameters is a plain Dictionary, so adding either
        /// name twice to one request throws ArgumentException.
        /// </summary>
        internal const String ACTION = "Action";
        internal const String VERSION = "Version";

        /// <summary>
        /// Every operation has its own ACTION and VERSION pair, and the version string is sent
        /// exactly as written. The EC2 entries do not all carry the same version.
        /// </summary>
        internal const String EC2_DESCRIBE_IMAGES_ACTION = "DescribeImages";
        internal const String EC2_DESCRIBE_IMAGES_VERSION = "2015-10-01";

        internal const String EC2_DESCRIBE_INSTANCES_ACTION = "DescribeInstances";
        internal const String EC2_DESCRIBE_INSTANCES_VERSION = "2015-10-01";

        internal const String EC2_DESCRIBE_VOLUMES_ACTION = "DescribeVolumes";
        internal const String EC2_DESCRIBE_VOLUMES_VERSION = "2015-10-01";

        internal const String EC2_DESCRIBE_VPCS_ACTION = "DescribeVpcs";
        internal const String EC2_DESCRIBE_VPCS_VERSION = "2015-10-01";

        internal const String EC2_DESCRIBE_SECURITY_GROUPS_ACTION = "DescribeSecurityGroups";
        internal const String EC2_DESCRIBE_SECURITY_GROUPS_VERSION = "2016-11-15";

        internal const String EC2_DESCRIBE_SUBNETS_ACTION = "DescribeSubnets";
        internal const String EC2_DESCRIBE_SUBNETS_VERSION = "2016-11-15";

        internal const String IAM_LIST_USERS_ACTION = "ListUsers";
        internal const String IAM_LIST_USERS_VERSION = "2010-05-08";

        internal const String RDS_DESCRIBE_DB_INSTANCES_ACTION = "DescribeDBInstances";
        internal const String RDS_DESCRIBE_DB_INSTANCES_VERSION = "2014-10-31";

        internal const String RDS_LIST_TAGS_FOR_RESOURCE_ACTION = "ListTagsForResource";
        internal const String RDS_LIST_TAGS_FOR_RESOURCE_VERSION = "2014-10-31";

        internal const String SES_LIST_IDENTITIES_ACTION = "ListIdentities";
        internal const String SES_LIST_IDENTITIES_VERSION = "2010-12-01";

        internal const String SNS_LIST_SUBSCRIPTIONS_ACTION = "ListSubscriptions";
        internal const String SNS_LIST_SUBSCRIPTIONS_VERSION = "2010-03-31";

        /// <summary>
        /// The classic and application load balancer entries share the Action name
        /// "DescribeLoadBalancers", so only their Version value tells the two calls apart in the
        /// query. The DescribeTags pairs below work the same way.
        /// </summary>
        internal const String ELB_DESCRIBE_CLASSIC_LOAD_BALANCERS_ACTION = "DescribeLoadBalancers";
        internal const String ELB_DESCRIBE_CLASSIC_LOAD_BALANCERS_VERSION = "2012-06-01";

        internal const String ELB_DESCRIBE_TAGS_FOR_CLASSIC_ELB_ACTION = "DescribeTags";
        internal const String ELB_DESCRIBE_TAGS_FOR_CLASSIC_ELB_VERSION = "2012-06-01";

        internal const String ELB_DESCRIBE_APPLICATION_LOAD_BALANCERS_ACTION = "DescribeLoadBalancers";
        internal const String ELB_DESCRIBE_APPLICATION_LOAD_BALANCERS_VERSION = "2015-12-01";

        internal const String ELB_DESCRIBE_TAGS_FOR_APPLICATION_ELB_ACTION = "DescribeTags";
        internal const String ELB_DESCRIBE_TAGS_FOR_APPLICATION_ELB_VERSION = "2015-12-01";

        internal const String AUTOSCALING_LIST_AUTO_SCALING_INSTANCES_ACTION = "DescribeAutoScalingInstances";
        internal const String AUTOSCALING_LIST_AUTO_SCALING_INSTANCES_VERSION = "2011-01-01";

        internal const String AUTOSCALING_DESCRIBE_TAGS_ACTION = "DescribeTags";
        internal const String AUTOSCALING_DESCRIBE_TAGS_VERSION = "2011-01-01";

        internal const String CODEDEPLOY_LIST_LISTAPPLICATIONS_ACTION = "ListApplications";
        internal const String CODEDEPLOY_LIST_LISTAPPLICATIONS_VERSION = "2014-10-06";

        internal const String ELASTICACHE_DESCRIBECACHECLUSTERS_ACTION = "DescribeCacheClusters";
        internal const String ELASTICACHE_DESCRIBECACHECLUSTERS_VERSION = "2015-02-02";

        internal const String ELASTICACHE_LISTTAGSFORRESOURCE_ACTION = "ListTagsForResource";
        internal const String ELASTICACHE_LISTTAGSFORRESOURCE_VERSION = "2015-02-02";

        internal const String REDSHIFT_DESCRIBECLUSTERS_ACTION = "DescribeClusters";
        internal const String REDSHIFT_DESCRIBECLUSTERS_VERSION = "2012-12-01";

        internal const String REDSHIFT_DESCRIBE_TAGS_ACTION = "DescribeTags";
        internal const String REDSHIFT_DESCRIBE_TAGS_VERSION = "2012-12-01";

        internal const String ELASTICBEANSTALK_DESCRIBEENVIRONMENTS_ACTION = "DescribeEnvironments";
        internal const String ELASTICBEANSTALK_DESCRIBEENVIRONMENTS_VERSION = "2010-12-01";

        internal const String ELASTICBEANSTALK_DESCRIBE_APPLICATIONS_ACTION = "DescribeApplications";
        internal const String ELASTICBEANSTALK_DESCRIBE_APPLICATIONS_VERSION = "2010-12-01";

        internal const String SQS_LIST_QUEUES_ACTION = "ListQueues";
        internal const String SQS_LIST_QUEUES_VERSION = "2012-11-05";

        internal const String CLOUDFORMATION_DESCRIBE_STACKS_ACTION = "DescribeStacks";
        internal const String CLOUDFORMATION_DESCRIBE_STACKS_VERSION = "2010-05-15";

        internal const String CLOUDFORMATION_LIST_STACKS_ACTION = "ListStacks";
        internal const String CLOUDFORMATION_LIST_STACKS_VERSION = "2010-05-15";

        internal const String CLOUDFORMATION_LIST_STACK_RESOURCES_ACTION = "ListStackResources";
        internal const String CLOUDFORMATION_LIST_STACK_RESOURCES_VERSION = "2010-05-15";

        internal const String GLACIER_LISTVAULTS_ACTION = "vaults";
        internal const String GLACIER_LISTVAULTS_VERSION = "2012-06-01";

        internal const String DIRECTCONNECT_DESCRIBECONNECTIONS_ACTION = "DescribeConnections";
        internal const String DIRECTCONNECT_DESCRIBECONNECTIONS_VERSION = "2012-10-25";

        /// <summary>
        /// All three Storage Gateway actions share STORAGEGATEWAY_VERSION. The request classes also
        /// put the action into the X-Amz-Target header after a prefix that they write as their own
        /// literal, so that prefix does not follow this constant.
        /// </summary>
        internal const String STORAGEGATEWAY_LISTGATEWAYS_ACTION = "ListGateways";
        internal const String STORAGEGATEWAY_DESCRIBEGATEWAYINFORMATION_ACTION = "DescribeGatewayInformation";
        internal const String STORAGEGATEWAY_LISTTAGSFORRESOURCE_ACTION = "ListTagsForResource";
        internal const String STORAGEGATEWAY_VERSION = "2013-06-30";

        internal const String CODEPIPELINE_LISTPIPELINES_ACTION = "ListPipelines";
        internal const String CODEPIPELINE_VERSION = "2015-07-09";

        internal const String DEVICEFARM_LISTDEVICES_ACTION = "ListDevices";
        internal const String DEVICEFARM_VERSION = "2015-06-23";

        internal const String KINESIS_LISTSTREAMS_ACTION = "ListStreams";
        internal const String KINESIS_VERSION = "2013-12-02";

        internal const String IMPORTEXPORT_LISTJOBS_ACTION = "ListJobs";
        internal const String IMPORTEXPORT_VERSION = "2010-06-01";


        /// <summary>
        /// Paging parameter names. The SES and SNS requests add NextToken only when a token is set.
        /// "Marker" and "marker" differ only in case, and they stay separate keys in the
        /// case-sensitive Parameters dictionary.
        /// </summary>
        internal const String REQUEST_NEXT_TOKEN = "NextToken";
        internal const String REQUEST_MARKER = "Marker";
        internal const String REQUEST_MARKER_LOWER = "marker";

        /// <summary>
        /// GetBucketEncryptionActionRequest compares the region to this value with case-sensitive
        /// Equals to choose the regionless S3 host.
        /// </summary>
        internal const String DEFAULT_REGION = "us-east-1";
        /// <summary>
        /// Content-Type header value that the Storage Gateway requests set for their JSON POST
        /// bodies.
        /// </summary>
        internal const String DEFAULT_CONTENTTYPE_JSON = "application/x-amz-json-1.1";
    }
}
