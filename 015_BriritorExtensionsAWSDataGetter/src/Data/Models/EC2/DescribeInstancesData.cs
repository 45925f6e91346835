/*
 * Adds a list of Instance results to a DataGetterResponse; callers add to the one list created at
 * construction, which has no setter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class DescribeInstancesData : DataGetterResponse
    {
        private List<Instance> _instances = new List<Instance>();

        public List<Instance> Instances => _instances;
    }
}
