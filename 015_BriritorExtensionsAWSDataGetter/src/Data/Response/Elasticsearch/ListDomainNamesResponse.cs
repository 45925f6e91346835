using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch
{
    /// <summary>
    /// The names of the Elasticsearch domains of the account in the region.
    /// </summary>
    public class ListDomainNamesResponse : DataGetterResponse
    {
        public List<string> DomainNames { get; set; } = new List<string>();
    }
}
