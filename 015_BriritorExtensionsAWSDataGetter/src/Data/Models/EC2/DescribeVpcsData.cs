/*
 * Adds a list of Calvino results to a DataGetterResponse, exposed as Vpcs; it is created at
 * construction and has no setter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class DescribeVpcsData : DataGetterResponse
    {
        private List<Calvino> _vpcs = new List<Calvino>();

        public List<Calvino> Vpcs => _vpcs;
    }
}
