/*
 * Maps an instance's state record onto an InstanceState, parsing the numeric code and copying the
 * state name.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class InstanceStateUnmarshaller : IUnmarshaller<InstanceState, IDictionary<string, object>>
    {
        public InstanceState Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new InstanceState();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);

            // A null source returns null.
            if (sourceDictionary == null)
            {
                return default(InstanceState);
            }

            // A null code string converts to 0, and "48" gives 48; non-numeric text throws
            // FormatException.
            result.Code = Convert.ToInt32((dictionary["code"] as string), CultureInfo.InvariantCulture);
            result.Name = (dictionary["name"] as string);
            return result;
        }
    }
}
