using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.Route53;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Route53
{
    /// <summary>
    /// One page of the record sets of a hosted zone; when IsTruncated is set, NextRecordName and NextRecordType name the first record of the next page.
    /// </summary>
    public class ListResourceRecordSetsResponse : DataGetterResponse
    {
        public List<ResourceRecordSet> ResourceRecordSets { get; set; } = new List<ResourceRecordSet>();

        public bool IsTruncated { get; set; }

        public string NextMarker { get; set; }

        public string NextRecordName { get; set; }

        public string NextRecordType { get; set; }
    }
}
