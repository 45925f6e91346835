/*
 * Maps a state reason record, used by both images and instances, onto a StateReason whose code and
 * message are kept as strings.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class StateReasonUnmarshaller : IUnmarshaller<StateReason, IDictionary<string, object>>
    {
        public StateReason Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new StateReason();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            if (sourceDictionary == null)
            {
                return default(StateReason);
            }

            // Unlike InstanceState, the code here stays a string and is not converted to a number.
            result.Code = (dictionary["code"] as string);
            result.Message = (dictionary["message"] as string);
            return result;
        }
    }
}
