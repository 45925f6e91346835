/*
 * Adds an Ec2Subnet list to a DataGetterResponse; it starts empty and can be replaced only from
 * inside this class.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class DescribeSubnetsData : DataGetterResponse
    {
        public List<Ec2Subnet> Subnets { get; private set; } = new();
    }
}
