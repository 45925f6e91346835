/*
 * Maps one endpoint dictionary to an Endpoint holding port, address and hosted zone id;
 * DBInstanceUnmarshaller calls it for the nested Endpoint element.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for Endpoint Object
    /// </summary>   
    public class EndpointUnmarshaller : IUnmarshaller<Endpoint, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the Endpoint response
        /// </summary>
        /// <returns>Endpoint object</returns>
		public Endpoint Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            Endpoint endpoint = new Endpoint();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            // A null source returns null, which leaves the instance's Endpoint null.
            if (sourceDictionary == null)
                return null;

			// Port text such as "3306" becomes 3306, a non-string value gives 0, and non-numeric
			// text throws FormatException.
			endpoint.Port = System.Convert.ToInt32(sourceResult["Port"] as string, CultureInfo.InvariantCulture);
			endpoint.Address = sourceResult["Address"] as string;
			endpoint.HostedZoneId = sourceResult["HostedZoneId"] as string;
            return endpoint;
        }
	}
}
