using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.RDS
{
    /// <summary>
    /// One page of DB instances; Marker names the next page and is null on the last one.
    /// </summary>
    public class DescribeDBInstancesResponse : DataGetterResponse
    {
        public List<DBInstance> DBInstances { get; set; } = new List<DBInstance>();

        public string Marker { get; set; }
    }
}
