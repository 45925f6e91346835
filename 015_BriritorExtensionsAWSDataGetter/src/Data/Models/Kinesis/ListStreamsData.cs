/*
 * Response type holding stream names in a getter-only list that starts empty and is never null.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ListStreamsData : DataGetterResponse
    {
        public List<string> StreamNames
        {
            get
            {
                return _streamNames;
            }
        }
        private List<string> _streamNames =
          new List<string>();
    }
}
