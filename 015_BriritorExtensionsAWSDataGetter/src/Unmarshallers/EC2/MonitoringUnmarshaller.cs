/*
 * Maps an instance's monitoring section onto a Monitoring model that holds only its state string;
 * InstanceUnmarshaller calls it when the monitoring entry is present.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class MonitoringUnmarshaller : IUnmarshaller<Monitoring, IDictionary<string, object>>
    {
        public Monitoring Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new Monitoring();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            
            // A null source returns null rather than a Monitoring with no state.
            if (sourceDictionary == null)
            {
                return default(Monitoring);
            }

            result.State = (dictionary["state"] as string);
            return result;
        }
    }
}
