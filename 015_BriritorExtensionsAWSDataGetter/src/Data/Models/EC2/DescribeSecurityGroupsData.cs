/*
 * Adds a list of Ec2SecurityGroup results to a DataGetterResponse; it starts empty and only this
 * class can swap it out.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Response;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class DescribeSecurityGroupsData : DataGetterResponse
    {
        public List<Ec2SecurityGroup> SecurityGroups { get; private set; } = new();
    }
}
