using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.Elasticsearch
{
    /// <summary>
    /// The tags of one Elasticsearch domain, each bound to the domain.
    /// </summary>
    public class ListTagsResponse : DataGetterResponse
    {
        public List<Tag> Tags { get; set; } = new List<Tag>();
    }
}
