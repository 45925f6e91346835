/*
 * Turns an action name from configuration into a command bound to a client of the matching type.
 * The public Create switches on the name, casts the client with as, and passes it with a lambda
 * naming the client method to the generic Create, which wraps both in a ServiceActionCommand<T>. A
 * client of the wrong type becomes null through the cast and the null check, so a mismatch yields
 * null rather than an InvalidCastException. The lambdas are only stored here, and no client method
 * is called while the command is built.
 */
using System;
using Briritor.Extensions.AWSDataGetter.Commands;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using Briritor.Extensions.AWSDataGetter.DataGetterClients;

namespace Briritor.Extensions.AWSDataGetter.Factories
{
    /// <summary>
    /// Creates the command that runs a service action on the client DataGetterClientFactory made
    /// for the same action.
    /// </summary>
    public static class DataGetterCommandFactory
    {
        /// <summary>
        /// Gives null for an unknown action, or when the client is not of the type the action
        /// needs, so that the caller skips the action. Matching is case-sensitive, as in
        /// DataGetterClientFactory.
        /// </summary>
        public static IServiceActionCommand Create(string serviceAction, IDataGetterClient serviceClient)
        {
            // A C# string switch compares ordinally, so "describevpcs" falls to default, and a
            // null serviceAction matches no case and also reaches default.
            switch (serviceAction)
            {
                // The first six actions all need an EC2DataGetterClient. Given, say, an
                // S3DataGetterClient, the cast gives null and so does Create.
                case "DescribeVpcs":
                    return Create(serviceClient as EC2DataGetterClient, c => c.DescribeVpcs());
                case "DescribeInstances":
                    return Create(serviceClient as EC2DataGetterClient, c => c.DescribeInstances());
                case "DescribeImages":
                    return Create(serviceClient as EC2DataGetterClient, c => c.DescribeImages());
                case "DescribeVolumes":
                    return Create(serviceClient as EC2DataGetterClient, c => c.DescribeVolumes());
                case "DescribeSecurityGroups":
                    return Create(serviceClient as EC2DataGetterClient, c => c.DescribeSecurityGroups());
                case "DescribeSubnets":
                    return Create(serviceClient as EC2DataGetterClient, c => c.DescribeSubnets());
                case "DescribeDBInstances":
                    return Create(serviceClient as RDSDataGetterClient, c => c.DescribeDBInstances());
                case "ListSubscriptions":
                    return Create(serviceClient as SNSDataGetterClient, c => c.ListSubscriptions());
                case "ListIdentities":
                    return Create(serviceClient as SESDataGetterClient, c => c.ListIdentities());
                // ListHostedZones and ListResourceRecordSets take the same client type and differ
                // only in the method the lambda calls.
                case "ListHostedZones":
                    return Create(serviceClient as Route53DataGetterClient, c => c.ListHostedZones());
                case "ListResourceRecordSets":
                    return Create(serviceClient as Route53DataGetterClient, c => c.ListResourceRecordSets());
                case "ListQueues":
                    return Create(serviceClient as SQSDataGetterClient, c => c.ListQueues());
                // All six bucket actions take an S3DataGetterClient and differ only in the method
                // the lambda calls.
                case "ListBuckets":
                    return Create(serviceClient as S3DataGetterClient, c => c.ListBuckets());
                case "GetBucketLocation":
                    return Create(serviceClient as S3DataGetterClient, c => c.GetBucketLocation());
                case "GetBucketTagging":
                    return Create(serviceClient as S3DataGetterClient, c => c.GetBucketTagging());
                case "GetBucketEncryption":
                    return Create(serviceClient as S3DataGetterClient, c => c.GetBucketEncryption());
                case "GetBucketVersioning":
                    return Create(serviceClient as S3DataGetterClient, c => c.GetBucketVersioning());
                case "GetPublicAccessBlock":
                    return Create(serviceClient as S3DataGetterClient, c => c.GetPublicAccessBlock());
                case "ListUsers":
                    return Create(serviceClient as IAMDataGetterClient, c => c.ListUsers());
                case "DescribeStacks":
                    return Create(serviceClient as CloudFormationDataGetterClient, c => c.DescribeStacks());
                case "ListStackResources":
                    return Create(serviceClient as CloudFormationDataGetterClient, c => c.ListStackResources());
                // From here some action names differ from the client method names:
                // DescribeClassicElbTags calls DescribeTagsForClassicElb and
                // DescribeApplicationElbTags calls DescribeTagsForApplicationElb. Renaming either
                // side means editing this mapping.
                case "DescribeClassicLoadBalancers":
                    return Create(serviceClient as ELBDataGetterClient, c => c.DescribeClassicLoadBalancers());
                case "DescribeApplicationLoadBalancers":
                    return Create(serviceClient as ELBDataGetterClient, c => c.DescribeApplicationLoadBalancers());
                case "DescribeClassicElbTags":
                    return Create(serviceClient as ELBDataGetterClient, c => c.DescribeTagsForClassicElb());
                case "DescribeApplicationElbTags":
                    return Create(serviceClient as ELBDataGetterClient, c => c.DescribeTagsForApplicationElb());
                case "DescribeClusters":
                    return Create(serviceClient as RedshiftDataGetterClient, c => c.DescribeClusters());
                case "DescribeCacheClusters":
                    return Create(serviceClient as ElastiCacheDataGetterClient, c => c.DescribeCacheClusters());
                case "DescribeConnections":
                    return Create(serviceClient as DirectConnectDataGetterClient, c => c.DescribeConnections());
                case "DescribeVirtualGateways":
                    return Create(serviceClient as DirectConnectDataGetterClient, c => c.DescribeVirtualGateways());
                case "DescribeVirtualInterfaces":
                    return Create(serviceClient as DirectConnectDataGetterClient, c => c.DescribeVirtualInterfaces());
                case "DescribeElasticsearchDomains":
                    return Create(serviceClient as ElasticsearchDataGetterClient, c => c.DescribeElasticsearchDomains());
                case "ListStreams":
                    return Create(serviceClient as KinesisDataGetterClient, c => c.ListStreams());
                case "DescribeStream":
                    return Create(serviceClient as KinesisDataGetterClient, c => c.DescribeStream());
                case "ListDeliveryStreams":
                    return Create(serviceClient as KinesisDataGetterClient, c => c.ListDeliveryStreams());
                case "DescribeDeliveryStream":
                    return Create(serviceClient as KinesisDataGetterClient, c => c.DescribeDeliveryStream());
                case "DescribeMLModels":
                    return Create(serviceClient as MachineLearningDataGetterClient, c => c.DescribeMLModels());
                // DescribeMLModelTags maps to the client's DescribeTags method.
                case "DescribeMLModelTags":
                    return Create(serviceClient as MachineLearningDataGetterClient, c => c.DescribeTags());
                // Any name without a case here gives null. A new client method becomes reachable
                // only after a case for it is added.
                default:
                    return null;
            }
        }

        /// <summary>
        /// T is inferred from the cast expression at the call. For example, serviceClient as
        /// RDSDataGetterClient gives T = RDSDataGetterClient, so the lambda sees the concrete
        /// client type. The class constraint lets the null comparison below compile.
        /// </summary>
        private static IServiceActionCommand Create<T>(T client, Func<T, DataGetterResponse> command)
            where T : class
        {
            // Null here means the client either was null or failed the cast in the switch, and
            // both cases are reported the same way.
            if (client == null)
            {
                return null;
            }

            // The delegate is not invoked here. It is handed to the command together with the
            // client it will be applied to.
            return new ServiceActionCommand<T>(client, command);
        }
    }
}
