/*
 * Adds a list of Volume results to a DataGetterResponse; the single list created at construction
 * is filled in place.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.EC2
{
    public class DescribeVolumesData : DataGetterResponse
    {
        private List<Volume> _volume = new List<Volume>();

        public List<Volume> Volumes => _volume;
    }
}
