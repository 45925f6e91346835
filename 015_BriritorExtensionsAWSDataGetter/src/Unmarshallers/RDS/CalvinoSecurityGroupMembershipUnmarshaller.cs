using Briritor.Extensions.AWSDataGetter.Data.Models.RDS;
using System.Collections.Generic;
using System;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.RDS
{
    using System.Collections.Concurrent;
    /// <summary>
    /// Response Unmarshaller for CalvinoSecurityGroupMembership Object
    /// </summary>   
    public class CalvinoSecurityGroupMembershipUnmarshaller : IUnmarshaller<CalvinoSecurityGroupMembership, IDictionary<string, object>>
    {
        /// <summary>
        /// Unmarshaller the CalvinoSecurityGroupMembership response
        /// </summary>
        /// <returns>CalvinoSecurityGroupMembership object</returns>
		public CalvinoSecurityGroupMembership Unmarshall(IDictionary<string, object> sourceDictionary)
        {

            // Builds a CalvinoSecurityGroupMembership from a parsed dictionary and returns null when
            // no dictionary is given.
            CalvinoSecurityGroupMembership calvinoSecurityGroupMembership = new CalvinoSecurityGroupMembership();

            var sourceResult = new SafeSearchDictionary<string, object>(sourceDictionary);
            if (sourceDictionary == null)
                return null;

			// A missing key, or a value that is not a string, leaves the field null.
			calvinoSecurityGroupMembership.Status = sourceResult["Status"] as string;
			calvinoSecurityGroupMembership.CalvinoSecurityGroupId = sourceResult["CalvinoSecurityGroupId"] as string;
            return calvinoSecurityGroupMembership;
        }
	}
}
