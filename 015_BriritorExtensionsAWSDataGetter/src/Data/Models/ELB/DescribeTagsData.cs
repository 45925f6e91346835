/*
 * Carries tags in a DataGetterResponse; the list exists from construction and is filled through
 * the getter.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class DescribeTagsData: DataGetterResponse
    {
        private List<Tag> _tags = new List<Tag>();

        public List<Tag> Tags { get { return _tags; } }
    }
}
