/*
 * Adds a list of Image results to a DataGetterResponse; the list exists from construction and can
 * be filled but never replaced.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class DescribeImagesData : DataGetterResponse
    {
        private List<Image> _image = new List<Image>();

        public List<Image> Images => _image;
    }
}
