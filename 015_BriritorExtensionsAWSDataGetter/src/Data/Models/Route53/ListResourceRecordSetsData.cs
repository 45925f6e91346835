/*
 * Extends DataGetterResponse with a list of record sets that starts empty; the setter can replace
 * it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Route53
{
    public class ListResourceRecordSetsData : DataGetterResponse
    {
        public List<ResourceRecordSet> ResourceRecordSets { get; set; } = new List<ResourceRecordSet>();
    }
}
