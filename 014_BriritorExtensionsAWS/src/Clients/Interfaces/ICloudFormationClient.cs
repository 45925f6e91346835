/*
 * Declares the CloudFormation calls a client offers: describing stacks, listing stacks and listing
 * a stack's resources, each returning the HTTP response.
 */
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.CloudFormation;

namespace Briritor.Extensions.AWS.Clients.Interfaces
{
    public interface ICloudFormationClient
    {
        IHttpWebResponse DescribeStacks(DescribeStacksActionRequest request);
        IHttpWebResponse ListStacks(ListStacksActionRequest request);
        IHttpWebResponse ListStackResources(ListStackResourcesActionRequest request);
    }
}
