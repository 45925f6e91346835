/*
 * Turns one parsed availability-zone dictionary into an AvailabilityZone that holds only its Name;
 * SubnetUnmarshaller calls it for each subnet's zone element.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for AvailabilityZone Object
    /// </summary>   
    public class AvailabilityZoneUnmarshaller : IUnmarshaller<AvailabilityZone, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the AvailabilityZone response
        /// </summary>
        /// <returns>AvailabilityZone object</returns>
		public AvailabilityZone Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            AvailabilityZone availabilityZone = new AvailabilityZone();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source gives null rather than an empty zone, so callers never get a
            // half-built object.
            if (sourceDictionary == null)
                return null;

			// A Name value that is not a string becomes null through the as cast.
			availabilityZone.Name = sourceResult["Name"] as string;
            return availabilityZone;
        }
	}
}
