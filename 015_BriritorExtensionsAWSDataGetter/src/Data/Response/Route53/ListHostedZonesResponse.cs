using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Route53
{
    /// <summary>
    /// One page of hosted zones; when IsTruncated is set, NextMarker names the next page.
    /// </summary>
    public class ListHostedZonesResponse : DataGetterResponse
    {
        public List<HostedZone> HostedZones { get; set; } = new List<HostedZone>();

        public bool IsTruncated { get; set; }

        public string NextMarker { get; set; }
    }
}
