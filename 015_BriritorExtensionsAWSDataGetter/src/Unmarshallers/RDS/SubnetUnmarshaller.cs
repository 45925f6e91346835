/*
 * Builds a Subnet from one subnet dictionary by copying its status and identifier and delegating
 * the nested SubnetAvailabilityZone element to AvailabilityZoneUnmarshaller;
 * DBSubnetGroupUnmarshaller calls it for each subnet.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for Subnet Object
    /// </summary>   
    public class SubnetUnmarshaller : IUnmarshaller<Subnet, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the Subnet response
        /// </summary>
        /// <returns>Subnet object</returns>
		public Subnet Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            Subnet subnet = new Subnet();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            
			AvailabilityZoneUnmarshaller availabilityZoneUnmarshaller = new AvailabilityZoneUnmarshaller();

			// A null source returns null instead of an empty subnet.
			if (sourceDictionary == null)
                return null;

			subnet.SubnetStatus = sourceResult["SubnetStatus"] as string;
			subnet.SubnetIdentifier = sourceResult["SubnetIdentifier"] as string;
			// The zone is unmarshalled only when present. A value that is not a Dictionary<string,
			// object> reaches AvailabilityZoneUnmarshaller as null and leaves the zone null.
			if (sourceResult["SubnetAvailabilityZone"] != null)
			{
				subnet.SubnetAvailabilityZone = availabilityZoneUnmarshaller.Unmarshall(sourceResult["SubnetAvailabilityZone"] as Dictionary<string, object>);
			}
            return subnet;
        }
	}
}
