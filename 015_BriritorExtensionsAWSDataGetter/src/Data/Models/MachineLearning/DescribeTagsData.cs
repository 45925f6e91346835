/*
 * Response carrying a list of Tag items, created with the object; with no setter, callers add to
 * or clear it rather than replace it.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning
{
    public class DescribeTagsData : DataGetterResponse
    {
        #region Tag collection

        private List<Tag> _tags = new List<Tag>();

        public List<Tag> Tags
        {
            get { return _tags; }
        }
        #endregion

    }
}
