/*
 * Response type holding delivery stream names; the list is created with the object, so it is empty
 * rather than null when nothing is added.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.Kinesis
{
    public class ListDeliveryStreamsData : DataGetterResponse
    {
        public List<string> DeliveryStreamNames
        {
            get
            {
                return _deliveryStreamNames;
            }
        }
        private List<string> _deliveryStreamNames =
          new List<string>();
    }
}
