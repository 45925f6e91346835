using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.MachineLearning
{
    /// <summary>
    /// The tags of one ML resource, with the id and type of that resource as the reply names them.
    /// </summary>
    public class DescribeTagsResponse : DataGetterResponse
    {
        public List<Tag> Tags { get; set; } = new List<Tag>();

        public string ResourceId { get; set; }

        public string ResourceType { get; set; }
    }
}
