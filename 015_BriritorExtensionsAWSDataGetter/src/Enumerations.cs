/*
 * Lists the AWS service actions as one enumeration. The members have no explicit values, so they
 * are numbered from 0 in declaration order, DescribeVpcs being 0 and DescribeMLModelTags 36;
 * inserting or reordering members changes the numbers of all members after that point. Most names
 * match action classes in Constants, but DescribeMLModelTags has no matching constant there.
 */
namespace Briritor.Extensions.AWSDataGetter
{
    public static class Enumerations
    {
        public enum AmazonServiceActions
        {
            DescribeVpcs,
            DescribeInstances,
            DescribeImages,
            DescribeVolumes,
            DescribeSecurityGroups,
            DescribeSubnets,
            DescribeDBInstances,
            ListSubscriptions,
            ListIdentities,
            ListHostedZones,
            ListResourceRecordSets,
            ListQueues,
            ListBuckets,
            GetBucketLocation,
            GetBucketTagging,
            GetBucketEncryption,
            GetBucketVersioning,
            GetPublicAccessBlock,
            ListUsers,
            DescribeStacks,
            ListStackResources,
            DescribeClassicLoadBalancers,
            DescribeApplicationLoadBalancers,
            DescribeClassicElbTags,
            DescribeApplicationElbTags,
            DescribeClusters,
            DescribeCacheClusters,
            DescribeConnections,
            DescribeVirtualGateways,
            DescribeVirtualInterfaces,
            DescribeElasticsearchDomains,
            ListStreams,
            DescribeStream,
            ListDeliveryStreams,
            DescribeDeliveryStream,
            DescribeMLModels,
            DescribeMLModelTags,
        }
    }
}
