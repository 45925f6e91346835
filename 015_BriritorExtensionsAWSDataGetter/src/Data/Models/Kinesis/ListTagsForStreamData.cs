/*
 * Response type holding tags in a getter-only list that starts empty, so callers add to it rather
 * than assign it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ListTagsForStreamData : DataGetterResponse
    {
        public List<Tag> Tags
        {
            get
            {
                return _tags;
            }
        }
        private List<Tag> _tags =
            new List<Tag>();
    }
}
